/*
 * Shows one email address as a removable row: Initialize puts the address on the label and stores
 * it with its entry id and the owning field view, and the remove button passes this row back to
 * that owner for removal.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.EmailFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailListEntryViewV10 : ContentView
    {
        public string mstrEmailEntryGuid;
        public string mstrEmailAddress;

        EmailFormFieldViewV10 mxamEmailFormFieldViewV10;

        public EmailListEntryViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the remove button can be clicked, because the owner field stays null
        /// until then.
        /// </summary>
        public void Initialize(string pstrEmailAddress, string pstrEmailEntryGuid, EmailFormFieldViewV10 pxamEmailFormFieldViewV10)
        {
            this.xxamEmailEntryLabel.Text = pstrEmailAddress;
            this.mstrEmailAddress = pstrEmailAddress;
            this.mstrEmailEntryGuid = pstrEmailEntryGuid;
            this.mxamEmailFormFieldViewV10 = pxamEmailFormFieldViewV10;
        }

        void OnXxamRemoveEmailEntryButton_Clicked(object sender, EventArgs e)
        {
            this.mxamEmailFormFieldViewV10.RemoveEmailListEntryView(this);
        }
    }
}
