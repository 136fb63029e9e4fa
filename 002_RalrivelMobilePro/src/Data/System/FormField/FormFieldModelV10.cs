/*
 * Holds one form field's layout, lookup, validation, event, security and relative-placement
 * settings as public fields on top of FieldModelV10. Callers fill and read the fields directly,
 * since nothing here validates or syncs them. DisplayTitle is the one computed member: it picks
 * the text to show for the field. FormFieldModelV25 adds a single quick-add security flag, so any
 * code that accepts the V10 model also accepts a V25 instance.
 */
using Ralrivel.MobilePro.Data.System.Field;
using System;

namespace Ralrivel.MobilePro.Data.System.FormField
{
    public class FormFieldModelV10 : FieldModelV10
    {
        public Guid mguidID;
        public string mstrFormName; //the form the field is attached to
        public string mstrTabName;
        public string mstrFieldName;
        public string mstrJoinTable;
        public string mstrJoinAlias;
        public string mstrJoinFieldName;
        public string mstrDependentOnField;
        public int mintTabOrder;
        public int mintRow;
        public int mintCol;
        public int mintWidth;
        public int mintHeight;
        public string mstrLabel;
        public int mintLabelWidth;
        public string mstrDefaultValue;
        public bool mblnHidden;
        public bool mblnReadOnlyAdd;
        public bool mblnReadOnlyModify;
        public bool mblnRequired;
        public string mstrProtectExpression;
        public string mstrValidateExpression;
        public string mstrLookUpTable;
        public string mstrLookUpLinkField;
        public string mstrLookupReturnField;
        public string mstrDetailForm;
        public string mstrIDField;
        public string mstrLinkField;
        public string mstrSelectList;
        public string mstrOnChange;
        public string mstrOnClick;
        public DateTime mdatCreateDate;
        public DateTime mdatModifyDate;
        public int mintMaxLength;
        public bool mblnAutoPostBack;
        public bool mblnHasDependency;
        /// <summary>
        /// These relative settings place the field by section, row, column and span, separately
        /// from the absolute mintRow/mintCol/mintWidth layout above.
        /// </summary>
        public Guid mguidRelativeFormSectionID;
        public int mintRelativeRow;
        public int mintRelativeColumn;
        public int mintRelativeColumnSpan;
        public bool mblnVisibleInSummary;
        public RelativeDisplayRegion menmRelativeDisplayRegion;
        /// <summary>
        /// Header row, column and span are kept apart from the field's own relative row, column and
        /// span, so the two can be positioned independently.
        /// </summary>
        public int mintRelativeHeaderRow;
        public int mintRelativeHeaderColumn;
        public int mintRelativeHeaderColumnSpan;
        public bool mblnFieldFeatureIsActive;
        public bool mblnIsCore;
        public bool mblnIsCustomized;
        public bool mblnIsActive;
        public string mstrLookUpFormField;
        public Guid mguidRelativeFormTabID;
        public string mstrTooltip;
        public string mstrDesignNotes;
        public bool mblnEnableSelectListQuickAdd;
        public string mstrNewRecordForm;
        public bool mblnEnableServerSideFiltering;
        public string mstrQuickAddBaseTable;
        public string mstrAbbreviatedLabel;
        public string mstrLabelIcon;
        public bool mblnSecurityAllowRead;
        public bool mblnSecurityAllowModify;
        public string mstrSecurityUserGroup;
        public bool mblnSecurityHasDependencies;
        public bool mblnEmptyStringIsNullValue;

        /// <summary>
        /// Returns mstrLabel when it is neither null nor empty, otherwise mstrFieldName, which may
        /// itself be null. Example: label "" with field name "CustName" gives "CustName". A
        /// whitespace-only label such as " " is returned unchanged, because IsNullOrEmpty does not
        /// treat whitespace as empty.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                if (!String.IsNullOrEmpty(mstrLabel))
                {
                    return mstrLabel;
                }
                else
                {
                    return mstrFieldName;
                }
            }
        }
    }
    /// <summary>
    /// Adds only mblnSecurityAllowQuickAdd. Everything else is inherited, including DisplayTitle.
    /// </summary>
    public class FormFieldModelV25 : FormFieldModelV10
    {
        public bool mblnSecurityAllowQuickAdd;
    }
}
