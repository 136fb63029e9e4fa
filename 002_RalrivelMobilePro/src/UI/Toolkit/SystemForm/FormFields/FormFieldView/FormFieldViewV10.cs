/*
 * Provides the base view for one field on a metadata-driven system form. The field's value lives
 * in a dynamic table field, and its visibility, read-only, required and validation state are
 * worked out from the form field model, the owning form page and the page's mode. Initialize binds
 * the view to a page and to either a model or a bare field name. Value setters write through the
 * dynamic table field into the typed DisplayValue properties that subclasses render, and
 * FieldValueChanged raises FormFieldValueChangedEvent. An embedded view takes its model and page
 * from a parent view. Default values, detail-form navigation, OnClick actions and lookup overlays
 * use the same model and page, and a lookup selection comes back through FieldValueChanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.HeaderFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Forms;


namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView
{
    /// <summary>
    /// Subclasses supply the named child controls that this base class looks up in Content: the
    /// embedded label, the tooltip, the error label and the lookup browse button. A view that lacks
    /// one of them simply skips that part of the UI work.
    /// </summary>
    public class FormFieldViewV10 : ContentView
    {
        /// <summary>
        /// Raised by both FieldValueChanged overloads. The two-argument overload raises it only
        /// when the new value differs, and the parameterless overload always raises it.
        /// </summary>
        public event EventHandler<FormFieldViewEventArgsV10> FormFieldValueChangedEvent;

        /// <summary>
        /// Only the local half of FieldValueChangeEventIsDisabled. The page-wide flag is ORed in by
        /// the property getter, so clearing this flag cannot re-enable the event while the page has
        /// disabled it.
        /// </summary>
        private bool mblnFieldValueChangeEventIsDisabled;
        private bool mblnIsRequired;
        private bool mblnIsReadOnly;
        private bool mblnIsHidden;
        /// <summary>
        /// A message set by hand through InvalidValueDescription or IsValid. In
        /// InvalidValueDescriptionExt it ranks below the required-but-empty check and the format
        /// check.
        /// </summary>
        private string mstrInvalidValueDescription = String.Empty;

        /// <summary>
        /// Holds the current, original and unmodified values. It is created in the constructor, so
        /// the value accessors work before any record is assigned through the DynamicTableFieldV10
        /// property.
        /// </summary>
        protected DynamicTableFieldV10 msqlDynamicTableFieldV10;

        public SystemFormPage mxamSystemFormPage;

        public MobileDBSchemaColumnModelV10 msqlMobileDBSchemaColumnModelV10;

        public HeaderFormFieldViewV10 mxamHeaderFormFieldViewV10;

        public FormFieldModelV10 msqlFormFieldModelV10;

        public string mstrFieldName;

        public bool mblnFormFieldDataValidated;

        /// <summary>
        /// Set only by InitializeEmbeddedFormFieldView. When it is non-null, the Active* properties
        /// read the parent's model and page instead of this view's own.
        /// </summary>
        protected FormFieldViewV10 mxamParentFormFieldViewV10;

        public MProTableView mxamMProTableView;

        /// <summary>
        /// Recomputed on every DisplayValue write. It is true only for a negative integer in an ID
        /// column or in a reference to an ID column, and it makes the header show a "NEW" label
        /// instead of the number.
        /// </summary>
        protected bool mblnIsTemporaryIntegerPrimaryKey;

        private const string cstrAttachmentDefaultValuePrefix = "Attachment/";
        private const string cstrResourcesDefaultValuePrefix = "Resources/";
        private const string cstrWebImageDefaultValuePrefix = "HTTP/";

        public FormFieldViewV10()
        {
            // Created through the version factory so that value access works right after
            // construction, even for views initialized only by field name.
            msqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
        }

        /// <summary>
        /// A view counts as embedded once a parent has been assigned. Nothing in this class clears
        /// that assignment afterwards.
        /// </summary>
        public bool IsEmbeddedFormField => mxamParentFormFieldViewV10 != null;

        /// <summary>
        /// OnClick, DetailForm and IDField all read through this property, so an embedded view
        /// follows its parent's click and detail-form metadata. Most other members use this view's
        /// own msqlFormFieldModelV10 directly.
        /// </summary>
        public FormFieldModelV10 ActiveFormFieldModelV10 => IsEmbeddedFormField ? mxamParentFormFieldViewV10.msqlFormFieldModelV10 : msqlFormFieldModelV10;

        public string OnClick => ActiveFormFieldModelV10.mstrOnClick;

        public string DetailForm => ActiveFormFieldModelV10.mstrDetailForm;

        public string IDField => ActiveFormFieldModelV10.mstrIDField;

        public SystemFormPage ActiveSystemFormPageV10 => IsEmbeddedFormField ? mxamParentFormFieldViewV10.mxamSystemFormPage : mxamSystemFormPage;

        public bool FieldValueChangeEventIsDisabled
        {
            // Either flag disables the event. The page flag silences every field on the page at
            // once, whatever the local setting is.
            get => mblnFieldValueChangeEventIsDisabled || ActiveSystemFormPageV10.DisableFormFieldValueChangeEvent;
            set => mblnFieldValueChangeEventIsDisabled = value;
        }

        /*
         * CONSTRUCTORS for Initialize
         * Called from SystemFormPageV10.LoadFormFields This Initialize function is used to load every single field on every form
         */

        public virtual void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            // Fields are assigned before IsHidden is set, because the IsHidden getter reads the
            // model to decide the final visibility. The model is dereferenced for the field name,
            // so this overload needs a non-null model.
            mxamSystemFormPage = pxamSystemFormPage;
            msqlFormFieldModelV10 = psqlFormFieldModelV10;
            mstrFieldName = psqlFormFieldModelV10.mstrFieldName;

            IsHidden = msqlFormFieldModelV10.mblnHidden;
            IsReadOnly = IsReadOnly;
            IsRequired = IsRequired;

            if (msqlFormFieldModelV10 != null)
            {
                // Re-binds the embedded label and fills the tooltip from the model. The stack that
                // holds the tooltip is hidden when the tooltip text is empty.
                InitializeEmbeddedLabel();
                LoadTooltipText(msqlFormFieldModelV10.mstrTooltip);
            }
        }

        /// <summary>
        /// Finds the child named "xxamLabelFormFieldViewV10" and makes it an embedded view of this
        /// field. The setters for read-only, required and validation state call this again after
        /// every change, so the label is re-bound each time.
        /// </summary>
        public void InitializeEmbeddedLabel()
        {
            if (Content != null)
            {
                LabelFormFieldViewV10 lxamLabelFormFieldViewV10;
                lxamLabelFormFieldViewV10 = Content.FindByName<LabelFormFieldViewV10>("xxamLabelFormFieldViewV10");

                if (lxamLabelFormFieldViewV10 != null)
                {
                    lxamLabelFormFieldViewV10.InitializeEmbeddedFormFieldView(this);
                }
            }
        }

        /// <summary>
        /// After this call the view reads its model and page through the parent, so OnClick,
        /// DetailForm, IDField and FieldValueChangeEventIsDisabled reflect the parent's settings.
        /// </summary>
        public virtual void InitializeEmbeddedFormFieldView(FormFieldViewV10 pxamParentFormFieldViewV10)
        {
            mxamParentFormFieldViewV10 = pxamParentFormFieldViewV10;
        }

        /// <summary>
        /// Binds a field that has no form field model. BindingType then reports Unbound,
        /// DefaultValue is empty, FriendlyFieldName is the raw field name, and IsReadOnly is true
        /// only when the page is read-only or the local flag is set.
        /// </summary>
        public virtual void Initialize(SystemFormPage pxamSystemFormPage, string pstrFieldName)
        {
            mxamSystemFormPage = pxamSystemFormPage;
            msqlFormFieldModelV10 = null;
            mstrFieldName = pstrFieldName;
        }


        /*
         * "DYNAMIC TABLE" PROPERTIES
         */
        public DynamicTableFieldV10 DynamicTableFieldV10 { get => msqlDynamicTableFieldV10; 
            set
            {
                // Swapping the backing field immediately refreshes the typed display values and
                // the header from the new field's value. A null value here would fail on the
                // .Value read.
                msqlDynamicTableFieldV10 = value;
                DisplayValue = msqlDynamicTableFieldV10.Value;
            }
        }

        /// <summary>
        /// Views without a model report an empty default, and CalculateDefaultValue would then fall
        /// through to unformatting an empty string.
        /// </summary>
        public string DefaultValue => msqlFormFieldModelV10 == null ? string.Empty : msqlFormFieldModelV10.mstrDefaultValue;

        /// <summary>
        /// Resolves the type in three steps of decreasing priority: the model's declared type, then
        /// a mapping from the schema column's SQL Server type, then the runtime type of the current
        /// value. For example, a schema column of type MONEY gives Number, BIT gives Integer, and
        /// with no model or schema a boxed double gives Number. Anything left unmatched stays
        /// Undefined, and DisplayValue treats Undefined as a string.
        /// </summary>
        public FieldDataType DataType
        {
            get
            {
                FieldDataType DataType;
                DataType = FieldDataType.Undefined;

                if (msqlFormFieldModelV10 != null)
                {
                    DataType = msqlFormFieldModelV10.menmDataType;
                }
                else if (msqlMobileDBSchemaColumnModelV10 != null)
                {
                    // Any SQL Server type not listed in this switch leaves the result as
                    // Undefined.
                    switch (msqlMobileDBSchemaColumnModelV10.menmDataType)
                    {
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.INT:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.SMALLINT:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.TINYINT:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.BIT:
                            DataType = FieldDataType.Integer;
                            break;

                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.NUMERIC:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.DECIMAL:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.MONEY:
                            DataType = FieldDataType.Number;
                            break;

                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.DATETIME:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.SMALLDATETIME:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.DATE:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.TIMESTAMP:
                            DataType = FieldDataType.DateTime;
                            break;

                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.UNIQUEIDENTIFIER:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.VARCHAR:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.NVARCHAR:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.TEXT:
                        case Data.SqliteSchemaUtil.SqlServerFieldDataType.IMAGE:
                            DataType = FieldDataType.String;
                            break;
                    }
                }
                else if (msqlDynamicTableFieldV10 != null)
                {
                    // No schema model. Deduce the data type based on the actual type of the value
                    if (Value is System.DateTime)
                    {
                        DataType = FieldDataType.DateTime;
                    }
                    else if (Value is int)
                    {
                        DataType = FieldDataType.Integer;
                    }
                    else if (Value is double)
                    {
                        DataType = FieldDataType.Number;
                    }
                    else if (Value is string)
                    {
                        DataType = FieldDataType.String;
                    }
                }

                return DataType;
            }
        }

        public FieldBindingType BindingType => msqlFormFieldModelV10 == null ? FieldBindingType.Unbound : msqlFormFieldModelV10.menmBindingType;

        public string JoinFieldName => msqlFormFieldModelV10 == null ? string.Empty : msqlFormFieldModelV10.mstrJoinFieldName;

        public string JoinTable => msqlFormFieldModelV10 == null ? string.Empty : msqlFormFieldModelV10.mstrJoinTable;

        public string DependentOnField => msqlFormFieldModelV10 == null ? string.Empty : msqlFormFieldModelV10.mstrDependentOnField;

        public virtual bool IsReadOnly
        {
            get
            {
                bool lblnProtectEvaluatesToTrue;

                try
                {
                    // The protect expression is evaluated before any of the flag checks, so an
                    // expression error is raised even when the field would have been read-only
                    // anyway. Without a model the value is set to true without evaluating
                    // anything, but it is never returned in that case.
                    lblnProtectEvaluatesToTrue = msqlFormFieldModelV10 == null ? true : ActiveSystemFormPageV10.EvalExpression(msqlFormFieldModelV10.mstrProtectExpression);
                }
                catch (MobileProException ex)
                {
                    // Both catch branches wrap the error with the expression and the field name.
                    // Errors that were already MobileProExceptions are marked for display, while
                    // other errors get the default display type.
                    throw new MobileProException("Error evaluating Protect Expression '" + msqlFormFieldModelV10.mstrProtectExpression + "' on Formfield  '" + mstrFieldName + "'.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DISPLAY);
                }
                catch (Exception ex)
                {
                    throw new MobileProException("Error evaluating Protect Expression '" + msqlFormFieldModelV10.mstrProtectExpression + "' on Formfield  '" + mstrFieldName + "'.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                // The local flag wins outright. Each nested check below returns true as soon as
                // one source makes the field read-only: the page is read-only, security denies
                // modify, the field is read-only in ADD mode, or it is read-only in MODIFY or
                // TRANSITION mode.
                if (mblnIsReadOnly == false)
                {
                    // FormFields can be set to Read Only either via the SystemForm Properties (ActiveSystemFormPageV10.IsReadOnly), FormField Metadata (*.formfield.ReadOnly), FormField Metadata (*.formfield.protect), Security Rules (*.formfield.ReadOnlyAdd/Modify), or Form Mode (ADD/MODIFY/COPY)
                    if (ActiveSystemFormPageV10 != null)
                    {
                        if (ActiveSystemFormPageV10.IsReadOnly == false)
                        {
                            // See if the entire FormFields forbids user modification
                            if (msqlFormFieldModelV10 == null || msqlFormFieldModelV10.mblnSecurityAllowModify)
                            {
                                // See if in ADD mode and the current FormField forbids user modification
                                if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != MODE.ADD || msqlFormFieldModelV10 == null || msqlFormFieldModelV10.mblnReadOnlyAdd == false)
                                {
                                    // See if the FormField is not in MODIFY/TRANSITION mode or is in one of those modes and not read-only for those modes
                                    if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != MODE.MODIFY && ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != MODE.TRANSITION || msqlFormFieldModelV10 == null || msqlFormFieldModelV10.mblnReadOnlyModify == false)
                                    {
                                        // Reached only when no flag makes the field read-only. A
                                        // field with a model then follows its protect expression,
                                        // and a field without a model is editable.
                                        return msqlFormFieldModelV10 != null && lblnProtectEvaluatesToTrue;
                                    }
                                }
                            }
                        }

                        return true;
                    }

                    // A view with no page at all, whether its own or its parent's, is editable
                    // unless the local flag is set.
                    return false;
                }

                return true;
            }

            set
            {
                mblnIsReadOnly = value;
                // The getter combines several sources, so the label is re-bound here for the next
                // time it reads the state.
                InitializeEmbeddedLabel();
            }
        }

        protected void LoadTooltipText(string pstrTooltipText)
        {
            StackLayout lxamFormFieldToolTipStackLayout;
            Label lxamFormFieldToolTipLabel;

            if (Content != null)
            {
                // The tooltip label and its container must both exist; otherwise the tooltip is
                // left untouched.
                lxamFormFieldToolTipLabel = Content.FindByName<Label>("xxamFormFieldToolTipLabel");
                lxamFormFieldToolTipStackLayout = Content.FindByName<StackLayout>("xxamFormFieldToolTipStackLayout");

                if (lxamFormFieldToolTipLabel != null && lxamFormFieldToolTipStackLayout != null)
                {
                    lxamFormFieldToolTipLabel.Text = pstrTooltipText ?? string.Empty;
                    lxamFormFieldToolTipStackLayout.IsVisible = !string.IsNullOrEmpty(pstrTooltipText);
                }
            }
        }

        public virtual bool IsHidden
        {
            // The view is hidden if the local flag is set, if the model marks it hidden, or if
            // security denies read. Setting false therefore cannot reveal a field that the model
            // or security hides.
            get => mblnIsHidden || msqlFormFieldModelV10 != null && (msqlFormFieldModelV10.mblnHidden || msqlFormFieldModelV10.mblnSecurityAllowRead == false);

            set
            {
                mblnIsHidden = value;
                if (mxamHeaderFormFieldViewV10 != null)
                {
                    // The header copy follows the same combined state as the view itself, not the
                    // raw value passed in.
                    mxamHeaderFormFieldViewV10.IsVisible = !IsHidden;
                }
                IsVisible = !IsHidden;
            }
        }

        public virtual bool IsRequired
        {
            get
            {
                bool lblnIsRequired;

                // A field is required by the local flag or by the model. The checks below then
                // waive the requirement where the user could not satisfy it.
                lblnIsRequired = mblnIsRequired || msqlFormFieldModelV10 != null && msqlFormFieldModelV10.mblnRequired;

                // A hidden field is never required, so validation never blocks on a value the user
                // cannot see.
                if (IsHidden)
                {
                    lblnIsRequired = false;
                }
                else if (IsReadOnly && msqlFormFieldModelV10 != null && string.IsNullOrEmpty(msqlFormFieldModelV10.mstrLookUpFormField))
                {
                    lblnIsRequired = false;
                }
                else if (IsReadOnly && msqlFormFieldModelV10 != null && string.IsNullOrEmpty(msqlFormFieldModelV10.mstrLookUpFormField) == false && ActiveSystemFormPageV10.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField).IsReadOnly == true)
                {
                    lblnIsRequired = false;
                }

                return lblnIsRequired;
            }
            set
            {
                mblnIsRequired = value;
                InitializeEmbeddedLabel();
            }
        }

        /*
       * PUBLIC METHODS
       */

        public bool IsValueNull()
        {
            return msqlDynamicTableFieldV10.IsValueNull();
        }

        public bool IsOriginalValueNull()
        {
            return msqlDynamicTableFieldV10.IsValueNull();
        }

        /// <summary>
        /// The result depends only on DataType, not on the model's DefaultValue metadata.
        /// CalculateDefaultValue handles that metadata. IsEmpty = true uses this result to clear
        /// the field.
        /// </summary>
        public object GetDefaultValue()
        {
            // Returns the default value based on the DataType.
            return SysUtilsV10.DefaultValue(DataType);
        }

        public object Value
        {
            get => msqlDynamicTableFieldV10.Value;
            set
            {
                // This compares object references, so an equal number boxed separately still
                // counts as different and is written again. The write is skipped only for the same
                // reference, or when both values are null.
                if (DisplayValue != value)
                {
                    msqlDynamicTableFieldV10.Value = value;
                    // DisplayValue is set after the backing field so that the header text, which
                    // formats Value, sees the new value.
                    DisplayValue = value;
                }
            }
        }

        public virtual string ValueString
        {
            // The cast throws for any non-string value held by the field. A null value comes back
            // as null.
            get => (string)Value;
            // All typed setters go through Value, so they share its change check and its
            // DisplayValue refresh.
            set => Value = value;
        }

        public virtual int? ValueInt
        {
            get => msqlDynamicTableFieldV10.ValueInt;
            set => Value = value;
        }

        public virtual double? ValueDouble
        {
            get => msqlDynamicTableFieldV10.ValueDouble;
            set => Value = value;
        }

        public virtual DateTime? ValueDateTime
        {
            get => msqlDynamicTableFieldV10.ValueDateTime;
            set => Value = value;
        }

        public virtual object OriginalValue
        {
            get => msqlDynamicTableFieldV10.OriginalValue;
            set => msqlDynamicTableFieldV10.OriginalValue = value;
        }

        public virtual string OriginalValueString
        {
            get => msqlDynamicTableFieldV10.OriginalValueString;
            set => msqlDynamicTableFieldV10.OriginalValueString = value;
        }

        public virtual int? OriginalValueInt
        {
            get => msqlDynamicTableFieldV10.OriginalValueInt;
            set => msqlDynamicTableFieldV10.OriginalValueInt = value;
        }

        public virtual double? OriginalValueDouble
        {
            get => msqlDynamicTableFieldV10.OriginalValueDouble;
            set => msqlDynamicTableFieldV10.OriginalValueDouble = value;
        }

        public DateTime? OriginalValueDateTime
        {
            get => msqlDynamicTableFieldV10.OriginalValueDateTime;
            set => msqlDynamicTableFieldV10.OriginalValueDateTime = value;
        }

        public virtual object UnmodifiedValue => msqlDynamicTableFieldV10.UnmodifiedValue;

        public virtual string UnmodifiedValueString => msqlDynamicTableFieldV10.UnmodifiedValueString;

        public virtual DateTime? UnmodifiedValueDateTime => msqlDynamicTableFieldV10.UnmodifiedValueDateTime;

        public virtual double? UnmodifiedValueDouble => msqlDynamicTableFieldV10.UnmodifiedValueDouble;

        public virtual int? UnmodifiedValueInt => msqlDynamicTableFieldV10.UnmodifiedValueInt;

        /// <summary>
        /// Typed copies filled by the DisplayValue setter. Subclasses override these to render the
        /// value. The format check in InvalidValueDescriptionExt reads DisplayValueString.
        /// </summary>
        protected virtual string DisplayValueString { get; set; }

        protected virtual int? DisplayValueInt { get; set; }
        protected virtual double? DisplayValueDouble { get; set; }
        protected virtual DateTime? DisplayValueDateTime { get; set; }

        protected virtual object DisplayValue
        {
            get
            {
                object lobjDisplayValue;
                // Picks the typed accessor that matches the resolved DataType. Boolean, time,
                // duration and timer values are all read as nullable ints.
                switch (DataType)
                {
                    case FieldDataType.Boolean:
                    case FieldDataType.Time:
                    case FieldDataType.Duration:
                    case FieldDataType.Integer:
                    case FieldDataType.Timer:
                        lobjDisplayValue = msqlDynamicTableFieldV10.ValueInt;
                        break;
                    case FieldDataType.Number:
                    case FieldDataType.Money:
                        lobjDisplayValue = msqlDynamicTableFieldV10.ValueDouble;
                        break;
                    case FieldDataType.DateTime:
                    case FieldDataType.Date:
                    case FieldDataType.MonthYear:
                        lobjDisplayValue = msqlDynamicTableFieldV10.ValueDateTime;
                        break;
                    case FieldDataType.Undefined:
                    case FieldDataType.Phone:
                    case FieldDataType.UCaseString:
                    case FieldDataType.String:
                    case FieldDataType.Text:
                    case FieldDataType.Guid:
                        lobjDisplayValue = msqlDynamicTableFieldV10.ValueString;
                        break;
                    default:
                        // Raised for any FieldDataType that is not listed above. The setter has
                        // the same switch and the same error.
                        throw new MobileProException("Unable to determine DataType for FormField '" + mstrFieldName + "' while retrieving DisplayValue", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                return lobjDisplayValue;
            }
            set
            {
                try
                {
                    // Worked example: for an integer ID column given -3 this becomes true, and the
                    // header shows "NEW -3". The null test comes first, so Convert.ToInt32 is
                    // never given null here.
                    mblnIsTemporaryIntegerPrimaryKey = value != null && msqlDynamicTableFieldV10 != null && msqlDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10 != null && DataType == FieldDataType.Integer && (msqlDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10.mblnIsIDField || msqlDynamicTableFieldV10.IsReferenceToAnIDField) && Convert.ToInt32(value) < 0;

                    switch (DataType)
                    {
                        case FieldDataType.Boolean:
                        case FieldDataType.Time:
                        case FieldDataType.Duration:
                        case FieldDataType.Integer:
                        case FieldDataType.Timer:
                            if (value == null)
                            {
                                DisplayValueInt = null;
                            }
                            else
                            {
                                // Convert.ToInt32 accepts any convertible value, such as a long or
                                // a numeric string, and rounds a double to the nearest integer.
                                DisplayValueInt = Convert.ToInt32(value);
                            }

                            break;
                        case FieldDataType.Number:
                        case FieldDataType.Money:
                            // This is an unboxing cast, so only a boxed double or null gets
                            // through. A boxed int of 5 on a Number field throws, and the catch
                            // below rewraps it with the field and table details.
                            DisplayValueDouble = (double?)value;
                            break;
                        case FieldDataType.DateTime:
                        case FieldDataType.Date:
                        case FieldDataType.MonthYear:
                            // Only a boxed DateTime or null is accepted.
                            DisplayValueDateTime = (DateTime?)value;
                            break;
                        case FieldDataType.Undefined:
                        case FieldDataType.Phone:
                        case FieldDataType.UCaseString:
                        case FieldDataType.String:
                        case FieldDataType.Text:
                        case FieldDataType.Guid:
                            DisplayValueString = (string)value;
                            break;
                        default:
                            throw new MobileProException("Unable to determine DataType for FormField '" + mstrFieldName + "' while setting the DisplayValue", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }

                    if (mxamHeaderFormFieldViewV10 != null)
                    {
                        if (mblnIsTemporaryIntegerPrimaryKey == true)
                        {
                            // A temporary negative key is shown as "NEW" followed by the number
                            // instead of being formatted as an ordinary value.
                            mxamHeaderFormFieldViewV10.ValueString = "NEW " + Convert.ToInt32(value).ToString();
                        }
                        else
                        {
                            // The header is formatted from the model's declared data type, so a
                            // header view is only usable on a field that has a model.
                            mxamHeaderFormFieldViewV10.ValueString = value == null ? string.Empty : SysUtilsV10.FormatValue(Value, msqlFormFieldModelV10.menmDataType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the setter is reported as a mismatch between the metadata
                    // type and the stored value, naming the base table and column from the owning
                    // page's form model.
                    throw new Exception("Metadata for formfield '" + mstrFieldName + "' configured as datatype '" + DataType + "' is incompatible with the '" + value.GetType().Name + "' value '" + value + "' stored in the associated '" + mxamSystemFormPage.msqlFormModelV10.mstrBaseTable + "." + mstrFieldName + "' sqlite database table.column.", ex);
                }
            }
        }

        protected void FieldValueChanged(object pobjOldValue, object pobjNewValue)
        {
            FormFieldViewEventArgsV10 lxamFormFieldViewEventArgs;
            bool lblnInvokeEvent;

            // The event arguments carry the old and new values exactly as passed in, whichever
            // branch below applies.
            lxamFormFieldViewEventArgs = MobileProVersionFactory.CreateVersionedObject<FormFieldViewEventArgsV10>();

            lxamFormFieldViewEventArgs.Initialize(pobjOldValue, pobjNewValue);

            lblnInvokeEvent = false;

            // For strings the old and new values are compared with each other, and the field is
            // written only if its current ValueString also differs from the new value.
            if (pobjNewValue is string && pobjOldValue is string && pobjOldValue.Equals((string)pobjNewValue) == false)
            {
                if (ValueString.Equals((string)pobjNewValue) == false)
                {
                    ValueString = (string)pobjNewValue;
                }

                lblnInvokeEvent = true;
            }
            else if (pobjNewValue is int && pobjOldValue is int && (int)pobjNewValue != ValueInt || pobjNewValue is int && pobjOldValue is int && (int)pobjNewValue != ValueInt)
            {
                if ((int)pobjNewValue != ValueInt)
                {
                    ValueInt = (int?)pobjNewValue;
                }

                lblnInvokeEvent = true;
            }
            else if (pobjNewValue is DateTime && pobjOldValue is DateTime && (DateTime)pobjNewValue != ValueDateTime || pobjNewValue is DateTime && pobjOldValue is DateTime && (DateTime)pobjNewValue != ValueDateTime)
            {
                if ((DateTime)pobjNewValue != ValueDateTime)
                {
                    ValueDateTime = (DateTime?)pobjNewValue;
                }

                lblnInvokeEvent = true;
            }
            else if (pobjNewValue is double && pobjOldValue is double && (double)pobjNewValue != ValueDouble || pobjNewValue is double && pobjOldValue is double && (double)pobjNewValue != ValueDouble)
            {
                if ((double)pobjNewValue != ValueDouble)
                {
                    ValueDouble = (double?)pobjNewValue;
                }

                lblnInvokeEvent = true;
            }
            else if (pobjOldValue != pobjNewValue)
            {
                Value = pobjNewValue;
                lblnInvokeEvent = true;
            }

            if (lblnInvokeEvent)
            {
                FormFieldValueChangedEvent?.Invoke(this, lxamFormFieldViewEventArgs);
            }
        }

        protected void FieldValueChanged()
        {
            FormFieldViewEventArgsV10 lxamFormFieldViewEventArgs;

            lxamFormFieldViewEventArgs = MobileProVersionFactory.CreateVersionedObject<FormFieldViewEventArgsV10>();

            // Raises the event without changing the value or comparing anything. Callers use it
            // when the change has already been applied.
            lxamFormFieldViewEventArgs.Initialize(1, null);

            FormFieldValueChangedEvent?.Invoke(this, lxamFormFieldViewEventArgs);
        }

        public virtual string Validate()
        {
            string lstrErrorLabelText;

            lstrErrorLabelText = InvalidValueDescription;
            // The flag is set before the label is re-bound, so the label sees the field as
            // validated.
            mblnFormFieldDataValidated = true;

            // The error stack is shown only when the description is not empty, so a valid field
            // hides any earlier error.
            LoadFormFieldErrorLabelText(lstrErrorLabelText);

            InitializeEmbeddedLabel();

            return lstrErrorLabelText;
        }

        public virtual void ResetValidation()
        {
            Label lxamFormFieldErrorLabel;
            StackLayout lxamErrorLabelStackLayout;

            // This clears only the flag and the shown error text. A manual message set through
            // InvalidValueDescription is kept and will come back on the next Validate.
            mblnFormFieldDataValidated = false;

            InitializeEmbeddedLabel();

            if (Content != null)
            {
                lxamFormFieldErrorLabel = Content.FindByName<Label>("xxamFormFieldErrorLabel");
                lxamErrorLabelStackLayout = Content.FindByName<StackLayout>("xxamFormFieldErrorStackLayout");

                if (lxamFormFieldErrorLabel != null)
                {
                    lxamFormFieldErrorLabel.Text = "";
                    lxamErrorLabelStackLayout.IsVisible = false;
                }
            }
        }

        public virtual bool IsDirty
        {
            get
            {
                if (msqlDynamicTableFieldV10 == null)
                {
                    // A view whose backing field has been replaced with null counts as unchanged.
                    return false;
                }

                return msqlDynamicTableFieldV10.IsDirty();
            }
        }

        protected bool IsValueEmpty(object pobjValue)
        {
            bool lblnIsValueEmpty;

            lblnIsValueEmpty = false;

            // Empty means null, a DateTime at or before the 1900-01-01 SQL minimum, or a string
            // that is blank or only whitespace. Numbers are never empty, so 0 or 0.0 counts as a
            // value.
            if (pobjValue == null)
            {
                lblnIsValueEmpty = true;
            }
            else if (pobjValue is DateTime && (System.DateTime)pobjValue <= FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1)
            {
                lblnIsValueEmpty = true;
            }
            else if (pobjValue is string && string.IsNullOrWhiteSpace((string)pobjValue))
            {
                lblnIsValueEmpty = true;
            }

            return lblnIsValueEmpty;
        }

        public virtual bool IsEmpty
        {
            get => IsValueEmpty(Value);
            set
            {
                // Setting true clears the field to the type default from GetDefaultValue, which
                // goes through the Value setter, so the display and header update as well.
                if (value)
                {
                    Value = GetDefaultValue();
                }
                else
                {
                    throw new Exception("Setting FormField('" + FriendlyFieldName + ").IsEmpty=false is not valid. It can only be set to false to clear the field's value.");
                }
            }
        }

        /// <summary>
        /// Applies the same emptiness rules to the unmodified value.
        /// </summary>
        public virtual bool IsUnmodifiedEmpty => IsValueEmpty(UnmodifiedValue);

        public virtual bool IsModified
        {
            get
            {
                if (msqlDynamicTableFieldV10 == null)
                {
                    return false;
                }

                return msqlDynamicTableFieldV10.IsModified();
            }
        }

        public virtual bool IsValid
        {
            // Uses IsNullOrEmpty, so a description made only of whitespace would count as invalid
            // here. IsValidExt uses IsNullOrWhiteSpace instead.
            get => string.IsNullOrEmpty(InvalidValueDescriptionExt(true));
            set
            {
                // Setting false stores a generic message. Setting true clears only the manual
                // message, so required and format errors still apply.
                mstrInvalidValueDescription = value ? string.Empty : "Value is not valid";
                InitializeEmbeddedLabel();
            }
        }

        public bool IsValidExt(bool pblnEvaluateProtectExpressionMandatoryStatus)
        {
            // Passing false skips the required-but-empty check, so only the format check and the
            // manual message are considered.
            return string.IsNullOrWhiteSpace(InvalidValueDescriptionExt(pblnEvaluateProtectExpressionMandatoryStatus));
        }

        public virtual string InvalidValueDescription
        {
            get => InvalidValueDescriptionExt(true);
            set
            {
                // The label shows the effective description after storing, which may be a required
                // or format error that outranks the stored message.
                mstrInvalidValueDescription = value ?? string.Empty;
                LoadFormFieldErrorLabelText(InvalidValueDescriptionExt(true));
                InitializeEmbeddedLabel();
            }
        }

        protected void LoadFormFieldErrorLabelText(string pstrErrorLabelText)
        {
            StackLayout lxamErrorLabelStackLayout;
            Label lxamFormFieldErrorLabel;

            if (Content != null)
            {
                // The error label must exist. Its container is then assumed to exist too when its
                // visibility is toggled.
                lxamFormFieldErrorLabel = Content.FindByName<Label>("xxamFormFieldErrorLabel");
                lxamErrorLabelStackLayout = Content.FindByName<StackLayout>("xxamFormFieldErrorStackLayout");

                if (lxamFormFieldErrorLabel != null)
                {
                    lxamFormFieldErrorLabel.Text = pstrErrorLabelText;
                    lxamErrorLabelStackLayout.IsVisible = !string.IsNullOrEmpty(pstrErrorLabelText);
                }
            }
        }

        protected string FriendlyFieldName => msqlFormFieldModelV10 == null ? mstrFieldName : msqlFormFieldModelV10.mstrLabel;

        /// <summary>
        /// Only the first failing rule is reported: required-but-empty (only when the flag is
        /// true), then an invalid formatted display string (only when there is a model), then the
        /// manual message. Example: a required, empty field with a manual message reports "It is
        /// required".
        /// </summary>
        protected string InvalidValueDescriptionExt(bool pblnEvaluateProtectExpressionMandatoryStatus)
        {
            string lstrInvalidValueDescription;

            lstrInvalidValueDescription = string.Empty;

            if (pblnEvaluateProtectExpressionMandatoryStatus && IsRequired && IsEmpty)
            {
                lstrInvalidValueDescription = "It is required";
            }
            else if (msqlFormFieldModelV10 != null && SysUtilsV10.IsValidFormattedValue(DisplayValueString, msqlFormFieldModelV10.menmDataType) == false)
            {
                lstrInvalidValueDescription = SysUtilsV10.InvalidValueMessage(DisplayValueString, msqlFormFieldModelV10.menmDataType);
            }
            else if (!string.IsNullOrWhiteSpace(mstrInvalidValueDescription))
            {
                lstrInvalidValueDescription = mstrInvalidValueDescription;
            }

            return lstrInvalidValueDescription;
        }

        /// <summary>
        /// Works through the DefaultValue keywords in a fixed order and returns the first match.
        /// Related bindings return the raw text, and anything unrecognised is unformatted according
        /// to DataType. A model is required, because its binding type is read first. Every failure,
        /// including the MobileProExceptions thrown below, is wrapped into one "Error calculating"
        /// exception.
        /// </summary>
        public object CalculateDefaultValue()
        {
            object lobjDefaultValue;
            lobjDefaultValue = null;
            try
            {
                if (msqlFormFieldModelV10.menmBindingType == FieldBindingType.Related)
                {
                    lobjDefaultValue = DefaultValue;
                }
                else if (DefaultValue.Equals("linkvalue", StringComparison.OrdinalIgnoreCase))
                {
                    // "linkvalue" takes the link value from the active page's configuration.
                    lobjDefaultValue = ActiveSystemFormPageV10.mfptCenterPageConfigV10.LinkValue;
                }
                else if (DefaultValue.Equals("date()", StringComparison.OrdinalIgnoreCase))
                {
                    lobjDefaultValue = SysUtilsV10.DateTimeNowHoursMinutes;
                }
                else if (DefaultValue.Equals("time()", StringComparison.OrdinalIgnoreCase))
                {
                    // Gives the current time of day in whole minutes since midnight: at 14:35 this
                    // is 875.
                    lobjDefaultValue = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                }
                else if (DefaultValue.Equals("uniquenumber", StringComparison.OrdinalIgnoreCase))
                {
                    var lintRandom = new Random();
                    // Produces an int from 100000 up to 999999999, because NextDouble is below 1
                    // and the product is truncated before 100000 is added.
                    lobjDefaultValue = (int)(999900000 * lintRandom.NextDouble()) + 100000;
                }
                else if (DefaultValue.Equals("random", StringComparison.OrdinalIgnoreCase))
                {
                    var lintRandom = new Random();
                    // Produces a six-digit int from 100000 to 999999.
                    lobjDefaultValue = (int)(900000 * lintRandom.NextDouble()) + 100000;
                }
                else if (DefaultValue.StartsWith("FieldValue(", StringComparison.CurrentCultureIgnoreCase))
                {
                    string lstrFieldName = DefaultValue.Trim().Replace("FieldValue(", string.Empty).TrimEnd(')');

                    lobjDefaultValue = ActiveSystemFormPageV10.GetFormFieldView(lstrFieldName).Value;
                }
                else if (DefaultValue.StartsWith("FieldValue", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A bare "FieldValue" default, without a field name, keeps this field's own
                    // current value.
                    lobjDefaultValue = Value;
                }
                else if (DefaultValue.Equals("SessionFilter", StringComparison.OrdinalIgnoreCase))
                {
                    // Applies only to an Employee user on the employeecode, projectmanager,
                    // assignedto or ownedby fields, or to a customer user on companycode. Both
                    // cases take the profile's employee code; any other combination gets an empty
                    // string.
                    if ((MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserType.Equals("Employee", StringComparison.OrdinalIgnoreCase) && (mstrFieldName.Equals("employeecode", StringComparison.OrdinalIgnoreCase) || mstrFieldName.Equals("projectmanager", StringComparison.OrdinalIgnoreCase) || mstrFieldName.Equals("assignedto", StringComparison.OrdinalIgnoreCase) || mstrFieldName.Equals("ownedby", StringComparison.OrdinalIgnoreCase)) || MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserType.Equals("customer", StringComparison.OrdinalIgnoreCase) && mstrFieldName.Equals("companycode", StringComparison.OrdinalIgnoreCase)))
                    {
                        lobjDefaultValue = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                    }
                    else
                    {
                        lobjDefaultValue = string.Empty;
                    }
                }
                else if (DefaultValue.StartsWith("value(", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: "value([CustomerCode])" is reduced by ExtractKeyword to
                    // "CustomerCode".
                    string lstrFieldName = ExtractKeyword("value", DefaultValue);
                    lobjDefaultValue = ActiveSystemFormPageV10.GetFormFieldView(lstrFieldName).Value;
                }
                else if (DefaultValue.IndexOf("Request.QueryString", StringComparison.OrdinalIgnoreCase) + 1 > 0)
                {
                    throw new MobileProException("Error calculating formfield '" + mstrFieldName + "'s default value. 'Request.QueryString' is not supported on mobile forms.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                else if ((DefaultValue.IndexOf("Session") > -1))
                {
                    // Example: Session("UserID") is reduced to UserID, which becomes "userid" and
                    // maps to the profile's user ID.
                    string lstrFieldName = ExtractKeyword("Session", DefaultValue);

                    switch (lstrFieldName.ToLowerInvariant())
                    {
                        case "filtervalue":
                            lobjDefaultValue = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                            break;
                        case "userid":
                            lobjDefaultValue = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID;
                            break;
                        default:
                            throw new MobileProException("Error calculating formfield '" + mstrFieldName + "'s default value. '" + DefaultValue + "' is not supported on mobile forms.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
                else
                {
                    // Anything else is treated as a literal default and converted from text to the
                    // field's DataType.
                    lobjDefaultValue = SysUtilsV10.UnformatValue(DefaultValue, DataType);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error calculating formfield '" + mstrFieldName + "'s default value", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return lobjDefaultValue;
        }

        /// <summary>
        /// Returns the text after the first case-insensitive occurrence of the keyword, with
        /// brackets, parentheses and double quotes removed. Callers have already made sure the
        /// keyword is present.
        /// </summary>
        private string ExtractKeyword(string pstrMethod, string pstrSearchString)
        {
            int idx = pstrSearchString.IndexOf(pstrMethod, StringComparison.OrdinalIgnoreCase);

            return pstrSearchString.Substring((idx + pstrMethod.Length), pstrSearchString.Length - (idx + pstrMethod.Length)).Replace("[", "").Replace("]", "").Replace("\"", "").Replace("(", "").Replace(")", "");
        }

        protected void ExecuteOnClick()
        {
            string lstrOnClickMetaData;

            // Only "setvalue" and "loadpage" prefixes are acted on, with case ignored. Any other
            // OnClick text does nothing. In both cases, parameters are first filled in from the
            // page's current record.
            if (OnClick.StartsWith("setvalue", StringComparison.CurrentCultureIgnoreCase))
            {
                lstrOnClickMetaData = ActiveSystemFormPageV10.ReplaceParameters(OnClick, ActiveSystemFormPageV10.DynamicTableFieldRecordV10);

                ActiveSystemFormPageV10.ProcessFormButtonSetValueOnClickMetaData(lstrOnClickMetaData);
            }
            else if (OnClick.StartsWith("loadpage", StringComparison.CurrentCultureIgnoreCase))
            {
                lstrOnClickMetaData = ActiveSystemFormPageV10.ReplaceParameters(OnClick, ActiveSystemFormPageV10.DynamicTableFieldRecordV10);

                CenterPageConfigV10 lfptCenterPageConfigV10 = ActiveSystemFormPageV10.InitializeCenterPageConfigFromOnClick(lstrOnClickMetaData);

                // Navigation is requested through MessagingCenter rather than a direct call, so
                // whichever page subscribes to this message performs the load.
                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", lfptCenterPageConfigV10);
            }
        }

        protected void LoadDetailFormPage()
        {
            MobileProSqliteConnectionV10 lsqlSqliteConnection = null;
            DynamicTableStoreV10 dynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            try
            {
                lsqlSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();
                // The detail form's metadata supplies the base table, used for the existence
                // check, and the update table, used in the not-found message.
                FormModelV10 fsqlFormModelV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>().FetchFormByFormName(lsqlSqliteConnection, DetailForm);

                bool lblnIDExist;

                // The existence lookup is skipped when the ID field is empty, so FetchRecordExists
                // is never asked about a blank key.
                lblnIDExist = !ActiveSystemFormPageV10.GetFormFieldView(IDField).IsEmpty && dynamicTableStore.FetchRecordExists(lsqlSqliteConnection, fsqlFormModelV10.mstrBaseTable, ActiveSystemFormPageV10.GetFormFieldView(IDField).Value);

                MobileProSqliteConnectionV10.Dispose(lsqlSqliteConnection);

                // The blank-ID error is checked before the missing-record error, so an empty ID
                // always gives the more specific message.
                if (ActiveSystemFormPageV10.GetFormFieldView(IDField).IsEmpty)
                {
                    throw new MobileProException("Cannot open detail form with blank '" + IDField + "' value", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                else if (!lblnIDExist)
                {
                    throw new MobileProException(MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().GetRecordNotFoundErrorMessage(fsqlFormModelV10.mstrUpdateTable, ActiveSystemFormPageV10.GetFormFieldView(IDField).Value, null), fsqlFormModelV10.mstrUpdateTable + " '" + ActiveSystemFormPageV10.GetFormFieldView(IDField).Value + "' not found.", ErrorSeverity.Warning, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                // Initialize the CenterPageConfig with the details of the form being loaded.
                CenterPageConfigV10 lfptCenterPageConfigV10 = new CenterPageConfigV10()
                {
                    Title = string.Empty
                };
                lfptCenterPageConfigV10.Document = DetailForm;
                // The ID value is passed as text, and the page type is FORM, with no URL or title.
                lfptCenterPageConfigV10.ID = ActiveSystemFormPageV10.GetFormFieldView(IDField).Value.ToString();
                lfptCenterPageConfigV10.URL = string.Empty;
                lfptCenterPageConfigV10.Type = CenterPageType.FORM;

                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", lfptCenterPageConfigV10);
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(lsqlSqliteConnection);
                throw ex;
            }
            finally
            {
                // We use a new sqlite connection which could either be cached or non cached. We cannot pass a connection to LoadTable event
                MobileProSqliteConnectionV10.Dispose(lsqlSqliteConnection);
            }
        }

        public void UpdateLookupFormField(object pobjLookupReturnValue)
        {
            FieldValueChanged(Value, pobjLookupReturnValue);
        }

        /// <summary>
        /// An async void click handler. It runs only when StartUIEvent grants the UI slot, and it
        /// releases the slot in finally. The overlay title and close button are set before that
        /// check.
        /// </summary>
        protected virtual async void OnXxamLookupFieldBrowseButton_Clicked(object sender, EventArgs e)
        {
            var xamSystemFormOverlayStackLayout = ActiveSystemFormPageV10.FindByName<StackLayout>("xxamSystemFormOverlayStackLayout");
            var xamSystemFormOverlayTitleLabel = ActiveSystemFormPageV10.FindByName<Label>("xxamOverlayTitleLabel");
            xamSystemFormOverlayTitleLabel.Text = "Lookup Table";
            ActiveSystemFormPageV10.FindByName<CustomMobileProImageButton.CustomMobileProImageButton>("xxamOverlayCloseImageButton").IsVisible = true;

            var strLookupTable = default(String);
            var xamLookupLinkFormFieldViewV10 = default(FormFieldViewV10);

            var xamLookupFieldBrowseButton = this.FindByName<CustomMobileProImageButton.CustomMobileProImageButton>("xxamLookupFieldBrowseButton");
            var xamLookupFieldActivityIndicator = this.FindByName<ActivityIndicator>("xxamLookupFieldActivityIndicator");

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Get the lookup table
                    if (string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpTable) == false)
                    {
                        strLookupTable = msqlFormFieldModelV10.mstrLookUpTable;

                        if (!string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpLinkField))
                        {
                            xamLookupLinkFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpLinkField);
                        }
                    }
                    else
                    {
                        FormFieldViewV10 xamLookupFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField);

                        if (xamLookupFormFieldViewV10 != null)
                        {
                            if (xamLookupFormFieldViewV10.msqlFormFieldModelV10 != null)
                            {
                                if (!string.IsNullOrWhiteSpace(xamLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpTable))
                                {
                                    strLookupTable = xamLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpTable;

                                    if (!string.IsNullOrWhiteSpace(xamLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField))
                                    {
                                        xamLookupLinkFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(xamLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField);
                                    }
                                }
                            }
                        }
                    }

                    if (strLookupTable != null)
                    {
                        if (xamLookupFieldBrowseButton != null && xamLookupFieldActivityIndicator != null)
                        {
                            // The browse button is swapped for the busy indicator only when both
                            // controls exist. The finally block restores them.
                            xamLookupFieldBrowseButton.IsVisible = false;
                            xamLookupFieldActivityIndicator.IsVisible = true;
                        }

                        // This yields for 50 ms so the UI can show the indicator before the table
                        // work starts.
                        await Task.Delay(50);

                        // An existing overlay table is reused only when it shows the same table
                        // and is not in multi-select mode. It is then pointed at this page and
                        // field, so a row tap returns to this view.
                        if (xamSystemFormOverlayStackLayout.Children.Count > 0 && xamSystemFormOverlayStackLayout.Children[0] is MProTableView && (xamSystemFormOverlayStackLayout.Children[0] as MProTableView).mstrTableName == strLookupTable && ((MProTableView)xamSystemFormOverlayStackLayout.Children[0]).menmRowSelectionMode != ROWSELECTIONMODE.MULTI)
                        {
                            mxamMProTableView = (xamSystemFormOverlayStackLayout.Children[0] as MProTableView);
                            mxamMProTableView.mxamParentCenterPageV10 = mxamSystemFormPage;
                            if (mxamMProTableView.mxamFormFieldViewV10 != this)
                            {
                                mxamMProTableView.mxamFormFieldViewV10 = this;
                            }
                        }
                        else
                        {
                            // Otherwise a new single-selection lookup table replaces whatever the
                            // overlay held before.
                            mxamMProTableView = new MProTableView();
                            mxamMProTableView.mxamParentCenterPageV10 = mxamSystemFormPage;
                            await mxamMProTableView.LoadTable(this, strLookupTable, false, TABLEMODE.LOOKUPFORMFIELD, ROWSELECTIONMODE.SINGLE);
                            xamSystemFormOverlayStackLayout.Children.Clear();
                            xamSystemFormOverlayStackLayout.Children.Add(mxamMProTableView);
                        }

                        xamSystemFormOverlayTitleLabel.Text = mxamMProTableView.msqlTableDefModelV10.mstrTitle;

                        // Clearing the loaded flag and the retrieval mode makes a reused table
                        // fetch its data again.
                        mxamMProTableView.mblnDataLoaded = false;
                        mxamMProTableView.menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.UNDEFINED;

                        // When a link field is configured, the rows are filtered by that field's
                        // name and current value. Otherwise all rows are loaded.
                        if (xamLookupLinkFormFieldViewV10 != null)
                        {
                            await mxamMProTableView.LoadTableData(xamLookupLinkFormFieldViewV10.mstrFieldName, xamLookupLinkFormFieldViewV10.Value);
                        }
                        else
                        {
                            await mxamMProTableView.LoadTableData((CenterPageConfigV10)null);
                        }

                        await ActiveSystemFormPageV10.ToggleOverlayVisibility(true);

                        await Task.Delay(50);

                        // The 50 ms wait after showing the overlay comes before the search entry
                        // takes focus.
                        mxamMProTableView.FindByName<Entry>("xxamTableSearchEntry").Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Load errors are shown as a dialog rather than thrown, because this handler
                    // is async void and callers cannot catch its exceptions.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading '" + strLookupTable + "' table data.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    if (xamLookupFieldBrowseButton != null && xamLookupFieldActivityIndicator != null)
                    {
                        xamLookupFieldBrowseButton.IsVisible = true;
                        xamLookupFieldActivityIndicator.IsVisible = false;
                    }

                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Handles a row chosen in the lookup overlay. It records or clears the pending on-demand
        /// record, writes the row's return field into the target field, and then hides the overlay.
        /// </summary>
        public async void OnXxamLookupTableRowStackLayout_Tapped(TableRowViewV10 pxamTableRowViewV10)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    DynamicTableRecordV10 dynamicTableRecord = pxamTableRowViewV10.mdicDynamicTableRecordV10;

                    // Rows fetched online are registered with the page as pending on-demand
                    // records under the table's entity. The target is the LookUpFormField view
                    // when this field has no lookup table of its own, and otherwise this view.
                    if (pxamTableRowViewV10.mxamMProTableView.menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.ONLINE)
                    {
                        mxamSystemFormPage.AddPendingOnDemandRecord((string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpTable) && !string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpFormField)) ?
                            mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField)
                            : this, dynamicTableRecord, pxamTableRowViewV10.mxamMProTableView.msqlTableDefModelV10.mstrEntity);
                    }
                    else
                    {
                        mxamSystemFormPage.RemovePendingOnDemandRecord(this);
                    }

                    // When the lookup goes through another field, that field's own
                    // LookupReturnField selects the column, and its value is applied through that
                    // field's UpdateLookupFormField.
                    if (string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpTable) && !string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpFormField))
                    {
                        FormFieldViewV10 formFieldView = mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField);
                        formFieldView.UpdateLookupFormField(dynamicTableRecord[formFieldView.msqlFormFieldModelV10.mstrLookupReturnField].Value);
                    }
                    else
                    {
                        // Otherwise the return column goes through FieldValueChanged, so
                        // FormFieldValueChangedEvent fires only if the selection actually changes
                        // the value.
                        FieldValueChanged(Value, dynamicTableRecord[msqlFormFieldModelV10.mstrLookupReturnField].Value);
                    }

                    await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Lookup Table <" + msqlFormFieldModelV10.mstrLookUpTable + ">", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }

}
