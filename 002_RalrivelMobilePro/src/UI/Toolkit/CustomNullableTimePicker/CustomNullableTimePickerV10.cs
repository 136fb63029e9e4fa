using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomNullableTimePicker
{
	/// <summary>
	/// TimePicker with a nullable bindable time alongside the inherited non-null Time. A time
	/// picked on the device sets NullableTime; a non-null NullableTime is shown as Time.
	/// </summary>
	public class CustomNullableTimePickerV10 : TimePicker
	{
		#region Properties

		/// <summary>
		/// TwoWay by default, with a default of null (no time).
		/// </summary>
		public static readonly BindableProperty NullableTimeProperty =
			BindableProperty.Create(
				"NullableTime",
				typeof(TimeSpan?),
				typeof(CustomNullableTimePickerV10),
				null, BindingMode.TwoWay);

		public TimeSpan? NullableTime
		{
			get
			{
				return (TimeSpan?)GetValue(NullableTimeProperty);
			}
			set
			{
				SetValue(NullableTimeProperty, value);
			}
		}

		#endregion

		#region Events

		public event EventHandler<NullableTimeChangedEventArgs> NullableTimeValueChangedEvent;

		#endregion

		#region Event Handlers

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == NullableTimeProperty.PropertyName)
			{
				// Null keeps the last shown Time; the event still carries null.
				if (NullableTime != null && Time != (TimeSpan)NullableTime)
				{
					Time = (TimeSpan)NullableTime;
				}
				NullableTimeValueChangedEvent?.Invoke(this, new NullableTimeChangedEventArgs(NullableTime));
			}
			else if (propertyName == TimeProperty.PropertyName)
			{
				if (NullableTime != Time)
				{
					NullableTime = Time;
				}
			}
		}

		#endregion
	}
}
