// Stand-in for Xamarin.Essentials (device side): SecureStorage keeps the app's values on the stand-in device (plain file).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeptValues mkvlValues = new KeptValues("xamarin.essentials.securestorage");

        /// <summary>The value kept for a key; null when none is kept.</summary>
        public static Task<string> GetAsync(string pstrKey)
        {
            return Task.FromResult(mkvlValues.Get(pstrKey));
        }

        public static Task SetAsync(string pstrKey, string pstrValue)
        {
            mkvlValues.Set(pstrKey, pstrValue);
            return Task.CompletedTask;
        }
    }
}
