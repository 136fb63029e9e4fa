// Stand-in for Plugin.CurrentActivity: the activity the app is running in, set by Init from the activity's OnCreate.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Activity pandActivity, Bundle pandBundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public Context AppContext => Activity?.ApplicationContext;
            public void Init(Activity pandActivity, Bundle pandBundle) => Activity = pandActivity;
        }
    }
}
