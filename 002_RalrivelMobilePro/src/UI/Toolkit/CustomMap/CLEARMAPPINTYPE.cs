/*
 * Which map pins to clear: all of them, none, or those for a specific entity.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.CustomMap
{
    public enum CLEARMAPPINTYPE
    {
        ALL,
        NONE,
        ENTITYSPECIFIC
    }
}
