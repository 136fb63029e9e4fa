/*
 * Android renderer for the custom select picker. It draws a half-size arrow over the picker's
 * native background and, when tapped, shows an alert-dialog list of the picker's items. The
 * constructor prepares the arrow once, and OnElementChanged layers it onto the control. OnClick
 * builds one dialog at a time and writes the chosen index and the focus state back to the Forms
 * element.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Ralrivel.MobilePro.Droid.CustomRenderers;
using Ralrivel.MobilePro.Droid.Dependencies;
using Ralrivel.MobilePro.UI.Toolkit.CustomSelectPicker;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Ralrivel.MobilePro.UI;
using Ralrivel.MobilePro.UI.Toolkit;

[assembly: ExportRenderer(typeof(CustomSelectPickerV10), typeof(CustomSelectPickerV10Renderer))]
namespace Ralrivel.MobilePro.Droid.CustomRenderers
{
    public class CustomSelectPickerV10Renderer : PickerRenderer, IPickerRenderer
    {
        /// <summary>
        /// Built once in the constructor and reused as the top layer of the control background.
        /// </summary>
        private BitmapDrawable mandArrowBitmapDrawable;
        /// <summary>
        /// The dialog currently open, or null; while it is non-null OnClick does nothing, and the
        /// dismiss handler resets it.
        /// </summary>
        private AlertDialog _dialog;
        
        public CustomSelectPickerV10Renderer(Context context) : base(context)
        {
            // mandatory arrow
            var drawableID = Resources.GetIdentifier("ic_arrow_drop_right_48pt", "drawable", Xamarin.Essentials.AppInfo.PackageName);
            // The named drawable must exist in the app package and be a BitmapDrawable for this
            // cast to succeed.
            Bitmap arrowBitmap = ((BitmapDrawable)ContextCompat.GetDrawable(Context, drawableID)).Bitmap;
            Bitmap mandatoryBitmapRotated = PicturePickerImplementation .RotateImageBitmap(arrowBitmap, 90);
            // Halves both sides of the rotated bitmap, so 96×96 becomes 48×48, with filtering on
            // for smoother scaling.
            this.mandArrowBitmapDrawable = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(mandatoryBitmapRotated, mandatoryBitmapRotated.Width / 2, mandatoryBitmapRotated.Height / 2, true));
            // Right gravity keeps the arrow at its own size on the right edge instead of
            // stretching it across the layer.
            this.mandArrowBitmapDrawable.Gravity = Android.Views.GravityFlags.Right;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            try
            {
                var ele = (CustomSelectPickerV10)Element;
                if (Control != null && Element != null)
                {
                    // The original background stays at index 0 underneath, so the arrow draws on
                    // top of it.
                    Drawable[] layers = { Control.Background, mandArrowBitmapDrawable };
                    LayerDrawable layerDrawable = new LayerDrawable(layers);
                    layerDrawable.SetLayerInset(0, 0, 0, 0, 0);
                    
                    Control.Background = layerDrawable;
                }
                
            }
            catch (Exception)
            {
            }
        }
        
        void IPickerRenderer.OnClick()
        {
      var model = Element;
      
      // A dialog is built and shown only when none is open, so repeated taps while one is visible
      // are ignored.
      if (_dialog == null)
      {
        using (var alert = new AlertDialog.Builder(Context))
        {
          
          // Without an explicit TitleColor the title is plain text; otherwise a span colours the
          // whole title string.
          if(!Element.IsSet( Picker.TitleColorProperty))
          {
            alert.SetTitle(model.Title ?? "");
          }
          else
          {
            var title = new Android.Text.SpannableString(model.Title ?? "");
            title.SetSpan(new Android.Text.Style.ForegroundColorSpan(model.TitleColor.ToAndroid()), 0, title.Length(), Android.Text.SpanTypes.ExclusiveExclusive);
            alert.SetTitle(title);
          }

         

          var items = model.Items.ToArray();
          // e.Which is the tapped position in an array copied from Items in the same order, so it
          // is written straight back as SelectedIndex.
          alert.SetItems(items, (s, e) => ( (IElementController)model ).SetValueFromRenderer(Picker.SelectedIndexProperty, e.Which));
          alert.SetNegativeButton(global::Android.Resource.String.Cancel, (o, args) => { });

          ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);

          _dialog = alert.Create();
        }

        _dialog.SetCanceledOnTouchOutside(true);
        // Every dismissal (item tap, cancel or outside touch) clears focus and drops the dialog,
        // so the next tap builds a fresh one with the current items and title.
        _dialog.DismissEvent += (sender, args) =>
        {
          ( (IElementController)Element )?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
          _dialog?.Dispose();
          _dialog = null;
        };
        _dialog.Show();
      }
        
    }
    }
}
