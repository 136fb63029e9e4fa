/*
 * Kinds of select list: a static list, selects defined by three to six parameters, and lookups of
 * schema tables or columns.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView
{
    public enum SELECT_LIST_TYPE
    {
        STATIC,
        SELECT_3_PARAM_SIMPLE,
        SELECT_4_PARAM_DISPLAYFIELD,
        SELECT_5_PARAM_FILTERED,
        SELECT_6_PARAM_MULTICOLUMN,
        GETSCHEMATABLES,
        GETSCHEMATABLESFORAPPLICATION,
        GETSCHEMACOLUMNS
    }
}
