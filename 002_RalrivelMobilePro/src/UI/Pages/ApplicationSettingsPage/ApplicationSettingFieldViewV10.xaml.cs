/*
 * Binds one application setting model to a Xamarin.Forms view that shows its label, an optional
 * description and either a picker, a text entry or, when the setting is locked, a read-only label.
 * LoadField fills the controls and records whether the setting uses a select list. GetFieldValues,
 * called after it, reads that flag to choose which control to read and which model field to write,
 * and throws when the value fails its data-type check. FromCamelCaseToSentence is a standalone
 * helper that inserts spaces into camel-case text.
 */
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingFieldViewV10 : ContentView
    {
        /// <summary>
        /// Set by LoadField and read by GetFieldValues; before LoadField runs it is false, so the
        /// entry would be read.
        /// </summary>
        private bool mblnIsSelectList;

        public ApplicationSettingFieldViewV10()
        {
            InitializeComponent();
        }
        public void LoadField(MProApplicationSettingModelV10 psqlApplicationSettingModelV10)
        {
            xxamAppSettingLabel.Text = psqlApplicationSettingModelV10.mstrLabel;
            xxamAppSettingDescription.Text = psqlApplicationSettingModelV10.mstrComments;
            xxamFormFieldToolTipStackLayout.IsVisible = !string.IsNullOrWhiteSpace(psqlApplicationSettingModelV10.mstrComments);

            mblnIsSelectList = !string.IsNullOrWhiteSpace(psqlApplicationSettingModelV10.mstrSelectList);

            if (mblnIsSelectList)
            {
                xxamAppSettingEntry.IsVisible = false;

                // Splitting "Low;High" gives two items, and "a;;b" gives a blank middle item;
                // items are appended to whatever the picker already holds.
                foreach (string strValue in psqlApplicationSettingModelV10.mstrSelectList.Split(';'))
                {
                    xxamAppSettingPicker.Items.Add(strValue);
                }

                // IndexOf returns -1 when the stored value is not in the list, leaving nothing
                // selected, so GetFieldValues would then save "".
                xxamAppSettingPicker.SelectedIndex = xxamAppSettingPicker.Items.IndexOf(psqlApplicationSettingModelV10.mstrValue);
            }
            else
            {
                xxamAppSettingPicker.IsVisible = false;
                {
                    // Text settings keep their content in mstrTextValue rather than mstrValue;
                    // GetFieldValues writes back to the same field.
                    if (psqlApplicationSettingModelV10.menmDataType == ApplicationSettingDataType.Text)
                    {
                        xxamAppSettingEntry.Text = psqlApplicationSettingModelV10.mstrTextValue;
                    }
                    else
                    {
                        xxamAppSettingEntry.Text = psqlApplicationSettingModelV10.mstrValue;
                    }

                    if (psqlApplicationSettingModelV10.menmDataType == ApplicationSettingDataType.Integer)
                    {
                        // Only Integer gets the numeric keyboard; Date and Boolean use the default
                        // one.
                        xxamAppSettingEntry.Keyboard = Keyboard.Numeric;
                    }
                }
            }

            // Locking is applied after the controls are filled, so the hidden control still holds
            // the loaded value that GetFieldValues reads.
            if (psqlApplicationSettingModelV10.mblnIsLocked)
            {
                xxamAppSettingPicker.IsVisible = false;
                xxamAppSettingEntry.IsVisible = false;
                xxamReadOnlyAppSettingLabel.Text = !mblnIsSelectList && psqlApplicationSettingModelV10.menmDataType == ApplicationSettingDataType.Text ? psqlApplicationSettingModelV10.mstrTextValue : psqlApplicationSettingModelV10.mstrValue;
                xxamReadOnlyAppSettingLabel.IsVisible = true;
            }
        }

        public void GetFieldValues(MProApplicationSettingModelV10 psqlApplicationSettingModelV10)
        {
            string strAppSettingValue;
            if (!mblnIsSelectList)
            {
                strAppSettingValue = xxamAppSettingEntry.Text;
            }
            else if (xxamAppSettingPicker.SelectedItem != null)
            {
                strAppSettingValue = xxamAppSettingPicker.SelectedItem.ToString();
            }
            else
            {
                strAppSettingValue = "";
            }

            // Validation runs before any write, so a rejected value leaves the model unchanged.
            if (!ValidateAppSettingValue(strAppSettingValue, psqlApplicationSettingModelV10.menmDataType))
            {
                throw new Exception(string.Format("Failed to convert app setting value {0} to {1} datatype when saving.", strAppSettingValue, psqlApplicationSettingModelV10.menmDataType));
            }

            // Same condition as in LoadField, so the value returns to the field it was loaded
            // from.
            if (!mblnIsSelectList && psqlApplicationSettingModelV10.menmDataType == ApplicationSettingDataType.Text)
            {
                psqlApplicationSettingModelV10.mstrTextValue = strAppSettingValue;
            }
            else
            {
                psqlApplicationSettingModelV10.mstrValue = strAppSettingValue;
            }
        }

        private bool ValidateAppSettingValue(string pstrValue, ApplicationSettingDataType penmApplicationSettingDataType)
        {
            // Text and any other type are accepted without checks.
            bool blnIsValidType = true;

            if (penmApplicationSettingDataType == ApplicationSettingDataType.Boolean)
            {
                // "yes" and "NO" pass; "true" or "1" fail.
                if (!pstrValue.Equals("No", StringComparison.OrdinalIgnoreCase) &&
                    !pstrValue.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    blnIsValidType = false;
                }
            }
            else if (penmApplicationSettingDataType == ApplicationSettingDataType.Integer)
            {
                try
                {
                    // "" and "12.5" throw FormatException and a value above int.MaxValue throws
                    // OverflowException, all caught as invalid; a null string converts to 0 and
                    // passes.
                    Convert.ToInt32(pstrValue);
                }
                catch
                {
                    blnIsValidType = false;
                }
            }
            else if (penmApplicationSettingDataType == ApplicationSettingDataType.Date)
            {
                try
                {
                    // Parsing uses the current culture, so which date formats pass depends on
                    // device settings; a null string converts to DateTime.MinValue and passes.
                    Convert.ToDateTime(pstrValue);
                }
                catch
                {
                    blnIsValidType = false;
                }
            }

            return blnIsValidType;
        }

        internal static string FromCamelCaseToSentence(string strCamelCaseText)
        {
            if (string.IsNullOrEmpty(strCamelCaseText))
            {
                return string.Empty;
            }

            var builder = new StringBuilder();

            // Starting true keeps a leading capital or digit from getting a space before it.
            bool last = true;

            for (int i = 0; i < strCamelCaseText.Length; i++)
            {
                var current = char.IsUpper(strCamelCaseText[i]) || char.IsDigit(strCamelCaseText[i]);

                // Tracing "myValue2X" gives "my Value 2X": V and 2 follow lowercase letters, while
                // X follows a digit and gets no space; a run of capitals such as "HTTPPort" stays
                // unsplit.
                if (!last && current) // if current is an upper-case letter or digit, append with a space
                {
                    builder.Append(' ');
                }

                builder.Append(strCamelCaseText[i]);

                last = current;
            }

            return builder.ToString();
        }
    }
}
