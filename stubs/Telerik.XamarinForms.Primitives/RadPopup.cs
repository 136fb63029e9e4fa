// Stand-in for Telerik UI for Xamarin's Telerik.XamarinForms.Primitives.RadPopup (package not served
// here): holds a view that, while IsOpen, is shown over the page of its placement target (the element it
// is attached to through RadPopup.Popup). The device shows OpenPopups above the page, last opened on top.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum PopupAnimationType
    {
        None
    }

    public enum PlacementMode
    {
        Bottom
    }

    public class RadPopup : Element
    {
        static readonly object mobjLock = new object();
        static readonly List<RadPopup> mlstOpenPopups = new List<RadPopup>();

        /// <summary>The popups open now, first opened first; a snapshot.</summary>
        public static IReadOnlyList<RadPopup> OpenPopups
        {
            get { lock (mobjLock) return mlstOpenPopups.ToList(); }
        }

        /// <summary>Attaches a popup to its placement target.</summary>
        public static readonly BindableProperty PopupProperty =
            BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null, propertyChanged: OnPopupChanged);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);
        public static readonly BindableProperty IsModalProperty =
            BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(RadPopup), false);
        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(PopupAnimationType), typeof(RadPopup), PopupAnimationType.None);
        public static readonly BindableProperty PlacementProperty =
            BindableProperty.Create(nameof(Placement), typeof(PlacementMode), typeof(RadPopup), PlacementMode.Bottom);
        public static readonly BindableProperty HorizontalOffsetProperty =
            BindableProperty.Create(nameof(HorizontalOffset), typeof(double), typeof(RadPopup), 0.0);
        public static readonly BindableProperty VerticalOffsetProperty =
            BindableProperty.Create(nameof(VerticalOffset), typeof(double), typeof(RadPopup), 0.0);
        public static readonly BindableProperty OutsideBackgroundColorProperty =
            BindableProperty.Create(nameof(OutsideBackgroundColor), typeof(Color), typeof(RadPopup), Color.Default);
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadPopup), null, propertyChanged: OnContentChanged);

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        /// <summary>False: a tap outside the popup closes it.</summary>
        public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
        public PopupAnimationType AnimationType { get => (PopupAnimationType)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
        /// <summary>Where the popup sits against its placement target, moved by the offsets.</summary>
        public PlacementMode Placement { get => (PlacementMode)GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }
        /// <summary>The colour laid over the page behind the popup.</summary>
        public Color OutsideBackgroundColor { get => (Color)GetValue(OutsideBackgroundColorProperty); set => SetValue(OutsideBackgroundColorProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        /// <summary>The element the popup is attached to (null when none).</summary>
        public Element PlacementTarget => Parent;

        public static RadPopup GetPopup(BindableObject pobjTarget) => (RadPopup)pobjTarget.GetValue(PopupProperty);
        public static void SetPopup(BindableObject pobjTarget, RadPopup ppopPopup) => pobjTarget.SetValue(PopupProperty, ppopPopup);

        /// <summary>A tap outside the open popups: closes the top one unless it is modal. False when none is open.</summary>
        public static bool SendOutsideTapped()
        {
            RadPopup popTop = OpenPopups.LastOrDefault();
            if (popTop == null) return false;
            if (!popTop.IsModal) popTop.IsOpen = false;
            return true;
        }

        static void OnPopupChanged(BindableObject pobjTarget, object pobjOld, object pobjNew)
        {
            if (pobjOld is RadPopup popOld && popOld.Parent == pobjTarget) popOld.Parent = null;
            if (pobjNew is RadPopup popNew) popNew.Parent = pobjTarget as Element;
        }

        static void OnIsOpenChanged(BindableObject pobjPopup, object pobjOld, object pobjNew)
        {
            var popPopup = (RadPopup)pobjPopup;
            lock (mobjLock)
            {
                mlstOpenPopups.Remove(popPopup);
                if ((bool)pobjNew) mlstOpenPopups.Add(popPopup);
            }
        }

        static void OnContentChanged(BindableObject pobjPopup, object pobjOld, object pobjNew)
        {
            var popPopup = (RadPopup)pobjPopup;
            if (pobjOld is View xamOld) xamOld.Parent = null;
            if (pobjNew is View xamNew)
            {
                xamNew.Parent = popPopup;
                SetInheritedBindingContext(xamNew, popPopup.BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null) SetInheritedBindingContext(Content, BindingContext);
        }
    }
}
