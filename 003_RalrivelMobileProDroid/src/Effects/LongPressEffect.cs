/*
 * Android side of a Xamarin.Forms long-press effect, registered as "Ralrivel.LongPressEffect". On
 * attach, it finds the shared LongPressEffectV10 on the element and makes the native view
 * long-clickable. Each long click is then forwarded, with the element and event args, to that
 * effect's OnLongPressAction, and detaching removes the handler.
 */
using System.Linq;
using Android.Views;
using Ralrivel.MobilePro.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FPEffects = Ralrivel.MobilePro.Utilities.Effects;
using View = Android.Views.View;

[assembly: ResolutionGroupName ("Ralrivel")]
[assembly: ExportEffect (typeof (LongPressEffect), "LongPressEffect")]
namespace Ralrivel.MobilePro.Droid.Effects
{
    public class LongPressEffect : PlatformEffect
    {
        private View _view;
        private Element _element;
        private FPEffects.LongPressEffectV10 _xamLongPressEffectV10;

        // ReSharper disable once UnusedMember.Global
        public static void Initialize ()
        {
        }

        protected override void OnAttached ()
        {
            // Elements without a native control have a null Control, so the container view
            // receives the long clicks instead.
            _view = Control == null ? Container : Control;

            _xamLongPressEffectV10 =
                (FPEffects.LongPressEffectV10) Element.Effects.FirstOrDefault (e => e is FPEffects.LongPressEffectV10);

            if (_xamLongPressEffectV10 == null || _view == null)
                return;

            _element = Element;

            _view.LongClickable = true;
            _view.LongClick += On_LongPress;
        }

        private void On_LongPress (object sender, View.LongClickEventArgs e)
        {
            _xamLongPressEffectV10.OnLongPressAction (_element, e);
        }

        protected override void OnDetached ()
        {
            _view.LongClick -= On_LongPress;
        }
    }
}
