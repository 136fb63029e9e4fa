/*
 * Kinds of custom map pin, with DEFAULT as zero and three record-specific types.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.CustomMap
{
    public enum CUSTOMMAPPINTYPE
    {
        DEFAULT,
        APPOINTMENT,
        INCIDENT,
        PROJECT
    }
}
