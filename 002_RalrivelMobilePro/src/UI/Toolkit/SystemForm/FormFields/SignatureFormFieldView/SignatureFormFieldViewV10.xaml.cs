/*
 * Presents a signature entry on a system form: a signature pad or preview image plus a signed-name
 * entry, backed by four linked dynamic table fields for the picture, signed name, signing time and
 * report name. Tapping the pad or the preview packages the current stream, name and strokes and
 * asks the active form page to show its signature pad. The page hands its result back through
 * UpdateSignatureData, which caches the image bytes and reports a field change. OnValueChanged
 * then either resets everything on null, or copies the name, a Base64 copy of the bytes, a
 * timestamp and the report name into the linked fields and swaps the pad for the preview.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SysUtils = Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SignatureFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureFormFieldViewV10 : FormFieldView.FormFieldViewV10
    {
        /// <summary>
        /// Raw image bytes from the latest pad result. The Base64 picture value, the preview image
        /// and the dirty, empty and validation checks are all based on this field, not on the
        /// picture field's stored value.
        /// </summary>
        private byte[] marrSignatureByteArray;

        /// <summary>
        /// Linked fields are public and may be left unassigned, which is why most members
        /// null-check them before use.
        /// </summary>
        public DynamicTableFieldV10 msqlSignaturePictureDynamicTableFieldV10, msqlSignatureNameDynamicTableFieldV10, msqlSignatureDateTimeDynamicTableFieldV10, msqlReportNameDynamicTableFieldV10;
        /// <summary>
        /// Written into the report-name field each time OnValueChanged handles a non-null value.
        /// </summary>
        public string mstrSystemFormReportName;

        /// <summary>
        /// Strokes are kept so that reopening the pad can redraw the existing signature.
        /// </summary>
        private IEnumerable<IEnumerable<Point>> mxamSignaturePoints;
        private Stream msysSignatureDataStream;

        public SignatureFormFieldViewV10()
        {
            InitializeComponent();
        }

        public override void Initialize(Pages.SystemFormPage.SystemFormPage pxamSystemFormPage, Data.System.FormField.FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
        }

        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;
                // Disabling the whole view also stops taps on the pad and on the preview from
                // opening the signature pad.
                this.IsEnabled = !IsReadOnly;
            }
        }

        /// <summary>
        /// Shows the signature pad.
        /// </summary>
        private async Task ShowSignaturePad()
        {
            // Passing the current stream, name and strokes lets the pad open with the existing
            // signature rather than a blank one.
            var signatureData = new Pages.SystemFormPage.SignatureData
            {
                SignatureStream = msysSignatureDataStream,
                SignedName = msqlSignatureNameDynamicTableFieldV10?.ValueString,
                Strokes = mxamSignaturePoints
            };
            try
            {
                // With no active form page, the tap does nothing.
                if (ActiveSystemFormPageV10 != null)
                {
                    await ActiveSystemFormPageV10.ShowSignaturePad(signatureData, this);
                }
            }
            catch (Exception pobjException)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to edit signature. " + pobjException.Message, pobjException, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Updates the signature data.
        /// </summary>
        public void UpdateSignatureData(Pages.SystemFormPage.SignatureData pfptSignatureData)
        {
            // A result without a stream reports a change to null, which is the value
            // OnValueChanged's reset branch handles.
            if (pfptSignatureData.SignatureStream != null)
            {
                msysSignatureDataStream = pfptSignatureData.SignatureStream;
                mxamSignaturePoints = pfptSignatureData.Strokes;
                using (MemoryStream msStream = new MemoryStream())
                {
                    // CopyTo reads from the current position, so the stream is rewound first; this
                    // needs a seekable stream, because setting Position on a non-seekable one
                    // throws.
                    msysSignatureDataStream.Position = 0;
                    msysSignatureDataStream.CopyTo(msStream);
                    marrSignatureByteArray = msStream.ToArray();
                }
                xxamSignatureNameEntry.Text = pfptSignatureData.SignedName;
                // The new value differs from the old one by a trailing space, so the two arguments
                // are never equal even when the text has not changed.
                FieldValueChanged(ValueString, ValueString + " ");
            }
            else
            {
                FieldValueChanged(this.Value, null);
            }
        }

        private async void OnXamSignatureEntrySignaturePad_Tapped(object sender, EventArgs e)
        {
            await ShowSignaturePad();
        }

        private async void OnXxamExistingSignatureImage_Clicked(object sender, EventArgs e)
        {
            await ShowSignaturePad();
        }

        private void OnXxamSignatureNameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving the name entry reports a change the same way, so the name is pushed through
            // OnValueChanged.
            FieldValueChanged(ValueString, ValueString + " ");
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        public override bool IsDirty => marrSignatureByteArray != null || msqlSignatureNameDynamicTableFieldV10?.ValueString != null;

        /// <summary>
        /// Calls Initialize(null, null) on each linked field, where OnValueChanged's null branch
        /// assigns null values instead.
        /// </summary>
        public void ClearFieldValue()
        {
            xxamSignatureEntrySignaturePad.Clear();
            xxamSignatureNameEntry.Text = "";
            marrSignatureByteArray = null;
            msysSignatureDataStream = null;
            mxamSignaturePoints = null;
            if (msqlReportNameDynamicTableFieldV10 != null)
            {
                msqlReportNameDynamicTableFieldV10.Initialize(null, null);
            }
            if (msqlSignatureDateTimeDynamicTableFieldV10 != null)
            {
                msqlSignatureDateTimeDynamicTableFieldV10.Initialize(null, null);
            }
            if (msqlSignatureNameDynamicTableFieldV10 != null)
            {
                msqlSignatureNameDynamicTableFieldV10.Initialize(null, null);
            }
            if (msqlSignaturePictureDynamicTableFieldV10 != null)
            {
                msqlSignaturePictureDynamicTableFieldV10.Initialize(null, null);
            }
            xxamSignatureEntrySignaturePad.IsVisible = true;
            xxamExistingSignatureImage.Source = null;
            xxamExistingSignatureImage.IsVisible = false;
        }

        public void OnValueChanged(Object pobjChangedValue)
        {
            // A null value resets the cached data, the name entry and every linked field, then
            // shows the pad again.
            if (pobjChangedValue == null)
            {
                marrSignatureByteArray = null;
                xxamSignatureNameEntry.Text = "";
                msysSignatureDataStream = null;
                mxamSignaturePoints = null;
                if (msqlSignatureNameDynamicTableFieldV10 != null) msqlSignatureNameDynamicTableFieldV10.ValueString = null;
                if (msqlSignatureDateTimeDynamicTableFieldV10 != null) msqlSignatureDateTimeDynamicTableFieldV10.ValueDateTime = null;
                if (msqlSignaturePictureDynamicTableFieldV10 != null) msqlSignaturePictureDynamicTableFieldV10.ValueString = null;
                if (msqlReportNameDynamicTableFieldV10 != null) msqlReportNameDynamicTableFieldV10.ValueString = null;
                xxamSignatureEntrySignaturePad.IsVisible = true;
                xxamExistingSignatureImage.Source = null;
                xxamExistingSignatureImage.IsVisible = false;
                return;
            }

            // The entry text is normalised to the field's data type and written back. The name
            // field is updated only when that text differs from the formatted OriginalValue of
            // this view's own field, not of the name field.
            if (SysUtils.SysUtilsV10.TryFormatValue(xxamSignatureNameEntry.Text, msqlFormFieldModelV10.menmDataType, out var lstrOriginalValue))
            {
                xxamSignatureNameEntry.Text = lstrOriginalValue;
                if (!lstrOriginalValue.Equals(SysUtils.SysUtilsV10.FormatValue(msqlDynamicTableFieldV10.OriginalValue, msqlFormFieldModelV10.menmDataType)))
                {
                    msqlSignatureNameDynamicTableFieldV10.ValueString = lstrOriginalValue;
                }
            }
            else
            {
                // A failed format shows an error, but the steps below still run.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Invalid formfield data for Signed Name.", StatusMessageType.Generic);
            }

            if (marrSignatureByteArray != null)
            {
                msqlSignaturePictureDynamicTableFieldV10.ValueString = Convert.ToBase64String(marrSignatureByteArray);
            }

            // The signing time and report name are set on every non-null change, even when no
            // signature bytes are cached.
            msqlSignatureDateTimeDynamicTableFieldV10.ValueDateTime = SysUtils.SysUtilsV10.DateTimeNowHoursMinutes;
            msqlReportNameDynamicTableFieldV10.ValueString = mstrSystemFormReportName;

            // An empty byte array leaves the pad visible.
            if (marrSignatureByteArray != null && marrSignatureByteArray.Length > 0)
            {
                xxamSignatureEntrySignaturePad.IsVisible = false;
                xxamExistingSignatureImage.IsVisible = true;
                // The factory reads the field each time the image opens its stream and returns a
                // fresh MemoryStream, so the source can be read more than once.
                xxamExistingSignatureImage.Source = ImageSource.FromStream(() => new MemoryStream(marrSignatureByteArray));
            }
        }

        public override string Validate()
        {
            string lstrValidationMessage = "";

            // The pairing check runs only when both the picture and name fields are linked.
            if (msqlSignaturePictureDynamicTableFieldV10 != null && msqlSignatureNameDynamicTableFieldV10 != null)
            {
                // Fails when exactly one of signature and name is present. For example, bytes with
                // a name of "  " give "Mandatory Signed Name", and a name with no bytes gives
                // "Mandatory Signature". Both present or both absent pass.
                if (marrSignatureByteArray != null && string.IsNullOrWhiteSpace(msqlSignatureNameDynamicTableFieldV10.ValueString) ||
                        marrSignatureByteArray == null && !string.IsNullOrWhiteSpace(msqlSignatureNameDynamicTableFieldV10.ValueString))
                {
                    if (marrSignatureByteArray == null)
                    {
                        lstrValidationMessage = "Mandatory Signature";
                    }
                    else
                    {
                        lstrValidationMessage = "Mandatory Signed Name";
                    }
                }
            }
            // Base validation runs only when the pairing check found nothing.
            if (string.IsNullOrWhiteSpace(lstrValidationMessage))
            {
                lstrValidationMessage = base.Validate();
            }
            return lstrValidationMessage;
        }

        public override bool IsEmpty
        {
            // The field is non-empty only with cached bytes, a linked name field and a name that
            // is not whitespace; a drawn signature whose name is "  " still counts as empty. The
            // getter ignores base.IsEmpty, and the setter only forwards to it.
            get => marrSignatureByteArray == null || msqlSignatureNameDynamicTableFieldV10 == null || string.IsNullOrWhiteSpace(msqlSignatureNameDynamicTableFieldV10.ValueString);
            set => base.IsEmpty = value;
        }

        protected override string DisplayValueString
        {
            get => base.DisplayValueString;
            set
            {
                // A null display value wipes the pad, the preview and all linked fields before the
                // base setter runs.
                if (value == null)
                {
                    ClearFieldValue();
                }
                base.DisplayValueString = value;
            }
        }
    }
}
