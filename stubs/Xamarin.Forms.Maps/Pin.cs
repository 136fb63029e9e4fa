// Stand-in for Xamarin.Forms.Maps.Pin and PinClickedEventArgs (package Xamarin.Forms.Maps, not served
// here): a marker on a map with a label, an address and a position. A pin placed at a position teaches
// the Geocoder its address, as the device's map service would know that place.
using System;

namespace Xamarin.Forms.Maps
{
    public class PinClickedEventArgs : EventArgs
    {
    }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position), propertyChanged: OnPlaceChanged);

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>Raised when the person taps the pin's marker.</summary>
        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        /// <summary>The device's tap on this pin's marker.</summary>
        public void SendMarkerClick()
        {
            MarkerClicked?.Invoke(this, new PinClickedEventArgs());
        }

        /// <summary>The pin's address (or, without one, its label, which then names the place) stands at its new position.</summary>
        static void OnPlaceChanged(BindableObject pobjPin, object pobjOldValue, object pobjNewValue)
        {
            var lmapPin = (Pin)pobjPin;
            Geocoder.Learn(string.IsNullOrWhiteSpace(lmapPin.Address) ? lmapPin.Label : lmapPin.Address, lmapPin.Position);
        }

        public override string ToString() => $"{Label} ({Position})";
    }
}
