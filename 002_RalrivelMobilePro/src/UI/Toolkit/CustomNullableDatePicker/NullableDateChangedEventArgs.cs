/*
 * Event data carrying the picker's new date, which may be null.
 */
using System;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomNullableDatePicker
{
	public class NullableDateChangedEventArgs : EventArgs
	{
		public DateTime? mdatNewDate;

		public NullableDateChangedEventArgs(DateTime? pnewDateTime)
		{
			mdatNewDate = pnewDateTime;
		}
	}
}
