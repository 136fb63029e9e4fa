/*
 * Field data types numbered explicitly, from Undefined at 0 to MonthYear at 15, so reordering
 * members does not change their values.
 */
namespace Ralrivel.MobilePro.Utilities.SysUtils
{
  public enum FieldDataType {
    Undefined = 0,
    Phone = 1,
    Boolean = 2,
    Time = 3,
    Duration = 4,
    UCaseString = 5,
    DateTime = 6,
    Number = 7,
    String = 8,
    Money = 9,
    Date = 10,
    Text = 11,
    Guid = 12,
    Integer = 13,
    Timer = 14,
    MonthYear = 15,
  }
}
