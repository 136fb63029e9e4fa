// Stand-in for the AndroidX and Material libraries that 003 names: AndroidX.AppCompat.App.AppCompatActivity,
// AndroidX.AppCompat.Resource, AndroidX.AppCompat.Widget.Toolbar, AndroidX.Core.Content.ContextCompat and
// Google.Android.Material.Tabs.TabLayout.
using System.IO;
using System.Linq;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    /// <summary>An activity with the AppCompat look (action bar, material theme).</summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat
{
    /// <summary>The resource ids of the AppCompat library; the app's own ids are in its Resource class.</summary>
    public partial class Resource
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The AppCompat action bar view.</summary>
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context pandContext) : base(pandContext) { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>The drawable resource of ID: the image named as its id in a Resource.Drawable, in the drawable
        /// folder of the resources that lie beside the assembly holding that id (the app's).</summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context pandContext, int pintId)
        {
            var fldId = Android.Content.Res.Resources.ResourceIds("drawable").FirstOrDefault(f => (int)f.GetValue(null) == pintId);
            string strFile = fldId == null ? null : Directory.GetFiles(Path.Combine(Path.GetDirectoryName(fldId.DeclaringType.Assembly.Location), "Resources", "drawable"), fldId.Name + ".*").FirstOrDefault();
            if (strFile == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + pintId.ToString("x"));
            byte[] arrData = File.ReadAllBytes(strFile);
            return new Android.Graphics.Drawables.BitmapDrawable(pandContext.Resources, Android.Graphics.BitmapFactory.DecodeByteArray(arrData, 0, arrData.Length));
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>The strip of tabs of a tabbed page.</summary>
    public class TabLayout : global::Android.Views.ViewGroup
    {
        public TabLayout(Context pandContext) : base(pandContext) { }
    }
}

namespace AndroidX.Core.App
{
    /// <summary>A notification in the device's notification shade.</summary>
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool Ongoing { get; internal set; }
    }

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification mandNotification = new Notification();

            public Builder(Context pandContext, string pstrChannelId) { }

            public Builder SetContentTitle(string pstrTitle) { mandNotification.Title = pstrTitle; return this; }
            public Builder SetContentText(string pstrText) { mandNotification.Text = pstrText; return this; }
            public Builder SetOngoing(bool pblnOngoing) { mandNotification.Ongoing = pblnOngoing; return this; }
            public Builder SetAutoCancel(bool pblnAutoCancel) => this;
            public Notification Build() => mandNotification;
        }
    }

    /// <summary>Posts notifications to the device, which shows them (DeviceHub.StandInDevice.Show("notification", ...)).</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        static readonly NotificationManagerCompat mandInstance = new NotificationManagerCompat();
        readonly System.Collections.Generic.Dictionary<int, Notification> mdicPosted = new System.Collections.Generic.Dictionary<int, Notification>();

        public static NotificationManagerCompat From(Context pandContext) => mandInstance;

        public void Notify(int pintId, Notification pandNotification)
        {
            mdicPosted[pintId] = pandNotification;
            DeviceHub.StandInDevice.Show("notification", pandNotification.Title + (string.IsNullOrEmpty(pandNotification.Text) ? "" : ": " + pandNotification.Text));
        }

        public void Cancel(int pintId)
        {
            if (mdicPosted.TryGetValue(pintId, out var andNotification) && mdicPosted.Remove(pintId))
                DeviceHub.StandInDevice.Show("notification", "removed: " + andNotification.Title);
        }

        public void CancelAll()
        {
            foreach (var intId in new System.Collections.Generic.List<int>(mdicPosted.Keys)) Cancel(intId);
        }
    }
}
