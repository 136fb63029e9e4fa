// Stand-in for Android.App (Activity, ActivityAttribute, AlertDialog) of Mono.Android. An activity's lifecycle is
// driven by the device (stubs/AndroidDevice) through the Perform... methods, as Android's ActivityThread does;
// a dialog is shown on the device (DeviceHub.StandInDevice.Ask) and its handlers run on the UI thread.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using DeviceHub;

namespace Android.App
{
    /// <summary>Marks an activity; MainLauncher = the one Android starts when the app is opened.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    /// <summary>How a running activity is started again: SingleTask = the running one gets the new intent (OnNewIntent).</summary>
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    /// <summary>The intents an activity answers: actions, categories and the scheme of the links that open it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    /// <summary>The app as a whole; Context is its application context, shared by every activity.</summary>
    public class Application : ContextWrapper
    {
        Application() : base(null) { }
        public static Context Context { get; } = new Context();
    }

    /// <summary>One screen of an app; Android creates it and calls its lifecycle methods.</summary>
    public class Activity : ContextWrapper
    {
        public Activity() : base(Application.Context)
        {
            if (Context.AppAssembly == null) Context.AppAssembly = GetType().Assembly;
        }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>The back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public void Finish() => IsFinishing = true;

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        /// <summary>An intent for the running activity (a link it answers, opened while it runs).</summary>
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>Starts the activity that handles INTENT and hands its result to OnActivityResult on the UI thread.
        /// The device's camera and file picker answer with the file the person gives the device (a "file" input;
        /// several paths separated by '|' when the intent allows multiple).</summary>
        public void StartActivityForResult(Intent pandIntent, int pintRequestCode)
        {
            string strPrompt = pandIntent.Action == Android.Provider.MediaStore.ActionImageCapture ? "take a picture" : "pick " + (pandIntent.Type ?? "a file");
            StandInDevice.RequestInput("file", strPrompt).ContinueWith(t => StandInDevice.BeginInvokeOnUIThread(() =>
            {
                if (t.Result == null) { OnActivityResult(pintRequestCode, Result.Canceled, null); return; }
                var lstPaths = t.Result.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                if (!pandIntent.GetBooleanExtra(Intent.ExtraAllowMultiple, false)) lstPaths = lstPaths.Take(1).ToList();
                var lstUris = lstPaths.Select(strPath =>
                {
                    var andUri = ContentResolver.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, DisplayNameValues(System.IO.Path.GetFileName(strPath)));
                    System.IO.File.Copy(strPath, DeviceContentStore.DataFilePath(andUri), true);
                    return andUri;
                }).ToList();
                OnActivityResult(pintRequestCode, Result.Ok, new Intent { Data = lstUris.FirstOrDefault(), ClipData = new ClipData(lstUris) });
            }));
        }

        static ContentValues DisplayNameValues(string pstrDisplayName)
        {
            var andValues = new ContentValues();
            andValues.Put(Android.Provider.MediaStore.Images.ImageColumns.DisplayName, pstrDisplayName);
            return andValues;
        }

        public void PerformCreate(Bundle pandSavedInstanceState) => OnCreate(pandSavedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Intent pandIntent) => OnNewIntent(pandIntent);
    }

    /// <summary>A dialog: a title, a list of items and buttons; the person's choice runs the matching handler.</summary>
    public class AlertDialog : Java.Lang.Object
    {
        public const int ButtonNegative = -2;

        readonly Context mandContext;
        string mstrTitle;
        string[] marrItems;
        EventHandler<DialogClickEventArgs> mevtItemClicked;
        string mstrNegativeText;
        EventHandler<DialogClickEventArgs> mevtNegativeClicked;
        DeviceDialog mdlgShown;

        AlertDialog(Context pandContext) { mandContext = pandContext; }

        public event EventHandler DismissEvent;
        public bool IsShowing => mdlgShown != null;
        /// <summary>A touch outside the dialog closes it; the device's back key does the same.</summary>
        public bool CanceledOnTouchOutside { get; private set; }

        public void SetCanceledOnTouchOutside(bool pblnCancel) => CanceledOnTouchOutside = pblnCancel;

        public void Show()
        {
            if (IsShowing) return;
            var arrButtons = (marrItems ?? new string[0]).Concat(new[] { mstrNegativeText }).ToArray();
            StandInDevice.DialogOpened += Opened;
            var tskAnswer = StandInDevice.Ask("list", mstrTitle, null, arrButtons);
            StandInDevice.DialogOpened -= Opened;
            tskAnswer.ContinueWith(t => StandInDevice.BeginInvokeOnUIThread(() => Answered(t.Result)));

            void Opened(DeviceDialog pdlgDialog) => mdlgShown = pdlgDialog;
        }

        void Answered(string pstrAnswer)
        {
            int intItem = marrItems == null ? -1 : Array.IndexOf(marrItems, pstrAnswer);
            if (intItem >= 0) mevtItemClicked?.Invoke(this, new DialogClickEventArgs(intItem));
            else if (pstrAnswer != null && pstrAnswer == mstrNegativeText) mevtNegativeClicked?.Invoke(this, new DialogClickEventArgs(ButtonNegative));
            mdlgShown = null;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog mandDialog;

            public Builder(Context pandContext) { mandDialog = new AlertDialog(pandContext); }

            public Builder SetTitle(string pstrTitle) { mandDialog.mstrTitle = pstrTitle; return this; }
            public Builder SetTitle(Java.Lang.ICharSequence pandTitle) { mandDialog.mstrTitle = pandTitle?.ToString(); return this; }

            public Builder SetItems(string[] parrItems, EventHandler<DialogClickEventArgs> pevtHandler)
            {
                mandDialog.marrItems = parrItems;
                mandDialog.mevtItemClicked = pevtHandler;
                return this;
            }

            public Builder SetNegativeButton(int pintTextId, EventHandler<DialogClickEventArgs> pevtHandler)
            {
                mandDialog.mstrNegativeText = mandDialog.mandContext.Resources.GetString(pintTextId);
                mandDialog.mevtNegativeClicked = pevtHandler;
                return this;
            }

            public AlertDialog Create() => mandDialog;
        }
    }
}
