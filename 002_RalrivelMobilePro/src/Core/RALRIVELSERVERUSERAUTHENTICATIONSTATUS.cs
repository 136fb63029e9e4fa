/*
 * Results of a server user sign-in check, numbered 0 to 8 explicitly so each member keeps its
 * value whatever the order.
 */
namespace Ralrivel.MobilePro.Core
{
    public enum RALRIVELSERVERUSERAUTHENTICATIONSTATUS
    {
        SUCCESS = 0,
        CANNOTCONNECTOSERVER = 1,
        USERAUTHENTICATEDFAILED = 2,
        MOBILEPROVERSIONDOWNGRADE = 3,
        MOBILEPROAPPUPDATEREQUIRED = 4,
        FORCECLIENTPROFILERESET = 5,
        USERNOTIFIEDMOBILEUPDATEREQUIRED = 6,
        MINAPPVERSIONUPGRADEREQUIRED = 7,
        LOCKOUTUSER = 8
    }
}
