// Stand-in for Android.Content (Context, ContentResolver, ContentValues, ContentUris, DialogClickEventArgs),
// Android.Content.Res.Resources, Android.Net.Uri and Android.Database.ICursor of Mono.Android. The content
// resolver acts on the device's content store (DeviceContentStore): the calendar provider and MediaStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Net
{
    /// <summary>An Android content or web URI.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string mstrUri;
        Uri(string pstrUri) { mstrUri = pstrUri; }

        public static Uri Parse(string pstrUri) => new Uri(pstrUri);
        public string LastPathSegment => mstrUri.TrimEnd('/').Split('/').Last();
        public override string ToString() => mstrUri;
    }
}

namespace Android.Database
{
    /// <summary>Rows that a content resolver query returns, read one at a time.</summary>
    public interface ICursor : IDisposable
    {
        bool MoveToNext();
        string GetString(int pintColumn);
        long GetLong(int pintColumn);
    }
}

namespace Android.Content.PM
{
    /// <summary>The device's installed packages; the app's package version is its assembly's version.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string pstrPackageName, int pintFlags)
        {
            var attVersion = (System.Reflection.AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(Context.AppAssembly, typeof(System.Reflection.AssemblyInformationalVersionAttribute));
            string strVersion = attVersion?.InformationalVersion ?? Context.AppAssembly.GetName().Version.ToString();
            // The version comes from the app assembly's informational version, cut at '+', or else
            // its assembly version. Any package name is accepted, unlike Android, which throws
            // NameNotFoundException for a package that is not installed.
            return new PackageInfo { PackageName = pstrPackageName, VersionName = strVersion.Split('+')[0] };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: ids are the constants of the app's Resource class (Resource.Drawable.NAME ...).</summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>Android's own strings (android.R.string) that dialogs show.</summary>
        static readonly Dictionary<int, string> mdicSystemStrings = new Dictionary<int, string> { { Android.Resource.String.Cancel, "Cancel" }, { Android.Resource.String.Ok, "OK" } };

        /// <summary>
        /// The package argument is ignored here. As in Android, a name that is not found gives 0.
        /// </summary>
        public int GetIdentifier(string pstrName, string pstrDefType, string pstrDefPackage) =>
            (int?)ResourceIds(pstrDefType).FirstOrDefault(f => f.Name == pstrName)?.GetValue(null) ?? 0;

        /// <summary>The ids of a resource type (drawable: Resource.Drawable ...) in the Resource classes of the loaded assemblies.</summary>
        internal static IEnumerable<System.Reflection.FieldInfo> ResourceIds(string pstrDefType)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type typ;
                try { typ = asm.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType(Capitalized(pstrDefType)) != null); }
                catch (System.Reflection.ReflectionTypeLoadException) { continue; }
                if (typ != null) foreach (var fld in typ.GetNestedType(Capitalized(pstrDefType)).GetFields()) yield return fld;
            }
        }

        /// <summary>
        /// Only the two android.R strings in the table are known, so any app string id throws
        /// NotFoundException here, whereas Android returns the app's string resources.
        /// </summary>
        public string GetString(int pintId) => mdicSystemStrings.TryGetValue(pintId, out var str) ? str : throw new NotFoundException("String resource ID #0x" + pintId.ToString("x"));

        static string Capitalized(string pstrText) => char.ToUpperInvariant(pstrText[0]) + pstrText.Substring(1);

        public class NotFoundException : Exception
        {
            public NotFoundException(string pstrMessage) : base(pstrMessage) { }
        }
    }
}

namespace Android
{
    /// <summary>android.R: Android's own resource ids.</summary>
    public static class Resource
    {
        public static class String
        {
            public const int Cancel = 17039360;
            public const int Ok = 17039370;
        }
    }
}

namespace Android.Content
{
    /// <summary>What an app component runs in: its package, resources and the device's content.</summary>
    public class Context : Java.Lang.Object
    {
        /// <summary>The app's package: the assembly of its activities.</summary>
        internal static System.Reflection.Assembly AppAssembly;
        readonly List<IComponentCallbacks> mlstComponentCallbacks = new List<IComponentCallbacks>();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public virtual Context ApplicationContext => this;
        public string PackageName => AppAssembly?.GetName().Name.ToLowerInvariant();
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>Callbacks told of the device's memory state (the device sends none here).</summary>
        public void RegisterComponentCallbacks(IComponentCallbacks pandCallbacks) => ApplicationContext.mlstComponentCallbacks.Add(pandCallbacks);
    }

    public interface IComponentCallbacks
    {
        void OnLowMemory();
    }

    /// <summary>A request to another app or component: an action (pick content, take a picture), a type, extras and the data it returns.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly Dictionary<string, object> mdicExtras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string pstrAction) { Action = pstrAction; }
        public Intent(string pstrAction, Android.Net.Uri pandData) { Action = pstrAction; Data = pandData; }

