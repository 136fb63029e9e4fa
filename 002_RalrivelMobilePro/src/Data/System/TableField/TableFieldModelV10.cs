namespace Ralrivel.MobilePro.Data.System.TableField 
{
    using global::System;
    using Ralrivel.MobilePro.Data.System.Field;

    /// <summary>
    /// Model class representing TableField.
    /// </summary>
    public class TableFieldModelV10 : FieldModelV10
    {
        #region Members

        /// <summary>
        /// The id of the record.
        /// </summary>
        public Guid mguidID = Guid.Empty;

        /// <summary>
        /// The name of the underlying SQL table for this record.
        /// </summary>
        public string mstrTableName = string.Empty;

        /// <summary>
        /// The name of the underlying SQL column of the field this TableField record represents .
        /// </summary>
        public string mstrFieldName = string.Empty;

        /// <summary>
        /// The column label of the field results as it will be shown in a grid view.
        /// </summary>
        public string mstrColumnHeading = string.Empty;

        /// <summary>
        /// The detail form to use when viewing or editing this specific text within the table grid view.
        /// </summary>
        public string mstrDetailForm = string.Empty;

        /// <summary>
        /// The link field of the join.
        /// </summary>
        public string mstrLinkField = string.Empty;

        /// <summary>
        /// The name of the table being joined to the current table.
        /// </summary>
        public string mstrJoinTable = string.Empty;

        /// <summary>
        /// The alias of the joined table.
        /// </summary>
        public string mstrJoinAlias = string.Empty;

        /// <summary>
        /// The field of the joined table to display on a grid view.
        /// </summary>
        public string mstrJoinFieldName = string.Empty;

        /// <summary>
        /// The column width of the field will be when display in a grid view.
        /// </summary>
        public int mintWidth;

        /// <summary>
        /// Is this field searchable in Global Search V10 (typically user search)
        /// </summary>
        public bool mblnSearchable = true;

        /// <summary>
        /// The field on the same form or module that this field dependency is controlled by.
        /// </summary>
        public string mstrDependentOnField = string.Empty;

        /// <summary>
        /// The default value of the field when it is populated on new records.
        /// </summary>
        public string mstrDefaultValue = string.Empty;

        /// <summary>
        /// The criteria for which this field will become read-only.
        /// </summary>
        public string mstrProtectExpression = string.Empty;

        /// <summary>
        /// The criteria for validating field value before the record is saved.
        /// </summary>
        public string mstrValidateExpression = string.Empty;

        /// <summary>
        /// The lookup table where reference values will be pulled from.
        /// </summary>
        public string mstrLookUpTable = string.Empty;

        /// <summary>
        /// The primary key field of the lookup table.
        /// </summary>
        public string mstrLookUpLinkField = string.Empty;

        /// <summary>
        /// Select list criteria for the lookup.
        /// </summary>
        public string mstrSelectList = string.Empty;

        /// <summary>
        /// Select criteria for the search lookup.
        /// </summary>
        public string mstrSearchSelectList = string.Empty;

        /// <summary>
        /// The client side scripting to be executed when this field changes.
        /// </summary>
        public string mstrOnChange = string.Empty;

        /// <summary>
        /// The client side scripting to be executed when this field is clicked.
        /// </summary>
        public string mstrOnClick = string.Empty;

        /// <summary>
        /// The total column value of the field for display beneath a grid view column.
        /// </summary>
        public bool mblnCalculateTotal;

        /// <summary>
        /// The column of the field.
        /// </summary>
        public int mintCol;

        /// <summary>
        /// If true this field will not change during add transactions.
        /// </summary>
        public bool mblnReadOnlyAdd;

        /// <summary>
        /// If true this field will not change during edit transactions.
        /// </summary>
        public bool mblnReadOnlyModify;

        /// <summary>
        /// If true this field is hidden.
        /// </summary>
        public bool mblnHidden;

        /// <summary>
        /// If true this field is displayed in the navigation view.
        /// </summary>
        public bool mblnDisplayInNavigationView;

        /// <summary>
        /// If the field is required to enter a value before the record can be saved.
        /// </summary>
        public bool mblnRequired;

        /// <summary>
        /// The date time stamp of the record creation.
        /// </summary>
        public DateTime mdatCreateDate = DateTime.UtcNow;

        /// <summary>
        /// The date time stamp of the last modification to this record.
        /// </summary>
        public DateTime mdatModifyDate = DateTime.UtcNow;
        /// <summary>
        /// The tooltip to display when the mouse hovers over the associated field label.
        /// </summary>
        public string mstrTooltip = string.Empty;

        /// <summary>
        /// Enables quick add on the select list.
        /// </summary>
        public bool mblnEnableSelectListQuickAdd;

        /// <summary>
        /// The new empty record form to use when adding a new record via the plus button.
        /// </summary>
        public string mstrNewRecordForm = string.Empty;

        /// <summary>
        /// The related UDFTableColumnField code.
        /// </summary>
        public string mstrUDFTableColumnField = string.Empty;

        /// <summary>
        /// Does this field have a dependency
        /// </summary>
        public bool mblnHasDependency;

        /// <summary>
        /// The LabelIcon to display when an information button is clicked.
        /// </summary>
        public string mstrLabelIcon = string.Empty;

        /// <summary>
        /// Flag as fields are used by the FieldFeature
        /// </summary>
        public bool mblnFieldFeatureIsActive = true;

        /// <summary>
        /// Will this be a core record in Mobile Pro?
        /// </summary>
        public bool mblnIsCore = true;

        /// <summary>
        /// Will this be a active record in Mobile Pro?
        /// </summary>
        public bool mblnIsActive = true;

        /// <summary>
        /// Is this record customized
        /// </summary>
        public bool mblnIsCustomized;

        /// <summary>
        /// Security section.  Does this user have read right?
        /// </summary>
        public bool mblnSecurityAllowRead = true;

        /// <summary>
        /// Security section.  Does this user have modify right?
        /// </summary>
        public bool mblnSecurityAllowModify = true;

        /// <summary>
        /// The security user group
        /// </summary>
        public string mstrSecurityUserGroup = string.Empty;

        #endregion // Members
    }
}
