using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomNullableDatePicker
{
	/// <summary>
	/// DatePicker with a nullable bindable date alongside the inherited non-null Date. A date
	/// picked on the device sets NullableDate; a non-null NullableDate is shown as Date.
	/// </summary>
	public class CustomNullableDatePickerV10 : DatePicker
	{
		#region Properties

		/// <summary>
		/// TwoWay by default, with a default of null (no date).
		/// </summary>
		public static readonly BindableProperty NullableDateProperty =
			BindableProperty.Create(
				"NullableDate",
				typeof(DateTime?),
				typeof(CustomNullableDatePickerV10),
				null, BindingMode.TwoWay);

		public DateTime? NullableDate
		{
			get
			{
				return (DateTime?)GetValue(NullableDateProperty);
			}
			set
			{
				SetValue(NullableDateProperty, value);
			}
		}

		#endregion

		#region Events

		public event EventHandler<NullableDateChangedEventArgs> NullableDateValueChangedEvent;

		#endregion

		#region Event Handlers

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == NullableDateProperty.PropertyName)
			{
				// Null keeps the last shown Date; the event still carries null.
				if (NullableDate != null && Date != ((DateTime)NullableDate).Date)
				{
					Date = ((DateTime)NullableDate).Date;
				}
				NullableDateValueChangedEvent?.Invoke(this, new NullableDateChangedEventArgs(NullableDate));
			}
			else if (propertyName == DateProperty.PropertyName)
			{
				// Only a date that differs from the nullable one is taken over, so the time part of
				// NullableDate survives showing it.
				if (NullableDate == null || ((DateTime)NullableDate).Date != Date)
				{
					NullableDate = NullableDate == null ? Date : Date + ((DateTime)NullableDate).TimeOfDay;
				}
			}
		}

		#endregion
	}
}
