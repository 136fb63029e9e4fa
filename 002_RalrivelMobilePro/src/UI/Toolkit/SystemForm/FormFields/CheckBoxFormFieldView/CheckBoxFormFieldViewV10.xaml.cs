using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Data.System.FormField;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.CheckBoxFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBoxFormFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10
    {
        public CheckBoxFormFieldViewV10()
        {
            this.InitializeComponent();
            // Wired after InitializeComponent, since the checkbox exists only once the XAML has
            // been loaded.
            this.xxamFieldValueCheckBox.CheckedChanged += this.OnXxamFieldValueCheckBox_CheckBoxCheckedChanged;
        }

        public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
        }

        protected override int? DisplayValueInt
        {
            get
            {
                return this.xxamFieldValueCheckBox.IsChecked ? 1 : 0;
            }

            set
            {
                // Suppresses the CheckedChanged handler while code sets the box, so loading a
                // value is never reported as a user edit.
                FieldValueChangeEventIsDisabled = true;
                // Only 1 checks the box; null, 0 or any other number leaves it unchecked.
                this.xxamFieldValueCheckBox.IsChecked = value == 1;
                FieldValueChangeEventIsDisabled = false;
            }
        }

        private void OnXxamFieldValueCheckBox_CheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The handler runs only when StartUIEvent returns true; the finally block then always
            // pairs it with EndUIEvent, even if FieldValueChanged throws.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (!this.IsReadOnly)
                    {
                        //There are four possible scenarios here.  The last one is the one we don't want to handle.
                        //  1) Setting to checked from DB where control was unchecked
                        //  2) Setting to unchecked from DB where control was checked
                        //  3) User has changed value from the value reflected in the DB
                        //  4) User has changed value back to the value reflected in the DB.  This is the usage we want to step over.
                        //  5) So, we want to skip if the DisplayValue and the ValueInt are the same and for cases 1 and 2

                        if (!this.FieldValueChangeEventIsDisabled)
                        {
                            // Compares the box's current state (read back as 1 or 0) with the
                            // stored ValueInt, so a click that returns the box to the stored value
                            // raises no change.
                            if (this.DisplayValueInt != this.ValueInt)  //Don't handle case 5 above.
                            {
                                this.FieldValueChanged(this.Value, this.xxamFieldValueCheckBox.IsChecked ? 1 : 0);
                            }
                        }
                    }
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        //Overridding the IsReadOnly property here so that we can modify the control
        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;
                // Reads back through IsReadOnly after setting the base, so the box follows
                // whatever state the base keeps.
                this.xxamFieldValueCheckBox.IsEnabled = !this.IsReadOnly;
                this.xxamFieldValueCheckBox.BackgroundColor = Color.Transparent;
            }
        }
    }
}
