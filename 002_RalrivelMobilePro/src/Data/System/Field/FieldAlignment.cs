/*
 * Horizontal alignment of a field: left, center or right.
 */
namespace Ralrivel.MobilePro.Data.System.Field
{
    public enum FieldAlignment
    {
        Left, Center, Right
    }
}
