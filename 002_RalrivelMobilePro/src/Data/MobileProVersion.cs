/*
 * Version numbers: each member's value equals the number in its name, and UNINITIALIZED is 0.
 */
namespace Ralrivel.MobilePro.Data
{
    public enum MobileProVersion
    {
        UNINITIALIZED = 0, TEN = 10, ELEVEN = 11, TWELVE = 12, THIRTEEN = 13, FOURTEEN = 14, FIFTEEN = 15, SIXTEEN = 16, SEVENTEEN = 17, EIGHTEEN = 18, NINETEEN = 19, TWENTY = 20, TWENTYONE = 21, TWENTYTWO = 22, TWENTYTHREE = 23, TWENTYFOUR = 24, TWENTYFIVE = 25
    }
}
