// Stand-in for the Xamarin.Forms.Platform.Android renderer and effect bases that 003 derives from
// (VisualElementRenderer, ViewRenderer, PickerRenderer with IPickerRenderer, AppCompat.TabbedPageRenderer,
// PlatformEffect), ExportRenderer, the Platform that makes an element's renderer when it is shown and
// attaches its effects, ElementChangedEventArgs and ColorExtensions.ToAndroid.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

// a tabbed page has a tab strip on Android unless its own renderer hides it
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TabbedPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer))]
namespace Xamarin.Forms
{
    /// <summary>Registers RENDERER for the elements of type TARGET; Forms.Init registers those of every assembly.</summary>
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type psysHandler, Type psysTarget) : base(psysHandler, psysTarget) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The renderer of an element: the native view that draws it.</summary>
    public interface IVisualElementRenderer
    {
        AView View { get; }
        void SetElement(VisualElement pxamElement);
        void UpdateLayout();
    }

    /// <summary>Makes an element's renderer when it is shown and drops it when the element leaves the screen.</summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> mdicRenderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer of ELEMENT; null while it has none.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement pxamElement) => mdicRenderers.TryGetValue(pxamElement, out var rnd) ? rnd : null;

        /// <summary>Gives ELEMENT, unless it has one, the renderer registered for its type (else a plain view group)
        /// made with the activity's context, sets its element and lays it out.</summary>
        internal static void CreateRenderer(VisualElement pxamElement, Context pandContext)
        {
            if (GetRenderer(pxamElement) != null) return;
            var typRenderer = Registrar.Registered.GetHandlerTypeForObject(pxamElement);
            var rnd = typRenderer == null ? new VisualElementRenderer<VisualElement>(pandContext) : (IVisualElementRenderer)Activator.CreateInstance(typRenderer, pandContext);
            mdicRenderers.Add(pxamElement, rnd);
            rnd.SetElement(pxamElement);
            rnd.UpdateLayout();
        }

        /// <summary>ELEMENT left the screen: its effects detach and its renderer is dropped.</summary>
        internal static void RemoveRenderer(VisualElement pxamElement)
        {
            if (mdicRenderers.Remove(pxamElement)) pxamElement.EffectControlProvider = null;
        }
    }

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

    /// <summary>The native view group that draws a Xamarin.Forms element; the effects of its element attach to it.</summary>
    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        public VisualElementRenderer(Context pandContext) : base(pandContext) { }

        public TElement Element { get; private set; }

        AView IVisualElementRenderer.View => this;

        /// <summary>Draws ELEMENT (OnElementChanged), then its effects attach to the native views.</summary>
        public void SetElement(TElement pxamElement)
        {
            var xamOld = Element;
            Element = pxamElement;
            OnElementChanged(new ElementChangedEventArgs<TElement>(xamOld, pxamElement));
            pxamElement.EffectControlProvider = this;
        }

        void IVisualElementRenderer.SetElement(VisualElement pxamElement) => SetElement((TElement)pxamElement);

        /// <summary>Lays the view out over its element's bounds, in pixels.</summary>
        void IVisualElementRenderer.UpdateLayout()
        {
            double dblScale = Device.Info.ScalingFactor;
            Layout((int)(Element.X * dblScale), (int)(Element.Y * dblScale), (int)((Element.X + Element.Width) * dblScale), (int)((Element.Y + Element.Height) * dblScale));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        void IEffectControlProvider.RegisterEffect(Effect pxamEffect)
        {
            if (pxamEffect is PlatformEffect pfePlatformEffect) OnRegisterEffect(pfePlatformEffect);
        }

        /// <summary>The effect's Container is this view.</summary>
        protected virtual void OnRegisterEffect(PlatformEffect pfePlatformEffect) => pfePlatformEffect.SetContainer(this);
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

        /// <summary>The effect's Control is the native control.</summary>
        protected override void OnRegisterEffect(PlatformEffect pfePlatformEffect)
        {
            base.OnRegisterEffect(pfePlatformEffect);
            pfePlatformEffect.SetControl(Control);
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
