/*
 * A form field that holds a barcode value, which the user can type or scan with the device camera
 * through ZXing's MobileBarcodeScanner. An editable entry and a read-only label always carry the
 * same text. The display-value setters write formatted text into both while change handling is
 * switched off. When the entry loses focus, typed text is normalized by unformatting and
 * reformatting it for the field's data type, and only then is a change reported. IsReadOnly
 * decides which of the two controls shows, and also sets the browse and scan buttons.
 */
using ZXing;
using ZXing.Mobile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telerik.XamarinForms.Barcode;

using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.BarcodeFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeFormFieldViewV10 : FormFieldView.FormFieldViewV10
    {
        // Constructors

        ///////////////////////////////////////////
        //BarcodeFormFieldView
        public BarcodeFormFieldViewV10()
        {
            this.InitializeComponent();
            // Subscribed once per instance here, so typed edits are normalized and reported only
            // when focus leaves the entry, not on each keystroke.
            this.xxamFieldValueEntry.Unfocused += this.OnXxamFieldValueEntry_Unfocused;
        }



        // Methods

        ///////////////////////////////////////////
        //Initialize
        public override void Initialize(Pages.SystemFormPage.SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
            
            this.xxamLookupFieldBrowseButton.Clicked += this.OnXxamLookupFieldBrowseButton_Clicked;
        }



        // Properties

        ///////////////////////////////////////////
        //IsReadOnly
        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;

                // These read back through the getter after the base setter has stored the value,
                // so both controls follow whatever the base keeps.
                this.xxamFieldValueEntry.IsVisible = !this.IsReadOnly;
                this.xxamFormFieldReadonlyValueLabel.IsVisible = this.IsReadOnly;

                // Browse button rules: with a look-up form field, the button follows whether that
                // other field's view is editable, even if this field is read-only. Otherwise it is
                // hidden when this field is read-only and shown when it is editable with a look-up
                // table. An editable field with neither keeps its current visibility.
                if (!string.IsNullOrWhiteSpace(this.msqlFormFieldModelV10.mstrLookUpFormField))
                {
                    //look-up options
                    this.xxamLookupFieldBrowseButton.IsVisible = !ActiveSystemFormPageV10.GetFormFieldView(this.msqlFormFieldModelV10.mstrLookUpFormField).IsReadOnly;
                }
                else if (this.IsReadOnly)
                {
                    //read-only
                    this.xxamLookupFieldBrowseButton.IsVisible = false;
                }
                else if (!string.IsNullOrEmpty(this.msqlFormFieldModelV10.mstrLookUpTable))
                {
                    //editable with look-up table
                    this.xxamLookupFieldBrowseButton.IsVisible = true;
                }

                this.xxamBarcodeButton.IsVisible = !IsReadOnly;
            }
        }

        ///////////////////////////////////////////
        //DisplayValueString
        protected override string DisplayValueString
        {
            get
            {
                // A null stored value with empty entry text gives null rather than an empty
                // string. Any typed text, or a stored value, returns the raw entry text.
                if (!this.IsValueNull() || !string.IsNullOrEmpty(this.xxamFieldValueEntry.Text))
                {
                    return this.xxamFieldValueEntry.Text;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // The flag is raised so that writing the entry text is not treated as a user edit.
                // It is lowered again once both the entry and the label hold the formatted text.
                this.FieldValueChangeEventIsDisabled = true;

                this.xxamFieldValueEntry.Text = value == null ? string.Empty : SysUtilsV10.FormatValue(value, this.msqlFormFieldModelV10.menmDataType);
                this.xxamFormFieldReadonlyValueLabel.Text = this.xxamFieldValueEntry.Text;

                this.FieldValueChangeEventIsDisabled = false;
            }
        }

        ///////////////////////////////////////////
        //DisplayValueInt
        protected override int? DisplayValueInt
        {
            get
            {
                if (!this.IsValueNull() || !string.IsNullOrEmpty(this.xxamFieldValueEntry.Text))
                {
                    int? vintDisplayValueInt = null;

                    // Empty text with a non-null stored value yields 0, not null.
                    if (string.IsNullOrEmpty(this.xxamFieldValueEntry.Text))
                    {
                        vintDisplayValueInt = 0;
                    }
                    else
                    {
                        // Text that is not a plain integer, such as "12a", makes int.Parse throw a
                        // FormatException here.
                        vintDisplayValueInt = int.Parse(this.xxamFieldValueEntry.Text);
                    }

                    return vintDisplayValueInt;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                this.FieldValueChangeEventIsDisabled = true;

                this.xxamFieldValueEntry.Text = value == null ? string.Empty : SysUtilsV10.FormatValue(value, this.msqlFormFieldModelV10.menmDataType);
                this.xxamFormFieldReadonlyValueLabel.Text = this.xxamFieldValueEntry.Text;

                this.FieldValueChangeEventIsDisabled = false;
            }
        }

        ///////////////////////////////////////////
        //DisplayValueDouble
        protected override double? DisplayValueDouble
        {
            get
            {
                if (!this.IsValueNull() || !string.IsNullOrEmpty(this.xxamFieldValueEntry.Text))
                {
                    double? vdblDisplayValueDouble = null;

                    if (string.IsNullOrEmpty(this.xxamFieldValueEntry.Text))
                    {
                        vdblDisplayValueDouble = 0;
                    }
                    else
                    {
                        // double.Parse uses the current culture, so the decimal separator accepted
                        // depends on the device settings.
                        vdblDisplayValueDouble = double.Parse(this.xxamFieldValueEntry.Text);
                    }

                    return vdblDisplayValueDouble;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                this.FieldValueChangeEventIsDisabled = true;

                this.xxamFieldValueEntry.Text = value == null ? string.Empty : SysUtilsV10.FormatValue(value, this.msqlFormFieldModelV10.menmDataType);
                this.xxamFormFieldReadonlyValueLabel.Text = this.xxamFieldValueEntry.Text;

                this.FieldValueChangeEventIsDisabled = false;
            }
        }



        // Event Methods

        ///////////////////////////////////////////
        //OnXxamFieldValueEntry_Unfocused
        private void OnXxamFieldValueEntry_Unfocused(object sender = null, FocusEventArgs e = null)
        {
            // Nothing runs while a setter or this handler has change handling switched off.
            if (!this.FieldValueChangeEventIsDisabled)
            {
                string vsysFormattedStringValue;
                // Both the unformat and the reformat must succeed. If the typed text does not
                // convert for the data type, it stays as typed and no change is reported, though
                // Validate below still runs.
                if (SysUtilsV10.TryUnformatValue(this.xxamFieldValueEntry.Text, this.msqlFormFieldModelV10.menmDataType, out object vsysValue)
                    && SysUtilsV10.TryFormatValue(vsysValue, this.msqlFormFieldModelV10.menmDataType, out vsysFormattedStringValue))
                {
                    this.FieldValueChangeEventIsDisabled = true;

                    // The current and original values are formatted the same way, so they can be
                    // compared with the new text as strings.
                    string vCurrentFormattedValue = SysUtilsV10.FormatValue(this.msqlDynamicTableFieldV10.Value, this.msqlFormFieldModelV10.menmDataType);
                    string vUnmodifiedFormattedValue = SysUtilsV10.FormatValue(this.msqlDynamicTableFieldV10.UnmodifiedValue, this.msqlFormFieldModelV10.menmDataType);

                    // For numeric and time-like types, blank text is kept blank instead of taking
                    // whatever the round trip produced from an empty input.
                    if (string.IsNullOrWhiteSpace(this.xxamFieldValueEntry.Text))
                    {
                        if (DataType == FieldDataType.Integer ||
                            DataType == FieldDataType.Money ||
                            DataType == FieldDataType.Number ||
                            DataType == FieldDataType.Time ||
                            DataType == FieldDataType.Timer ||
                            DataType == FieldDataType.Duration ||
                            DataType == FieldDataType.Integer)
                        {
                            vsysFormattedStringValue = string.Empty;
                        }
                    }

                    // The entry is rewritten only when its text differs from the normalized form,
                    // and a null text is left alone.
                    if (!(this.xxamFieldValueEntry.Text == null || this.xxamFieldValueEntry.Text.Equals(vsysFormattedStringValue)))
                    {
                        this.xxamFieldValueEntry.Text = vsysFormattedStringValue;
                    }

                    // The flag is lowered before FieldValueChanged, so changes raised from there
                    // are handled normally.
                    this.FieldValueChangeEventIsDisabled = false;

                    if (!vsysFormattedStringValue.Equals(vCurrentFormattedValue))
                    {
                        // This skips clearing a field whose original value formats to null. For
                        // example, an originally empty field left blank reports no change.
                        if (vUnmodifiedFormattedValue != null || vsysFormattedStringValue != string.Empty)
                        {
                            // The old value and the new value are passed to FieldValueChanged,
                            // with the new value unformatted from the normalized entry text.
                            FieldValueChanged(this.Value, SysUtilsV10.UnformatValue(this.xxamFieldValueEntry.Text, this.msqlFormFieldModelV10.menmDataType));
                        }
                    }
                }

                // Validation runs on every unfocus that is not suppressed, whether or not the text
                // converted.
                this.Validate();
            }
        }

        ///////////////////////////////////////////
        //OnXxamBarcodeButton_Tapped
        async void OnXxamBarcodeButton_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // Permission is checked before the scanner is created. Failures from either step
                // land in the catch and show an error dialog instead of escaping the async void
                // handler.
                await AttachmentUtilities.CheckAndRequestCameraPermissionAsync();

                var scanner = new MobileBarcodeScanner();
                Result result = await scanner.Scan();

                //If the scanning was cancelled result will be null
                if (result != null)
                {
                    //Set the Entry with the result
                    this.xxamFieldValueEntry.Text = result.Text;
                    // The scanned text is reported as it is. Unlike typed input, it skips the
                    // format round trip, the comparison with the current value and Validate.
                    this.FieldValueChanged(this.Value, this.xxamFieldValueEntry.Text);
                }
            }
            catch (System.Exception vsysEx)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading Barcode Scanner", vsysEx, StatusMessageType.Generic);
            }
        }
    }
}
