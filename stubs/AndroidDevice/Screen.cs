// Stand-in for what the Android device draws: the views of the page on top, the tab strip of a tabbed page while
// its TabLayout is visible, the open popups, dialogs and what the device shows beside them, as lines of text
// (each view's x:Name, kind, text and state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DeviceHub;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    /// <summary>One thing on the screen: a view, a cell, a list item or a toolbar item.</summary>
    public class ScreenItem
    {
        public object Target { get; set; }
        public object ItemOf { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        public string State { get; set; }
        public int Depth { get; set; }

        public override string ToString() =>
            new string(' ', Depth * 2) + Kind + (string.IsNullOrEmpty(Name) ? "" : " " + Name) + (Text == null ? "" : " \"" + Text + "\"") + (string.IsNullOrEmpty(State) ? "" : " (" + State + ")");
    }

    public class Screen
    {
        /// <summary>The views a collection view has made for its items, kept so a tap reaches the same view.</summary>
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> mdicItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public List<ScreenItem> PageItems { get; } = new List<ScreenItem>();
        public List<ScreenItem> PopupItems { get; } = new List<ScreenItem>();
        readonly Dictionary<object, string> mdicFieldNames = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        string mstrHeader = "";

        /// <summary>Reads the screen; call on the UI thread.</summary>
        public static Screen Read(Page pxamShownPage)
        {
            var scr = new Screen();
            var app = Application.Current;
            if (pxamShownPage != null)
            {
                var lstNav = pxamShownPage.Navigation?.NavigationStack?.Where(p => p != null).Select(p => p.GetType().Name).ToList();
                var lstModal = app?.MainPage?.Navigation.ModalStack.Select(p => p.GetType().Name).ToList();
                var lstChain = new List<Page>();
                for (Page xamPage = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage; xamPage != null && xamPage != pxamShownPage; xamPage = InnerPage(xamPage)) lstChain.Add(xamPage);
                scr.mstrHeader = "page: " + pxamShownPage.GetType().Name + (string.IsNullOrEmpty(pxamShownPage.Title) ? "" : " \"" + pxamShownPage.Title + "\"")
                    + (lstChain.Count > 0 ? "   in: " + string.Join(" > ", lstChain.Select(p => p.GetType().Name)) : "")
                    + (lstNav != null && lstNav.Count > 1 ? "   navigation: " + string.Join(" > ", lstNav) : "")
                    + (lstModal != null && lstModal.Count > 0 ? "   modal: " + string.Join(" > ", lstModal) : "");
                scr.Walk(pxamShownPage, 0, scr.PageItems);
                // the action bar's title view: NavigationPage.TitleView of the navigation page's current page
                if (lstChain.OfType<NavigationPage>().LastOrDefault()?.CurrentPage is Page xamTitledPage && NavigationPage.GetHasNavigationBar(xamTitledPage)
                    && NavigationPage.GetTitleView(xamTitledPage) is View xamTitleView)
                {
                    var lstTitleItems = new List<ScreenItem>();
                    scr.Walk(xamTitleView, 1, lstTitleItems);
                    scr.PageItems.InsertRange(Math.Min(1, scr.PageItems.Count), lstTitleItems);
                }
                // the drawer button of a flyout page whose flyout is closed
                foreach (var xamFlyoutPage in lstChain.OfType<FlyoutPage>().Where(f => !f.IsPresented && f.Flyout != null))
                    scr.PageItems.Insert(1, new ScreenItem { Target = xamFlyoutPage, Kind = "FlyoutButton", Name = "flyout", Text = xamFlyoutPage.Flyout.Title, Depth = 1 });
                // the tab strip of a tabbed page, while its renderer shows its TabLayout
                foreach (var xamTabbedPage in lstChain.OfType<TabbedPage>().Where(TabStripShown))
                    scr.PageItems.InsertRange(1, xamTabbedPage.Children.Select(p => new ScreenItem { Target = p, Kind = "Tab", Text = p.Title, State = p == xamTabbedPage.CurrentPage ? "selected" : null, Depth = 1 }));
                // the rest of the action bar: the toolbar items of the pages that hold the shown one
                scr.PageItems.InsertRange(1, scr.ActionBar(lstChain));
            }
            foreach (var xamPopup in OpenPopups()) scr.Walk(xamPopup, 0, scr.PopupItems);
            foreach (var xamPopup in OpenAttachedPopups())
            {
                scr.PopupItems.Add(scr.Describe(xamPopup, 0));
                if (xamPopup.GetType().GetProperty("Content")?.GetValue(xamPopup) is View xamContent) scr.Walk(xamContent, 1, scr.PopupItems);
            }
            return scr;
        }

        /// <summary>The popups attached to views and open over them, first opened first (the Telerik RadPopup stand-in's OpenPopups).</summary>
        public static IList<Element> OpenAttachedPopups() =>
            (Type.GetType("Telerik.XamarinForms.Primitives.RadPopup, Telerik.XamarinForms.Primitives")?.GetProperty("OpenPopups", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as IEnumerable)?.OfType<Element>().ToList()
            ?? new List<Element>();

        List<ScreenItem> ActionBar(List<Page> plstChain)
        {
            var lstItems = new List<ScreenItem>();
            foreach (var xamPage in plstChain)
            {
                NameFields(xamPage);
                foreach (var tbi in xamPage.ToolbarItems)
                    lstItems.Add(new ScreenItem { Target = tbi, Kind = "ToolbarItem", Name = !string.IsNullOrEmpty(tbi.StyleId) ? tbi.StyleId : mdicFieldNames.TryGetValue(tbi, out var strName) ? strName : null, Text = tbi.Text ?? (tbi.IconImageSource as FileImageSource)?.File, Depth = 1 });
            }
            return lstItems;
        }

        static bool TabStripShown(TabbedPage pxamTabbedPage) =>
            Xamarin.Forms.Platform.Android.Platform.GetRenderer(pxamTabbedPage)?.View is Android.Views.ViewGroup andView
            && Enumerable.Range(0, andView.ChildCount).Select(andView.GetChildAt).Any(v => v is Google.Android.Material.Tabs.TabLayout && v.Visibility == Android.Views.ViewStates.Visible);

        static Page InnerPage(Page pxamPage) =>
            pxamPage is IPageContainer<Page> xamContainer ? xamContainer.CurrentPage : pxamPage is FlyoutPage xamFlyoutPage ? (xamFlyoutPage.IsPresented ? xamFlyoutPage.Flyout : xamFlyoutPage.Detail) : null;

        /// <summary>The popups open on the device, bottom first (the Rg.Plugins.Popup stand-in's PopupNavigation stack).</summary>
        public static IList<Page> OpenPopups()
        {
            var objInstance = mlazPopupNavigation.Value;
            var colStack = objInstance?.GetType().GetProperty("PopupStack")?.GetValue(objInstance) as IEnumerable;
            return colStack?.OfType<Page>().ToList() ?? new List<Page>();
        }

        static readonly Lazy<object> mlazPopupNavigation = new Lazy<object>(() =>
            Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup")?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null));

        public string Text(IList<ShownItem> plstShown)
        {
            var sb = new StringBuilder();
            sb.AppendLine("--- " + (mstrHeader.Length > 0 ? mstrHeader : "no page") + " ---");
            foreach (var item in PageItems.Skip(1)) sb.AppendLine(item.ToString());
            if (PopupItems.Count > 0)
            {
                sb.AppendLine("--- popups ---");
                foreach (var item in PopupItems) sb.AppendLine(item.ToString());
            }
            var lstDialogs = StandInDevice.OpenDialogs;
            if (lstDialogs.Count > 0)
            {
                sb.AppendLine("--- dialogs ---");
                foreach (var dlg in lstDialogs)
                    sb.AppendLine("[" + dlg.Kind + "] " + dlg.Title + (string.IsNullOrEmpty(dlg.Message) ? "" : ": " + dlg.Message)
                        + (dlg.Text == null ? "" : "  text: \"" + dlg.Text + "\"") + "  buttons: " + string.Join(" | ", dlg.Buttons));
            }
            if (plstShown.Count > 0)
            {
                sb.AppendLine("--- shown ---");
                foreach (var item in plstShown) sb.AppendLine(item.ToString());
            }
            return sb.ToString();
        }

        void Walk(Element pxamElement, int pintDepth, List<ScreenItem> plstItems)
        {
            if (pxamElement is VisualElement ve && !ve.IsVisible) return;
            NameFields(pxamElement);
            plstItems.Add(Describe(pxamElement, pintDepth));

            switch (pxamElement)
            {
                case ListView lv:
                    var lstCells = lv.IsGroupingEnabled
                        ? Enumerable.Range(0, lv.TemplatedItems.Count).SelectMany(i => ((ITemplatedItemsList<Cell>)lv.TemplatedItems).GetGroup(i).Cast<Cell>())
                        : lv.TemplatedItems.Cast<Cell>();
                    foreach (var cell in lstCells) WalkCell(cell, pintDepth + 1, plstItems, cell.BindingContext);
                    return;
                case ItemsView iv:
                    foreach (var objItem in iv.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        int intStart = plstItems.Count;
                        Walk(ItemView(iv, objItem), pintDepth + 1, plstItems);
                        foreach (var item in plstItems.Skip(intStart)) item.ItemOf = item.ItemOf ?? objItem;
                    }
                    return;
                case Xamarin.Forms.Maps.Map map:
                    // the markers the map draws, one per pin
                    foreach (var pin in map.Pins.ToList()) Walk(pin, pintDepth + 1, plstItems);
                    return;
                case TableView tv:
                    foreach (var section in tv.Root)
                    {
                        plstItems.Add(new ScreenItem { Target = section, Kind = "Section", Text = section.Title, Depth = pintDepth + 1 });
                        foreach (var cell in section) WalkCell(cell, pintDepth + 2, plstItems, null);
                    }
                    return;
            }
            if (pxamElement is Page page)
                foreach (var tbi in page.ToolbarItems)
                    plstItems.Add(new ScreenItem { Target = tbi, Kind = "ToolbarItem", Name = tbi.StyleId, Text = tbi.Text, Depth = pintDepth + 1 });
            foreach (var xamChild in ((IElementController)pxamElement).LogicalChildren.ToList())
                Walk(xamChild, pintDepth + 1, plstItems);
        }

        void WalkCell(Cell pxamCell, int pintDepth, List<ScreenItem> plstItems, object pobjItem)
        {
            if (!pxamCell.IsEnabled && pxamCell is ViewCell vc0 && vc0.View == null) return;
            var item = Describe(pxamCell, pintDepth);
            item.ItemOf = pobjItem;
            plstItems.Add(item);
            if (pxamCell is ViewCell vc && vc.View != null)
            {
                int intStart = plstItems.Count;
                Walk(vc.View, pintDepth + 1, plstItems);
                foreach (var child in plstItems.Skip(intStart)) child.ItemOf = child.ItemOf ?? pobjItem;
            }
        }

        /// <summary>The view a collection view shows for ITEM: its template's content bound to the item.</summary>
        static View ItemView(ItemsView pxamItemsView, object pobjItem)
        {
            var dicViews = mdicItemViews.GetOrCreateValue(pxamItemsView);
            if (dicViews.TryGetValue(pobjItem, out var xamView)) return xamView;
            var tmpl = pxamItemsView.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(pobjItem, pxamItemsView) : pxamItemsView.ItemTemplate;
            xamView = tmpl?.CreateContent() as View ?? new Label { Text = pobjItem?.ToString() };
            xamView.BindingContext = pobjItem;
            return dicViews[pobjItem] = xamView;
        }

        /// <summary>Names views by the fields that hold them, for views built in code without an x:Name.</summary>
        void NameFields(Element pxamOwner)
        {
            for (var typ = pxamOwner.GetType(); typ != null && !typ.Assembly.GetName().Name.StartsWith("Xamarin.Forms"); typ = typ.BaseType)
                foreach (var fld in typ.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(fld.FieldType) && fld.GetValue(pxamOwner) is Element xamValue && !mdicFieldNames.ContainsKey(xamValue))
                        mdicFieldNames[xamValue] = fld.Name;
        }

        ScreenItem Describe(Element pxamElement, int pintDepth)
        {
            var item = new ScreenItem { Target = pxamElement, Depth = pintDepth, Kind = pxamElement.GetType().Name };
            item.Name = !string.IsNullOrEmpty(pxamElement.StyleId) ? pxamElement.StyleId : mdicFieldNames.TryGetValue(pxamElement, out var strName) ? strName : null;
            var lstState = new List<string>();
            switch (pxamElement)
            {
                case Label lbl: item.Text = lbl.FormattedText?.ToString() ?? lbl.Text; break;
                case Button btn: item.Text = btn.Text; break;
                case Entry ent:
                    item.Text = ent.IsPassword && !string.IsNullOrEmpty(ent.Text) ? new string('*', ent.Text.Length) : ent.Text;
                    if (string.IsNullOrEmpty(ent.Text) && !string.IsNullOrEmpty(ent.Placeholder)) lstState.Add("placeholder: " + ent.Placeholder);
                    if (ent.IsReadOnly) lstState.Add("read-only");
                    break;
                case Editor edt: item.Text = edt.Text; if (edt.IsReadOnly) lstState.Add("read-only"); break;
                case SearchBar sb: item.Text = sb.Text; break;
                case Picker pck:
                    item.Text = pck.SelectedIndex >= 0 && pck.SelectedIndex < pck.Items.Count ? pck.Items[pck.SelectedIndex] : null;
                    lstState.Add((string.IsNullOrEmpty(pck.Title) ? "" : pck.Title + ", ") + pck.Items.Count + " items");
                    break;
                case DatePicker dtp: item.Text = dtp.Date.ToString(string.IsNullOrEmpty(dtp.Format) ? "d" : dtp.Format); break;
                case TimePicker tmp: item.Text = DateTime.Today.Add(tmp.Time).ToString(string.IsNullOrEmpty(tmp.Format) ? "t" : tmp.Format); break;
                case Switch swt: lstState.Add(swt.IsToggled ? "on" : "off"); break;
                case CheckBox chk: lstState.Add(chk.IsChecked ? "checked" : "unchecked"); break;
                case ImageButton ibt: item.Text = (ibt.Source as FileImageSource)?.File; break;
                case Image img: item.Text = (img.Source as FileImageSource)?.File; break;
                case ActivityIndicator act: lstState.Add(act.IsRunning ? "running" : "stopped"); break;
                case ProgressBar prg: lstState.Add((prg.Progress * 100).ToString("0") + "%"); break;
                case Page pag: item.Text = string.IsNullOrEmpty(pag.Title) ? null : pag.Title; if (pag.IsBusy) lstState.Add("busy"); break;
                case TextCell tc: item.Text = tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " / " + tc.Detail); break;
                case SwitchCell sc: item.Text = sc.Text; lstState.Add(sc.On ? "on" : "off"); break;
                case EntryCell ec: item.Text = ec.Label + ": " + ec.Text; break;
                case Xamarin.Forms.Maps.Pin pin: item.Text = pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " / " + pin.Address); lstState.Add("marker"); break;
                case Xamarin.Forms.Maps.Map map: lstState.Add("centre " + map.VisibleRegion.Center.Latitude.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + "," + map.VisibleRegion.Center.Longitude.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)); break;
            }
            if (pxamElement is VisualElement ve)
            {
                if (!ve.IsEnabled) lstState.Add("disabled");
                if (ve.IsFocused) lstState.Add("focused");
            }
            if (pxamElement is View vw && vw.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) lstState.Add("tappable");
            item.State = string.Join(", ", lstState);
            return item;
        }
    }
}
