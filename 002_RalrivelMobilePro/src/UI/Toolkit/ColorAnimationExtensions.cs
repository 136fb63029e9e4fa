using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit
{
    /// <summary>
    /// Colour animation for views, alongside Xamarin.Forms' FadeTo/TranslateTo.
    /// </summary>
    public static class ColorAnimationExtensions
    {
        /// <summary>
        /// Blends from one colour to the other over the given milliseconds, handing each step's
        /// colour to the callback. The task ends with true when the animation was cancelled.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement pxamVisualElement, Color pclrFromColor, Color pclrToColor, Action<Color> pfncCallback, uint pintLength = 250, Easing pxamEasing = null)
        {
            TaskCompletionSource<bool> sysTaskCompletionSource = new TaskCompletionSource<bool>();

            Func<double, Color> fncTransform = dblStep => Color.FromRgba(
                pclrFromColor.R + dblStep * (pclrToColor.R - pclrFromColor.R),
                pclrFromColor.G + dblStep * (pclrToColor.G - pclrFromColor.G),
                pclrFromColor.B + dblStep * (pclrToColor.B - pclrFromColor.B),
                pclrFromColor.A + dblStep * (pclrToColor.A - pclrFromColor.A));

            pxamVisualElement.Animate("ColorTo", new Animation(dblStep => pfncCallback(fncTransform(dblStep))), 16, pintLength, pxamEasing ?? Easing.Linear,
                (dblFinalStep, blnCancelled) => sysTaskCompletionSource.SetResult(blnCancelled));

            return sysTaskCompletionSource.Task;
        }
    }
}
