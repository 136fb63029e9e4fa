/*
 * Builds the content of one form tab. It picks out the sections that belong to the tab and loads
 * each one into a new section view. Sections that load and are not hidden go into the tab's flex
 * layout. The field models and field-view dictionary go unchanged to every section.
 */
using System.Collections.Generic;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.FormSection;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormSectionView;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormTabViewV10 : ContentView
    {
        public FormTabModelV10 msqlFormTabModelV10;

        public bool mblnIsTabLoaded;

        public FormTabViewV10()
        {
            InitializeComponent();
        }

        public bool LoadFormTabView(SystemFormPage pxamSystemFormPage, FormTabModelV10 psqlFormTabModelV10, List<FormSectionModelV10> plstFormSectionModelV10s, List<FormFieldModelV10> plstFormFieldModelV10s, Dictionary<string, FormFieldViewV10> pdicFormFieldViews)
        {
            // Sections are matched to this tab by GUID. If none match, the loop is skipped and the
            // method returns false.
            List<FormSectionModelV10> lstFormSectionModelV10s = plstFormSectionModelV10s.FindAll(lsqlFormSectionModelV10 => lsqlFormSectionModelV10.mguidFormTabID == psqlFormTabModelV10.mguidID);
            FormSectionViewV10 lxamFormSectionView;
            bool lblnReturnValue = false;
            // This is set before any section loads and whatever the outcome, so the tab counts as
            // loaded even when every section fails.
            mblnIsTabLoaded = true;

            foreach (FormSectionModelV10 lsqlFormSectionModelV10 in lstFormSectionModelV10s)
            {
                lxamFormSectionView = MobileProVersionFactory.CreateVersionedObject<FormSectionViewV10>();

                if (lxamFormSectionView.LoadFormSectionView(pxamSystemFormPage, lsqlFormSectionModelV10, plstFormFieldModelV10s, pdicFormFieldViews))
                {
                    // A hidden section that loads still counts toward the return value but is not
                    // added to the layout.
                    if(!lsqlFormSectionModelV10.mblnHidden)
                    {
                        xxamFormSectionsContainerFlexLayout.Children.Add(lxamFormSectionView);
                    }

                    lblnReturnValue = true;
                }
            }

            // Returns true if any section loaded. For example, a failed section plus a loaded
            // hidden one returns true with nothing shown.
            return lblnReturnValue;
        }
    }
}
