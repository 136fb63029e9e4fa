/*
 * Finest unit kept for a date-time value: hour, minute or second.
 */
namespace Ralrivel.MobilePro.Data.DynamicTable
{
    public enum DateTimePrecision
    {
        Hour, Minute, Second
    }
}
