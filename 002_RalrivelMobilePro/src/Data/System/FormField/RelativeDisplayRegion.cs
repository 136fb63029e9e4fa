/*
 * Screen region a form field shows in: body, header, or both.
 */
namespace Ralrivel.MobilePro.Data.System.FormField
{
    public enum RelativeDisplayRegion
    {
        BODY,
        HEADER,
        HEADERANDBODY
    }
}
