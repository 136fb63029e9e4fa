/*
 * Tabbed page renderer that hides the tab strip. After the element changes, it searches its direct
 * children for a TabLayout. On each layout pass it sets that view to Gone before the base layout
 * runs.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Ralrivel.MobilePro.Droid.CustomRenderers;
using Google.Android.Material.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Ralrivel.MobilePro.UI.Toolkit.CustomTabbedPage;

[assembly: ExportRenderer(typeof(CustomTabbedPageV10), typeof(CustomTabbedPageRenderer))]
namespace Ralrivel.MobilePro.Droid.CustomRenderers
{
    using AndroidX.AppCompat.Widget;
    using R = AndroidX.AppCompat.Resource;

    class CustomTabbedPageRenderer : TabbedPageRenderer
    {
        TabLayout mandTabsLayout { get; set; }

        public CustomTabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            // If several children are TabLayouts, the last one found is kept.
            for (int i = 0; i < ChildCount; i++)
            {
                var view = GetChildAt(i);

                if (view is TabLayout)
                {
                    mandTabsLayout = (TabLayout)view;
                }
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (mandTabsLayout != null)
            {
                // This is done on every layout pass, before base.OnLayout positions the children,
                // so the strip is already Gone when they are laid out.
                mandTabsLayout.Visibility = ViewStates.Gone;
            }

            base.OnLayout(changed, l, t, r, b);
        }
    }
}
