/*
 * Six select definition parameters, numbered 0 to 5 in declared order, from Application to
 * MultiColumnInfo.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView
{
    public enum SELECT_DEF_PARAMS
    {
        Application,
        BaseTable,
        ReturnFieldValue,
        CompareOrDisplayField,
        FormFieldToCompare,
        MultiColumnInfo
    }
}
