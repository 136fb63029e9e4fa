// Stand-in for Android.OS.Bundle and Android.Runtime.ResourceIdManager of Mono.Android, as 003 calls them.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    /// <summary>A map of keys to values handed between Android components (saved state, analytics parameters).</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> mdicValues = new Dictionary<string, object>();

        public void PutString(string pstrKey, string pstrValue) => mdicValues[pstrKey] = pstrValue;
        public override string ToString() => "{" + string.Join(", ", mdicValues.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }
}

namespace Android.Runtime
{
    /// <summary>Keeps the ids of a library's Resource class in step with the app's; here the app's ids are those of its Resource class.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