        public string Action { get; set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ClipData ClipData { get; set; }

        public Intent SetType(string pstrType) { Type = pstrType; return this; }
        public Intent PutExtra(string pstrName, bool pblnValue) { mdicExtras[pstrName] = pblnValue; return this; }
        /// <summary>
        /// An extra stored under this name with another type throws InvalidCastException here,
        /// unlike Android, which returns the default.
        /// </summary>
        public bool GetBooleanExtra(string pstrName, bool pblnDefault) => mdicExtras.TryGetValue(pstrName, out var obj) ? (bool)obj : pblnDefault;
    }

    /// <summary>Several content URIs that an activity returns (a multiple pick).</summary>
    public class ClipData : Java.Lang.Object
    {
        readonly List<Android.Net.Uri> mlstUris;
        internal ClipData(List<Android.Net.Uri> plstUris) { mlstUris = plstUris; }

        public int ItemCount => mlstUris.Count;
        public Item GetItemAt(int pintIndex) => new Item(mlstUris[pintIndex]);

        public class Item : Java.Lang.Object
        {
            internal Item(Android.Net.Uri pandUri) { Uri = pandUri; }
            public Android.Net.Uri Uri { get; }
        }
    }

    /// <summary>A context that hands its work on to a base context.</summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context pandBaseContext) { BaseContext = pandBaseContext; }
        public Context BaseContext { get; }
        public override ContentResolver ContentResolver => BaseContext.ContentResolver;
        public override Android.Content.Res.Resources Resources => BaseContext.Resources;
        public override Context ApplicationContext => BaseContext.ApplicationContext;
    }

    /// <summary>Column values of a content row to insert or update.</summary>
    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> mdicValues = new Dictionary<string, object>();

        public void Put(string pstrKey, string pstrValue) => mdicValues[pstrKey] = pstrValue;
        public void Put(string pstrKey, long plngValue) => mdicValues[pstrKey] = plngValue;
        public void Put(string pstrKey, int pintValue) => mdicValues[pstrKey] = (long)pintValue;
        public void Put(string pstrKey, double pdblValue) => mdicValues[pstrKey] = pdblValue;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri pandUri, long plngId) => Android.Net.Uri.Parse(pandUri.ToString().TrimEnd('/') + "/" + plngId);
    }

    /// <summary>Which item or button of a dialog was clicked.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int pintWhich) { Which = pintWhich; }
        public int Which { get; }
    }

    /// <summary>Reaches the device's content providers (calendar, MediaStore) through content URIs.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Android.Database.ICursor Query(Android.Net.Uri pandUri, string[] parrProjection, string pstrSelection, string[] parrSelectionArgs, string pstrSortOrder)
        {
            var lstRows = DeviceContentStore.Select(pandUri, pstrSelection, parrSelectionArgs);
            // The sort order is read as one column name and an optional DESC, not as an SQL ORDER
            // BY clause.
            if (!string.IsNullOrEmpty(pstrSortOrder))
            {
                var arrParts = pstrSortOrder.Trim().Split(' ');
                Func<Dictionary<string, object>, object> fncKey = row => row.TryGetValue(arrParts[0], out var obj) ? obj : null;
                lstRows = arrParts.Length > 1 && arrParts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? lstRows.OrderByDescending(fncKey).ToList() : lstRows.OrderBy(fncKey).ToList();
            }
            // A null projection fails when a value is read, unlike Android, where null means all
            // columns.
            return new StoreCursor(lstRows, parrProjection);
        }

        public Android.Net.Uri Insert(Android.Net.Uri pandUri, ContentValues pandValues) => DeviceContentStore.Insert(pandUri, pandValues.mdicValues);

        public int Update(Android.Net.Uri pandUri, ContentValues pandValues, string pstrWhere, string[] parrSelectionArgs)
        {
            var lstRows = DeviceContentStore.Select(pandUri, pstrWhere, parrSelectionArgs);
            foreach (var row in lstRows)
                foreach (var kv in pandValues.mdicValues) row[kv.Key] = kv.Value;
            return lstRows.Count;
        }

        public int Delete(Android.Net.Uri pandUri, string pstrWhere, string[] parrSelectionArgs) => DeviceContentStore.Delete(pandUri, pstrWhere, parrSelectionArgs);

        /// <summary>
        /// The stream is a file in StorageFolder named from the URI, created or overwritten, rather
        /// than a stream from a provider.
        /// </summary>
        public Stream OpenOutputStream(Android.Net.Uri pandUri) => File.Create(DeviceContentStore.DataFilePath(pandUri));
        public Stream OpenInputStream(Android.Net.Uri pandUri) => File.OpenRead(DeviceContentStore.DataFilePath(pandUri));

        class StoreCursor : Android.Database.ICursor
        {
            readonly List<Dictionary<string, object>> mlstRows;
            readonly string[] marrColumns;
            int mintPosition = -1;

            public StoreCursor(List<Dictionary<string, object>> plstRows, string[] parrColumns) { mlstRows = plstRows; marrColumns = parrColumns; }

            public bool MoveToNext() => ++mintPosition < mlstRows.Count;
            object Value(int pintColumn) => mlstRows[mintPosition].TryGetValue(marrColumns[pintColumn], out var obj) ? obj : null;
            public string GetString(int pintColumn) => Value(pintColumn)?.ToString();
            public long GetLong(int pintColumn) => Convert.ToInt64(Value(pintColumn) ?? 0L);
            public void Dispose() { }
        }
    }

    /// <summary>The device's content providers: a table per content URI (calendars, events, reminders, images),
    /// rows with an _id; a row's data file (an image) lies in the device's storage folder.</summary>
    public static class DeviceContentStore
    {
        static readonly object mobjLock = new object();
        static readonly Dictionary<string, List<Dictionary<string, object>>> mdicTables = new Dictionary<string, List<Dictionary<string, object>>>();
        /// <summary>
        /// One counter numbers the rows of every table, so _id values are unique across tables,
        /// unlike Android providers, which number each table on its own.
        /// </summary>
        static long mlngNextId = 1;

        /// <summary>The folder where the device keeps files that providers write (gallery images).</summary>
        public static string StorageFolder { get; set; } = Path.Combine(Path.GetTempPath(), "standin-android-storage");

        /// <summary>Adds a row as the device itself would (a calendar of an account on the device); returns its _id.</summary>
        public static long Add(string pstrTableUri, IDictionary<string, object> pdicValues) => long.Parse(Insert(Android.Net.Uri.Parse(pstrTableUri), pdicValues).LastPathSegment);

        internal static Android.Net.Uri Insert(Android.Net.Uri pandUri, IDictionary<string, object> pdicValues)
        {
            lock (mobjLock)
            {
                var row = new Dictionary<string, object>(pdicValues) { ["_id"] = mlngNextId++ };
                Table(pandUri.ToString()).Add(row);
                return ContentUris.WithAppendedId(pandUri, (long)row["_id"]);
            }
        }

        internal static List<Dictionary<string, object>> Select(Android.Net.Uri pandUri, string pstrSelection, string[] parrSelectionArgs)
        {
            lock (mobjLock)
            {
                SplitUri(pandUri, out var strTable, out var lngId);
                var lstRows = Table(strTable).Where(row => lngId == null || (long)row["_id"] == lngId).ToList();
                return lstRows.Where(row => Matches(row, pstrSelection, parrSelectionArgs)).ToList();
            }
        }

        internal static int Delete(Android.Net.Uri pandUri, string pstrSelection, string[] parrSelectionArgs)
        {
            lock (mobjLock)
            {
                SplitUri(pandUri, out var strTable, out _);
                var lstRows = Select(pandUri, pstrSelection, parrSelectionArgs);
                foreach (var row in lstRows)
                {
                    Table(strTable).Remove(row);
                    if (File.Exists(DataFilePath(ContentUris.WithAppendedId(Android.Net.Uri.Parse(strTable), (long)row["_id"]))))
                        File.Delete(DataFilePath(ContentUris.WithAppendedId(Android.Net.Uri.Parse(strTable), (long)row["_id"])));
                }
                return lstRows.Count;
            }
        }

        internal static string DataFilePath(Android.Net.Uri pandUri)
        {
            Directory.CreateDirectory(StorageFolder);
            return Path.Combine(StorageFolder, pandUri.ToString().Replace("content://", "").Replace('/', '_'));
        }

        /// <summary>A copy of a table's rows, as the device's own apps read them (the calendar app's events).</summary>
        public static List<Dictionary<string, object>> Rows(string pstrTableUri)
        {
            lock (mobjLock) return Table(pstrTableUri).Select(row => new Dictionary<string, object>(row)).ToList();
        }

        /// <summary>Forgets every row (a new device).</summary>
        public static void Reset() { lock (mobjLock) mdicTables.Clear(); }

        static List<Dictionary<string, object>> Table(string pstrTable)
        {
            if (!mdicTables.TryGetValue(pstrTable, out var lst)) mdicTables[pstrTable] = lst = new List<Dictionary<string, object>>();
            return lst;
        }

        static void SplitUri(Android.Net.Uri pandUri, out string pstrTable, out long? plngId)
        {
            string strUri = pandUri.ToString().TrimEnd('/');
            plngId = long.TryParse(pandUri.LastPathSegment, out var lng) ? lng : (long?)null;
            pstrTable = plngId == null ? strUri : strUri.Substring(0, strUri.LastIndexOf('/'));
        }

        /// <summary>A selection of "column=value" terms joined by AND; a value of ? takes the next selection argument.</summary>
        static bool Matches(Dictionary<string, object> pdicRow, string pstrSelection, string[] parrSelectionArgs)
        {
            if (string.IsNullOrWhiteSpace(pstrSelection)) return true;
            int intArg = 0;
            // Only "column=value" terms joined by AND are understood, compared as
            // invariant-culture text, whereas Android providers take a full SQL WHERE clause.
            foreach (var strTerm in System.Text.RegularExpressions.Regex.Split(pstrSelection, @"\s+AND\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var arrParts = strTerm.Split(new[] { '=' }, 2);
                string strValue = arrParts[1].Trim().Trim('\'');
                if (strValue == "?") strValue = parrSelectionArgs[intArg++];
                if (!pdicRow.TryGetValue(arrParts[0].Trim(), out var obj) || Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture) != strValue) return false;
            }
            return true;
        }
    }
}
