/*
 * The six comparison operators an evaluated expression can use, from GreaterThan to NotEqual.
 */
namespace Ralrivel.MobilePro.Utilities.SysUtils
{
    public enum EVAL_EXPRESSION_OPERATOR
    {
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Equal,
        NotEqual
    }
}
