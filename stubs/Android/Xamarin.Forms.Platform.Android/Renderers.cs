// Stand-in for the Xamarin.Forms.Platform.Android renderer and effect bases that 003 derives from
// (VisualElementRenderer, ViewRenderer, PickerRenderer with IPickerRenderer, AppCompat.TabbedPageRenderer,
// PlatformEffect), ElementChangedEventArgs and ColorExtensions.ToAndroid.
using System;
using System.Linq;
using Android.Content;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement pxamOldElement, TElement pxamNewElement) { OldElement = pxamOldElement; NewElement = pxamNewElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color pxamColor) =>
            new global::Android.Graphics.Color((int)(pxamColor.R * 255), (int)(pxamColor.G * 255), (int)(pxamColor.B * 255), (int)(pxamColor.A * 255));
    }

    /// <summary>The native view group that draws a Xamarin.Forms element.</summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        public VisualElementRenderer(Context pandContext) : base(pandContext) { }

        public TElement Element { get; private set; }

        public void SetElement(TElement pxamElement)
        {
            var xamOld = Element;
            Element = pxamElement;
            OnElementChanged(new ElementChangedEventArgs<TElement>(xamOld, pxamElement));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    /// <summary>A renderer whose element is drawn by one native control.</summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context pandContext) : base(pandContext) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView pandControl)
        {
            Control = pandControl;
            AddView(pandControl);
        }
    }

    public interface IPickerRenderer
    {
        void OnClick();
    }

    /// <summary>A picker drawn as a text field showing the chosen item; a click opens the list of items.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>, IPickerRenderer
    {
        public PickerRenderer(Context pandContext) : base(pandContext) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new EditText(Context));
            Control.Text = e.NewElement.SelectedIndex >= 0 ? e.NewElement.Items[e.NewElement.SelectedIndex] : null;
        }

        void IPickerRenderer.OnClick()
        {
            var alert = new global::Android.App.AlertDialog.Builder(Context);
            alert.SetTitle(Element.Title ?? "");
            alert.SetItems(Element.Items.ToArray(), (s, e) => ((IElementController)Element).SetValueFromRenderer(Picker.SelectedIndexProperty, e.Which));
            alert.SetNegativeButton(global::Android.Resource.String.Cancel, (s, e) => { });
            alert.Create().Show();
        }
    }

    /// <summary>An effect on the native view of an element: Control is the element's native view, Container the view holding it.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A tabbed page drawn as its tab strip (a TabLayout child) above the current page.</summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context pandContext) : base(pandContext) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && ChildCount == 0) AddView(new Google.Android.Material.Tabs.TabLayout(Context));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }
}
