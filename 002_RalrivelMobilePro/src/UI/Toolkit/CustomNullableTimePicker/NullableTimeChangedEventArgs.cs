/*
 * Event data carrying the picker's new time of day, which may be null.
 */
using System;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomNullableTimePicker
{
	public class NullableTimeChangedEventArgs : EventArgs
	{
		public TimeSpan? mdatNewTimeSpan;

		public NullableTimeChangedEventArgs(TimeSpan? ptsNewTimeSpan)
		{
			mdatNewTimeSpan = ptsNewTimeSpan;
		}
	}
}
