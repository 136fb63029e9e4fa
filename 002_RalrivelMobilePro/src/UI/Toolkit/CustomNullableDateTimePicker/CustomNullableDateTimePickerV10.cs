/*
 * Date picker with a two-way bindable NullableDateTime, plus event data for its changes. Each
 * change to NullableDateTime raises NullableDateTimeValueChangedEvent with the new value, null
 * included, and copies any non-null value into the plain DateTime property.
 */
using System;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomNullableDateTimePicker
{
	public class NullableDateTimeChangedEventArgs : EventArgs
	{
		public DateTime? mdatNewDateTime;

		public NullableDateTimeChangedEventArgs(DateTime? pnewDateTime)
		{
			mdatNewDateTime = pnewDateTime;
		}
	}

	public class CustomNullableDateTimePickerV10 : DatePicker
	{
		#region Properties

		public static readonly BindableProperty NullableDateTimeProperty =
			BindableProperty.Create(
				"NullableDateTime",
				typeof(DateTime?),
				typeof(CustomNullableDateTimePickerV10),
				null, BindingMode.TwoWay);

		/// <summary>
		/// Plain property, not bindable; it holds the last non-null NullableDateTime, so setting
		/// null leaves the previous value here.
		/// </summary>
		public DateTime DateTime { get; set; }

		public DateTime? NullableDateTime
		{
			get
			{
				return (DateTime?)GetValue(NullableDateTimeProperty);
			}
			set
			{
				SetValue(NullableDateTimeProperty, value);
			}
		}

		#endregion

		#region Events

		public event EventHandler<NullableDateTimeChangedEventArgs> NullableDateTimeValueChangedEvent;

		#endregion

		#region Event Handlers

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Only changes to NullableDateTime are handled; changes to the base Date property
			// raise no event here.
			if (propertyName == NullableDateTimeProperty.PropertyName)
			{
				NullableDateTimeChangedEventArgs xamNullableDateTimeChangedEventArgs =
					new NullableDateTimeChangedEventArgs(NullableDateTime);

				if (NullableDateTime != null)
				{
					DateTime = (DateTime)NullableDateTime;
				}
				NullableDateTimeValueChangedEvent?.Invoke(
					this, xamNullableDateTimeChangedEventArgs);
			}
		}

		#endregion

		#region Constructors

		public CustomNullableDateTimePickerV10()
		{
		}

		#endregion
	}
}
