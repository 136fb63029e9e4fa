/*
 * Left, center or right alignment for table definitions.
 */
namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public enum Alignment
    {
        Left, Center, Right
    }
}
