/*
 * Routing effect resolved by the name "Ralrivel.LongPressEffect". OnLongPressAction raises
 * LongPressAction with the element as sender, and does nothing when there are no subscribers.
 */
using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.Effects
{
    public class LongPressEffectV10 : RoutingEffect
    {
        public event EventHandler LongPressAction;

        public LongPressEffectV10() : base("Ralrivel.LongPressEffect")
        {
        }

        public void OnLongPressAction(Element element, EventArgs args)
        {
            LongPressAction?.Invoke(element, args);
        }
    }
}
