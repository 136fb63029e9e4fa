/*
 * Value types an application setting can hold, from text to dates.
 */
namespace Ralrivel.MobilePro.Data.Application.MProApplicationSetting
{
    public enum ApplicationSettingDataType
    {
        String,
        Select,
        Integer,
        Boolean,
        Text,
        Date
    }
}
