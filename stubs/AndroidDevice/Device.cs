// Stand-in for the Android device: it starts the app's launcher activity (OnCreate, OnStart, OnResume), owns
// the UI thread, and turns the person's commands (tap, longpress, type, back, show, wait, answer) and device inputs
// (file, scan, location, push, permission, network, orientation, calendar ...) into what Android would do, then shows the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using DeviceHub;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public class Device
    {
        const string cstrAppAssembly = "Ralrivel.MobilePro.Droid";

        readonly UIThread mthdUI = new UIThread();
        Activity mandActivity;
        VisualElement mxamFocused;

        public FormsAppCompatActivity Activity => mandActivity as FormsAppCompatActivity;

        /// <summary>The device's storage: the app's home and data folders, the stand-ins' kept values and the providers' files.</summary>
        public static void UseStorage(string pstrFolder)
        {
            Directory.CreateDirectory(pstrFolder);
            StandInDevice.DataDirectory = pstrFolder;
            Environment.SetEnvironmentVariable("HOME", pstrFolder);
            // the app's files folder (LocalApplicationData) exists from installation on, as on Android
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(pstrFolder, ".local", "share")).FullName);
            // Personal (MyDocuments) is that same files folder on Android
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(pstrFolder, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(pstrFolder, ".config")).FullName);
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(pstrFolder, "cache"));
            Directory.CreateDirectory(Path.Combine(pstrFolder, "cache"));
            Android.Content.DeviceContentStore.StorageFolder = Path.Combine(pstrFolder, "media");
        }

        /// <summary>The activity the app's manifest marks as the launcher.</summary>
        public static Type FindLauncherActivity() =>
            Assembly.Load(cstrAppAssembly).GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Opens the app as Android does when its icon is tapped; false with a message when it has no launcher activity.</summary>
        public bool Start(out string pstrMessage)
        {
            var typActivity = FindLauncherActivity();
            pstrMessage = typActivity == null ? "The app has no launcher activity." : null;
            if (typActivity == null) return false;

            mthdUI.Crashed += ex => StandInDevice.Show("crash", ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
            mthdUI.AfterWork = () =>
            {
                Page xamShownBefore = Activity?.ShownPage;
                Activity?.UpdateShownPage();
                if (Activity?.ShownPage != xamShownBefore) Focus(null);
                foreach (var xamPopup in Screen.OpenPopups()) xamPopup.IsPlatformEnabled = true;
            };
            mthdUI.Run(() =>
            {
                mandActivity = (Activity)Activator.CreateInstance(typActivity);
                mandActivity.PerformCreate(null);
                mandActivity.PerformStart();
                mandActivity.PerformResume();
            });
            return true;
        }

        /// <summary>The screen as text, once the UI thread is quiet; what was shown since the last look is listed too.</summary>
        public string ShowScreen()
        {
            mthdUI.WaitIdle();
            return mthdUI.Run(() => Screen.Read(Activity?.ShownPage).Text(StandInDevice.TakeShown()));
        }

        /// <summary>Carries out one command line and returns the screen after it (or why it could not).</summary>
        public string Execute(string pstrLine)
        {
            if (mandActivity.IsFinishing) return "the app is closed" + Environment.NewLine;
            var arrParts = pstrLine.Trim().Split(new[] { ' ' }, 2);
            string strArg = arrParts.Length > 1 ? arrParts[1].Trim() : "";
            string strMessage = null;
            switch (arrParts[0].ToLowerInvariant())
            {
                case "tap": strMessage = Tap(strArg); break;
                case "longpress": strMessage = LongPress(strArg); break;
                case "type": strMessage = TypeText(strArg); break;
                case "draw": strMessage = Draw(strArg); break;
                case "back":
                    strMessage = Back();
                    if (mandActivity.IsFinishing) return strMessage + Environment.NewLine;
                    break;
                case "show": break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(strArg, CultureInfo.InvariantCulture))); break;
                case "answer": strMessage = Answer(strArg); break;
                case "file":
                case "scan":
                case "location":
                case "push":
                case "permission":
                case "push-opened":
                case "settings":
                case "network":
                case "energysaver":
                case "orientation":
                case "app":
                    StandInDevice.SendInput(arrParts[0].ToLowerInvariant(), strArg);
                    break;
                case "link": strMessage = OpenLink(strArg); break;
                case "events": ShowCalendarEvents(); break;
                case "calendar":
                    Android.Content.DeviceContentStore.Add(Android.Provider.CalendarContract.Calendars.ContentUri.ToString(), new System.Collections.Generic.Dictionary<string, object>
                    {
                        [Android.Provider.CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName] = strArg,
                        [Android.Provider.CalendarContract.Calendars.InterfaceConsts.AccountName] = "device",
                        [Android.Provider.CalendarContract.Calendars.InterfaceConsts.OwnerAccount] = "device",
                    });
                    break;
                default:
                    return "unknown command; commands: tap NAME|TEXT, longpress NAME|TEXT, type NAME TEXT, draw NAME X,Y X,Y...[;X,Y...], back, show, wait SECONDS, answer TEXT, file PATH, scan TEXT, location LAT,LON, push TEXT, push-opened TEXT, permission granted|denied, settings PERMISSION granted|denied, link URL, events, network WiFi|Cellular|..., energysaver on|off, orientation Portrait|Landscape, calendar NAME, app SCHEME" + Environment.NewLine;
            }
            return (strMessage == null ? "" : strMessage + Environment.NewLine) + ShowScreen();
        }

        /// <summary>The device's calendar app: each event's start, title and the link that opens it in its app.</summary>
        static void ShowCalendarEvents()
        {
            var lstEvents = Android.Content.DeviceContentStore.Rows(Android.Provider.CalendarContract.Events.ContentUri.ToString());
            foreach (var row in lstEvents.OrderBy(r => Convert.ToInt64(r[Android.Provider.CalendarContract.EventsColumns.Dtstart])))
                StandInDevice.Show("calendar", DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(row[Android.Provider.CalendarContract.EventsColumns.Dtstart])).LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                    + " " + row[Android.Provider.CalendarContract.EventsColumns.Title] + " " + row[Android.Provider.CalendarContract.EventsColumns.CustomAppUri]);
            if (lstEvents.Count == 0) StandInDevice.Show("calendar", "no events");
        }

        /// <summary>The person opens a link (in a browser, a calendar event, another app): Android hands it to the app's
        /// activity whose intent filter takes its scheme, the running one (OnNewIntent); else no app opens it.</summary>
        string OpenLink(string pstrUri)
        {
            string strScheme = pstrUri.Split(':')[0];
            if (!mandActivity.GetType().GetCustomAttributes<IntentFilterAttribute>().Any(f => string.Equals(f.DataScheme, strScheme, StringComparison.OrdinalIgnoreCase)))
                return "no app opens " + pstrUri;
            mthdUI.Run(() => mandActivity.PerformNewIntent(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(pstrUri))));
            return null;
        }

        /// <summary>Answers the open dialog with the button showing that text (its spaces are not seen on the screen).</summary>
        string Answer(string pstrAnswer)
        {
            var dlg = StandInDevice.OpenDialogs.LastOrDefault();
            if (dlg == null) return "no dialog is open";
            StandInDevice.AnswerDialog(dlg.Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), pstrAnswer, StringComparison.OrdinalIgnoreCase)) ?? pstrAnswer, dlg);
            return null;
        }

        string Back()
        {
            var dlg = StandInDevice.OpenDialogs.LastOrDefault();
            if (dlg != null)
            {
                StandInDevice.CloseDialog(dlg);
                return null;
            }
            // an open navigation drawer takes the back key when no popup is over it (DrawerLayout closes its drawers)
            bool blnDrawerClosed = mthdUI.Run(() =>
            {
                if (Screen.OpenPopups().Count > 0 || !(Activity?.FormsApplication?.MainPage is FlyoutPage xamFlyoutPage) || !xamFlyoutPage.IsPresented
                    || xamFlyoutPage.FlyoutLayoutBehavior == FlyoutLayoutBehavior.Split) return false;
                xamFlyoutPage.IsPresented = false;
                return true;
            });
            if (blnDrawerClosed) return null;
            // Android's back key goes to the popup plugin first (Rg.Plugins.Popup's Popup.SendBackPressed), which hands it on to the activity when no popup is shown.
            var mthSendBackPressed = Type.GetType("Rg.Plugins.Popup.Popup, Rg.Plugins.Popup")?.GetMethod("SendBackPressed");
            mthdUI.Run(() =>
            {
                if (mthSendBackPressed != null) mthSendBackPressed.Invoke(null, new object[] { (Action)mandActivity.OnBackPressed });
                else mandActivity.OnBackPressed();
            });
            if (!mandActivity.IsFinishing) return null;
            mthdUI.WaitIdle();
            mthdUI.Run(() =>
            {
                mandActivity.PerformPause();
                mandActivity.PerformStop();
                mandActivity.PerformDestroy();
            });
            return "the app was closed";
        }

        /// <summary>The item on the screen named NAME (x:Name) or showing TEXT: open popups first, top one first (each in its own order), then the page;
        /// NAME#N is the Nth such item, and KIND#N the N-th view of that kind, for a view with neither name nor text (an empty Entry).</summary>
        ScreenItem Find(Screen pscrScreen, string pstrNameOrText, Func<ScreenItem, bool> pfncAlso = null)
        {
            int intPopup = 0;
            var lstItems = pscrScreen.PopupItems.GroupBy(i => i.Depth == 0 ? ++intPopup : intPopup).Reverse().SelectMany(g => g).Concat(pscrScreen.PageItems).Where(i => !(i.Target is Page) || i.Target is FlyoutPage).ToList();
            var mtcNumbered = Regex.Match(pstrNameOrText, @"^(.+)#(\d+)$");
            if (mtcNumbered.Success)
                return lstItems.Where(i => string.Equals(i.Name, mtcNumbered.Groups[1].Value, StringComparison.OrdinalIgnoreCase) || string.Equals(i.Text, mtcNumbered.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                    || i.Kind == mtcNumbered.Groups[1].Value).ElementAtOrDefault(int.Parse(mtcNumbered.Groups[2].Value) - 1);
            return lstItems.FirstOrDefault(i => string.Equals(i.Name, pstrNameOrText, StringComparison.OrdinalIgnoreCase))
                ?? lstItems.FirstOrDefault(i => string.Equals(i.Text, pstrNameOrText, StringComparison.OrdinalIgnoreCase))
                ?? (pfncAlso == null ? null : lstItems.FirstOrDefault(pfncAlso));
        }

        string Tap(string pstrTarget)
        {
            var dlg = StandInDevice.OpenDialogs.LastOrDefault();
            if (dlg != null)
            {
                string strButton = dlg.Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), pstrTarget, StringComparison.OrdinalIgnoreCase));
                if (strButton == null) return "a dialog is open: tap one of its buttons (" + string.Join(" | ", dlg.Buttons) + ") or go back";
                StandInDevice.AnswerDialog(strButton, dlg);
                return null;
            }
            mthdUI.WaitIdle();
            return mthdUI.Run(() =>
            {
                var item = Find(Screen.Read(Activity?.ShownPage), pstrTarget);
                if (item == null && string.Equals(pstrTarget, "background", StringComparison.OrdinalIgnoreCase) && Screen.OpenPopups().Count == 0 && Screen.OpenAttachedPopups().Count > 0)
                {
                    // a tap outside the popup attached to a view (Telerik's RadPopup closes unless modal)
                    Screen.OpenAttachedPopups().Last().GetType().GetMethod("SendOutsideTapped").Invoke(null, null);
                    return null;
                }
                if (item == null && string.Equals(pstrTarget, "background", StringComparison.OrdinalIgnoreCase) && Screen.OpenPopups().Count > 0)
                {
                    // a tap on the dimmed background around the top popup (Rg.Plugins.Popup's Popup.SendBackgroundClicked)
                    Type.GetType("Rg.Plugins.Popup.Popup, Rg.Plugins.Popup").GetMethod("SendBackgroundClicked").Invoke(null, null);
                    return null;
                }
                if (item == null) return "nothing on the screen is named or shows \"" + pstrTarget + "\"";
                if (item.Target is VisualElement ve && !ve.IsEnabled) return item.Kind + " is disabled";
                return TapItem(item);
            });
        }

        string TapItem(ScreenItem pitmItem)
        {
            switch (pitmItem.Target)
            {
                case Button btn: Focus(null); ((IButtonController)btn).SendClicked(); return null;
                case ImageButton ibt: Focus(null); ibt.SendClicked(); return null;
                case Switch swt: swt.IsToggled = !swt.IsToggled; return null;
                case CheckBox chk: chk.IsChecked = !chk.IsChecked; return null;
                case Xamarin.Forms.Maps.Pin pin: pin.SendMarkerClick(); return null;
                case Xamarin.Forms.Maps.Map map: map.SendMapClicked(map.VisibleRegion.Center); return null;
                case ToolbarItem tbi: ((IMenuItemController)tbi).Activate(); return null;
                case FlyoutPage xamFlyoutPage: xamFlyoutPage.IsPresented = true; return null;
                case Picker pck when Platform.GetRenderer(pck) is IPickerRenderer rndPicker:
                    // the touch focuses the picker's field, then its click goes to the renderer
                    Focus(pck);
                    rndPicker.OnClick();
                    return null;
                case Picker pck: OpenPicker(pck); return null;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    Focus((VisualElement)pitmItem.Target);
                    return null;
                case Cell cell when cell.Parent is ListView lv:
                    var lstCells = lv.TemplatedItems.Cast<Cell>().ToList();
                    if (lv.IsGroupingEnabled)
                    {
                        var tupIndex = lv.TemplatedItems.GetGroupAndIndexOfItem(cell.BindingContext);
                        lv.NotifyRowTapped(tupIndex.Item1, tupIndex.Item2, cell);
                    }
                    else lv.NotifyRowTapped(lstCells.IndexOf(cell), cell);
                    return null;
                case Cell cell:
                    typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
                    return null;
            }
            for (var xamElement = pitmItem.Target as Element; xamElement != null; xamElement = xamElement.Parent)
            {
                if (xamElement is View vw && vw.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tgr in vw.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tgr.SendTapped(vw);
                    return null;
                }
                // a view in a list row passes the tap to the row
                if (xamElement is Cell && xamElement != pitmItem.Target) return TapItem(new ScreenItem { Target = xamElement, Kind = xamElement.GetType().Name });
            }
            if (pitmItem.ItemOf != null)
            {
                for (var xamElement = pitmItem.Target as Element; xamElement != null; xamElement = xamElement.Parent)
                    if (xamElement is SelectableItemsView siv) { Select(siv, pitmItem.ItemOf); return null; }
                var colView = Screen.OpenPopups().Cast<Element>().Concat(new[] { Activity?.ShownPage }).Where(p => p != null)
                    .SelectMany(p => p.Descendants()).OfType<SelectableItemsView>().FirstOrDefault(v => v.ItemsSource?.Cast<object>().Contains(pitmItem.ItemOf) == true);
                if (colView != null) { Select(colView, pitmItem.ItemOf); return null; }
            }
            return "tapping " + pitmItem.Kind + " does nothing";
        }

        /// <summary>A finger held on the item: the innermost native view of its renderer that takes long clicks raises LongClick
        /// (Android hands a touch to the deepest view first).</summary>
        string LongPress(string pstrTarget)
        {
            mthdUI.WaitIdle();
            return mthdUI.Run(() =>
            {
                var item = Find(Screen.Read(Activity?.ShownPage), pstrTarget);
                if (item == null) return "nothing on the screen is named or shows \"" + pstrTarget + "\"";
                var lstViews = new System.Collections.Generic.List<Android.Views.View>();
                for (var andView = item.Target is VisualElement ve ? Platform.GetRenderer(ve)?.View : null; andView != null; andView = (andView as Android.Views.ViewGroup)?.GetChildAt(0)) lstViews.Insert(0, andView);
                return lstViews.Any(v => v.PerformLongClick()) ? null : "long-pressing " + item.Kind + " does nothing";
            });
        }

        static void Select(SelectableItemsView pxamView, object pobjItem)
        {
            if (pxamView.SelectionMode == SelectionMode.Multiple)
            {
                if (!pxamView.SelectedItems.Remove(pobjItem)) pxamView.SelectedItems.Add(pobjItem);
            }
            else if (pxamView.SelectionMode == SelectionMode.Single) pxamView.SelectedItem = pobjItem;
        }

        /// <summary>Android's picker: a dialog listing the items; the chosen one becomes the selection.</summary>
        void OpenPicker(Picker pxamPicker)
        {
            Focus(pxamPicker);
            var lstItems = pxamPicker.Items.ToList();
            StandInDevice.Ask("picker", pxamPicker.Title, null, lstItems.Concat(new[] { "Cancel" }).ToArray()).ContinueWith(t => StandInDevice.BeginInvokeOnUIThread(() =>
            {
                int intIndex = lstItems.IndexOf(t.Result);
                if (intIndex >= 0) ((IElementController)pxamPicker).SetValueFromRenderer(Picker.SelectedIndexProperty, intIndex);
                Focus(null);
            }));
        }

        void Focus(VisualElement pxamElement)
        {
            if (mxamFocused == pxamElement) return;
            if (mxamFocused != null) ((IElementController)mxamFocused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            mxamFocused = pxamElement;
            if (pxamElement != null) ((IElementController)pxamElement).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>A finger drawing on a pad (a view that keeps Strokes, as a signature pad): each stroke is its points "X,Y X,Y ...",
        /// strokes are separated by ';' and are added to what is drawn already.</summary>
        string Draw(string pstrArgs)
        {
            var arrArgs = pstrArgs.Split(new[] { ' ' }, 2);
            mthdUI.WaitIdle();
            return mthdUI.Run(() =>
            {
                var item = Find(Screen.Read(Activity?.ShownPage), arrArgs[0]);
                var prpStrokes = item?.Target.GetType().GetProperty("Strokes");
                if (prpStrokes == null) return "nothing on the screen named \"" + arrArgs[0] + "\" takes strokes";
                if (item.Target is VisualElement ve && !ve.IsEnabled) return item.Kind + " is disabled";
                var arrStrokes = (arrArgs.Length > 1 ? arrArgs[1] : "").Split(';')
                    .Select(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                        .Select(a => new Point(double.Parse(a[0], CultureInfo.InvariantCulture), double.Parse(a[1], CultureInfo.InvariantCulture))).ToArray())
                    .Where(a => a.Length > 0);
                prpStrokes.SetValue(item.Target, ((System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<Point>>)prpStrokes.GetValue(item.Target)).Concat(arrStrokes).ToArray());
                return null;
            });
        }

        string TypeText(string pstrArgs)
        {
            var arrArgs = pstrArgs.Split(new[] { ' ' }, 2);
            string strName = arrArgs[0], strText = arrArgs.Length > 1 ? arrArgs[1] : "";
            var dlg = StandInDevice.OpenDialogs.LastOrDefault();
            if (dlg != null)
            {
                if (!string.Equals(strName, "dialog", StringComparison.OrdinalIgnoreCase)) return "a dialog is open: type dialog TEXT, then answer with a button";
                dlg.Text = strText;
                return null;
            }
            mthdUI.WaitIdle();
            return mthdUI.Run(() =>
            {
                var item = Find(Screen.Read(Activity?.ShownPage), strName, i => i.Target is Entry ent && string.Equals(ent.Placeholder, strName, StringComparison.OrdinalIgnoreCase));
                if (item == null) return "nothing on the screen is named \"" + strName + "\"";
                if (item.Target is VisualElement ve && !ve.IsEnabled) return item.Kind + " is disabled";
                switch (item.Target)
                {
                    case Entry ent: if (ent.IsReadOnly) return "Entry is read-only"; Focus(ent); ent.Text = strText; return null;
                    case Editor edt: if (edt.IsReadOnly) return "Editor is read-only"; Focus(edt); edt.Text = strText; return null;
                    case SearchBar sb: Focus(sb); sb.Text = strText; return null;
                    case EntryCell ec: ec.Text = strText; return null;
                    case DatePicker dtp: dtp.Date = DateTime.Parse(strText, CultureInfo.CurrentCulture); return null;
                    case TimePicker tmp: tmp.Time = TimeSpan.Parse(strText, CultureInfo.CurrentCulture); return null;
                    case Picker pck:
                        int intIndex = pck.Items.ToList().FindIndex(s => string.Equals(s, strText, StringComparison.OrdinalIgnoreCase));
                        if (intIndex < 0) return "the picker has no item \"" + strText + "\"";
                        ((IElementController)pck).SetValueFromRenderer(Picker.SelectedIndexProperty, intIndex);
                        return null;
                    default: return "cannot type into " + item.Kind;
                }
            });
        }
    }
}
