using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.TableField;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.TableLabelView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView
{
    public class TableFieldViewV10 : ContentView
    {
        #region Constants 

        /// <summary>
        /// .Net Images saved in Web Apps
        /// </summary>
        const string cstrAttachmentDefaultValuePrefix = @"Attachment/";
        const string cstrResourcesDefaultValuePrefix = @"Resources/";
        const string cstrWebImageDefaultValuePrefix = @"HTTP/";

        #endregion // Constants 



        #region Member Variables (2)

        /// <summary>
        /// This is the list of model for each table row field that will be displayed on the screen
        /// </summary>
        public TableFieldModelV10 msqlTableFieldModelV10;

        /// <summary>
        /// Reference to the parent TableRowView 
        /// </summary>
        public TableRowViewV10 mxamParentTableRowViewV10;
        /// <summary>
        /// Reference to the parent TableView (Contains the Messaging Center) 
        /// </summary>
        public MProTableView mxamParentTableView;

        /// <summary>
        /// This is the list of model for each field on the form that will be displayed on the screen
        /// </summary>
        public MobileDBSchemaColumnModelV10 msqlMobileDBSchemaColumnModelV10;

        /// <summary>
        /// Contains the value that should be displayed to the user 
        /// </summary>
        protected DynamicTableFieldV10 msqlDynamicTableFieldV10;

        /// <summary>
        /// Determines whether or not the value in this field is a temporary ID
        /// </summary>
        protected bool mblnIsTemporaryIntegerPrimaryKey;

        #endregion // Member Variables


        #region Constructors and Destructors (1)

        public TableFieldViewV10()
        {
            // The field is created at construction so that Value, ValueString and the other
            // accessors never read a null field before a DynamicTableFieldV10 is assigned.
            msqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
        }
        #endregion // Constructors and Destructors

        #region Protected Routines (3)

        public virtual void Initialize
        (
            TableFieldModelV10 psqlTableFieldModelV10,
            MobileDBSchemaColumnModelV10 pmsqlMobileDBSchemaColumnModelV10,
            TableRowViewV10 pfptParentTableRowViewV10,
            MProTableView pfptParentTableView
        )
        {
            msqlTableFieldModelV10 = psqlTableFieldModelV10;
            msqlMobileDBSchemaColumnModelV10 = pmsqlMobileDBSchemaColumnModelV10;
            mxamParentTableRowViewV10 = pfptParentTableRowViewV10;
            mxamParentTableView = pfptParentTableView;

            // The embedded label is initialized before the link styling below, so the styling is
            // applied to an already-initialized label view.
            InitializeEmbeddedLabel();

            // The link styling and the tap handler are added only when an OnClick is configured.
            // If Initialize is called again on the same view, another recognizer is added, and one
            // tap then raises the handler once per recognizer.
            if (string.IsNullOrEmpty(msqlTableFieldModelV10.mstrOnClick) == false)
            {
                // If FindByName finds no embedded label view, the chain yields null and the null
                // check below skips the styling.
                Label lblValue = this.FindByName<TableLabelViewV10>("xxamTableLabelViewV10")?.FindByName<Label>("xxamTableFieldViewLabel");
                if (lblValue != null)
                {
                    lblValue.Style = Application.Current.Resources["TableFieldLinkLabelStyle"] as Style;
                }

                Label lblReadOnly = Content.FindByName<Label>("xxamFieldTableFieldViewValueLabel");
                if (lblReadOnly != null)
                {
                    lblReadOnly.Style = Application.Current.Resources["TableFieldLinkLabelStyle"] as Style;
                }

                // For image cells the tap is attached to the inner label only, and only if that
                // label was found. Every other control type takes the tap on the whole cell.
                if (msqlTableFieldModelV10.menmControlType == FieldControlType.Image && lblValue != null)
                {
                    var tap = new TapGestureRecognizer();

                    tap.Tapped += OnXxamFieldTableFieldViewValueLabel_GestureTap;
                    lblValue.GestureRecognizers.Add(tap);
                }
                else
                {
                    var tap = new TapGestureRecognizer();

                    tap.Tapped += OnXxamFieldTableFieldViewValueLabel_GestureTap;
                    this.GestureRecognizers.Add(tap);
                }
            }

        }
        public void OnXxamFieldTableFieldViewValueLabel_GestureTap(object sender, EventArgs e)
        {
            try
            {
                // Column names in the OnClick text are replaced with values from this row's record
                // before it is parsed into a page configuration. The result is sent as a load-page
                // message, not used to navigate directly.
                string strOnClick_ColumnNamesReplaced = mxamParentTableView.mxamParentCenterPageV10.ReplaceParameters(msqlTableFieldModelV10.mstrOnClick, mxamParentTableRowViewV10.mdicDynamicTableRecordV10);
                CenterPageConfigV10 fptCenterPageConfigV10 = mxamParentTableView.mxamParentCenterPageV10.InitializeCenterPageConfigFromOnClick(strOnClick_ColumnNamesReplaced);
                MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to execute the Table Field Onclick.", ex);
            }
        }
        /// <summary>
        /// Initializes the embedded TableLabelView field
        /// </summary>
        public void InitializeEmbeddedLabel()
        {
            // Content may still be unset if no layout has been assigned yet, so in that case the
            // embedded label is quietly skipped.
            if (Content != null)
            {
                TableLabelViewV10 xamTableLabelViewV10 = Content.FindByName<TableLabelViewV10>("xxamTableLabelViewV10");
                if (xamTableLabelViewV10 != null)
                {
                    xamTableLabelViewV10.Initialize(this);
                }
            }
        }
        #endregion // Protected Routines

        #region Properties (19)
        /// <summary>
        /// This is the mobile data model representation of a field on the form
        /// </summary>
        public DynamicTableFieldV10 DynamicTableFieldV10
        {
            get { return msqlDynamicTableFieldV10; }
            set
            {
                msqlDynamicTableFieldV10 = value;
                // Assigning a new field object refreshes the display value right away. It also
                // reruns the temporary ID check, so value must not be null here.
                DisplayValue = msqlDynamicTableFieldV10.Value;
            }
        }

        /// <summary>
        /// This routine is to topo encapsulate any broken logic in the DataType property 
        /// </summary>
        public FieldDataType DataType
        {
            // The first non-null source wins. Table field metadata is used first, then the SQL
            // schema column type, and only with neither present is the type guessed from the
            // runtime type of the stored value. A schema type not listed below, or an unrecognised
            // value type, stays Undefined, which the display getter and setter treat as a string.
            get
            {
                FieldDataType nmnDataType = FieldDataType.Undefined;

                if (msqlTableFieldModelV10 != null)
                {
                    nmnDataType = msqlTableFieldModelV10.menmDataType;
                }
                else if (msqlMobileDBSchemaColumnModelV10 != null)
                {
                    switch (msqlMobileDBSchemaColumnModelV10.menmDataType)
                    {
                        case SqlServerFieldDataType.INT:
                        case SqlServerFieldDataType.SMALLINT:
                        case SqlServerFieldDataType.TINYINT:
                        case SqlServerFieldDataType.BIT:
                            nmnDataType = FieldDataType.Integer;
                            break;

                        case SqlServerFieldDataType.NUMERIC:
                        case SqlServerFieldDataType.DECIMAL:
                        case SqlServerFieldDataType.MONEY:
                            nmnDataType = FieldDataType.Number;
                            break;

                        case SqlServerFieldDataType.DATETIME:
                        case SqlServerFieldDataType.SMALLDATETIME:
                        case SqlServerFieldDataType.DATE:
                        case SqlServerFieldDataType.TIMESTAMP:
                            nmnDataType = FieldDataType.DateTime;
                            break;

                        case SqlServerFieldDataType.UNIQUEIDENTIFIER: // save as individual bytes throughout the mobile data processing system (stored in string format in mstrString of the TableField)
                        case SqlServerFieldDataType.VARCHAR:
                        case SqlServerFieldDataType.NVARCHAR:
                        case SqlServerFieldDataType.TEXT:
                        case SqlServerFieldDataType.IMAGE:
                            nmnDataType = FieldDataType.String;
                            break;
                        default:
                            break;
                    }
                }
                else if (msqlDynamicTableFieldV10 != null)
                {
                    if (Value is DateTime)
                    {
                        nmnDataType = FieldDataType.DateTime;
                    }
                    else if (Value is int)
                    {
                        nmnDataType = FieldDataType.Integer;
                    }
                    else if (Value is double)
                    {
                        nmnDataType = FieldDataType.Number;
                    }
                    else if (Value is string)
                    {
                        nmnDataType = FieldDataType.String;
                    }
                }
                return nmnDataType;
            }
        }
        /// <summary>
        /// Dynamically manipulated value on the field that is not stored in the DynamicTableFieldV10
        /// </summary>
        protected object Value
        {
            get { return msqlDynamicTableFieldV10.Value; }
            set
            {
                // The comparison uses object reference equality on boxed values, so two separately
                // boxed equal numbers still count as different and the value is written again.
                // Writing goes to the underlying field first, then to DisplayValue, so its setter
                // sees the new value.
                if (DisplayValue != value)
                {
                    msqlDynamicTableFieldV10.Value = value;

                    DisplayValue = value;
                }

            }
        }

        /// <summary>
        /// This is the shared way to retrieved it and displayed it to a user or other logic
        /// </summary>
        public virtual object DisplayValue
        {
            get
            {
                object robjDisplayValue = null;
                // The getter reads the typed accessor of the underlying field that matches the
                // resolved data type, not the DisplayValue* properties that the setter fills. A
                // derived class that overrides those properties changes only what is shown.
                switch (DataType)
                {
                    case FieldDataType.Boolean:
                    case FieldDataType.Time:
                    case FieldDataType.Duration:
                    case FieldDataType.Integer:
                    case FieldDataType.Timer:
                        robjDisplayValue = msqlDynamicTableFieldV10.ValueInt;
                        break;

                    case FieldDataType.Number:
                    case FieldDataType.Money:
                        robjDisplayValue = msqlDynamicTableFieldV10.ValueDouble;
                        break;

                    case FieldDataType.DateTime:
                    case FieldDataType.Date:
                    case FieldDataType.MonthYear:
                        robjDisplayValue = msqlDynamicTableFieldV10.ValueDateTime;
                        break;

                    case FieldDataType.Undefined:
                    case FieldDataType.Phone:
                    case FieldDataType.UCaseString:
                    case FieldDataType.String:
                    case FieldDataType.Text:
                    case FieldDataType.Guid:
                        robjDisplayValue = msqlDynamicTableFieldV10.ValueString;
                        break;

                    default:
                        throw new MobileProException("Unable to determine DataType for FormField '" + msqlTableFieldModelV10.mstrFieldName + "' while retrieving DisplayValue", StatusMessageType.Generic);
                }
                return robjDisplayValue;
            }
            set
            {
                try
                {

                    
                    // A field counts as a temporary ID only when it is an Integer, its column is
                    // an ID column or a reference to one, and the value is below zero. For
                    // example, -3 in an ID column sets the flag, while 5, or -3 in a plain integer
                    // column, leaves it false. The null and schema-model checks run first, so
                    // Convert.ToInt32 is never reached with a null value.
                    mblnIsTemporaryIntegerPrimaryKey =
                        value != null && msqlDynamicTableFieldV10 != null && msqlDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10 != null &&
                        DataType == FieldDataType.Integer
                        && (msqlDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10.mblnIsIDField
                        || msqlDynamicTableFieldV10.IsReferenceToAnIDField)
                        && Convert.ToInt32(value) < 0;

                    switch (DataType)
                    {
                        case FieldDataType.Boolean:
                        case FieldDataType.Time:
                        case FieldDataType.Duration:
                        case FieldDataType.Integer:
                        case FieldDataType.Timer:
                            // These are direct unboxing casts, so the boxed value must already be
                            // exactly int or null. A boxed long or double throws here and is
                            // reported by the catch below.
                            DisplayValueInt = (int?)value;
                            break;

                        case FieldDataType.Number:
                        case FieldDataType.Money:
                            DisplayValueDouble = (double?)value;
                            break;

                        case FieldDataType.DateTime:
                        case FieldDataType.Date:
                        case FieldDataType.MonthYear:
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
                            throw new MobileProException("Unable to determine DataType for TableField '" + msqlTableFieldModelV10.mstrFieldName + "' while setting the DisplayValue", StatusMessageType.Generic);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the setter is rewrapped here, including a bad cast in the
                    // switch below, so the message names the field, the configured data type, the
                    // value's runtime type and the base table column. An int stored in a column
                    // configured as String fails at the string cast and lands here.
                    throw new Exception("Metadata for tablefield '" + msqlTableFieldModelV10.mstrFieldName + "' configured as datatype '" + DataType.ToString() + "' is incompatible with the '" + (value != null ? value.GetType().Name : "null") + "' value '" + (value != null ? value.ToString() : null) + "' stored in the associated '" + mxamParentTableView.msqlTableDefModelV10.mstrBaseTable + "." + msqlTableFieldModelV10.mstrFieldName + "' sqlite database table.column.", ex);
                }
            }
        }

        /// <summary>
        /// This is the shared way to retrieved it and displayed it to a user or other logic for byte types
        /// </summary>
        public virtual string ValueString
        {
            get { return msqlDynamicTableFieldV10.ValueString; }
            set { Value = value; }

        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to a user or other logic for int type
        /// </summary>
        public virtual int? ValueInt
        {
            get { return msqlDynamicTableFieldV10.ValueInt; }
            set { Value = value; }

        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to a user or other logic for double type
        /// </summary>
        public virtual double? ValueDouble
        {
            get { return msqlDynamicTableFieldV10.ValueDouble; }
            set { Value = value; }

        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to a user or other logic for DateTime type
        /// </summary>
        public virtual DateTime? ValueDateTime
        {
            get { return msqlDynamicTableFieldV10.ValueDateTime; }
            set { Value = value; }

        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to the user on the FormView form
        /// </summary>
        protected virtual string DisplayValueString
        {
            get;
            set;
        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to the user on the FormView form
        /// </summary>
        protected virtual int? DisplayValueInt
        {
            get;
            set;
        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to the user on the FormView form
        /// </summary>
        protected virtual double? DisplayValueDouble
        {
            get;
            set;
        }
        /// <summary>
        /// This is the shared way to retrieved it and displayed it to the user on the FormView form
        /// </summary>
        protected virtual DateTime? DisplayValueDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// this function is used to determine when a Table form field is null
        /// </summary>
        /// <returns></returns>
        public bool IsValueNull()
        {
            // This delegates to the underlying field, so the null check follows the stored value,
            // not the DisplayValue* properties.
            return msqlDynamicTableFieldV10.IsValueNull();
        }

        public string DefaultValue
        {
            get
            {
                // Without table field metadata, an empty string is returned instead of null. The
                // configured default value itself may still be null.
                if(msqlTableFieldModelV10 == null)
                {
                    return string.Empty;
                }

                return msqlTableFieldModelV10.mstrDefaultValue;
            }
        }
        #endregion // Properties
    }
}
