/*
 * Builds the list of editable application setting fields from a dictionary of setting models.
 * Models are ordered by display order, and each visible one gets a versioned field view that is
 * loaded, stored by setting key and added to the XAML stack layout.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingFieldViewContainerV10 : ContentView
    {
        /// <summary>
        /// Maps setting key to its field view and is rebuilt by every LoadFields call.
        /// </summary>
        public Dictionary<string, ApplicationSettingFieldViewV10> mdictApplicationSettingFields;

        public ApplicationSettingFieldViewContainerV10()
        {
            InitializeComponent();
        }

        public void LoadFields(Dictionary<string, MProApplicationSettingModelV10> pdictApplicationSettingModels, bool pblnShowLockedAppSettings)
        {
            mdictApplicationSettingFields = new Dictionary<string, ApplicationSettingFieldViewV10>();

            ApplicationSettingFieldViewV10 objField = null;

            // OrderBy is stable, so models with equal display order keep the dictionary's
            // enumeration order.
            foreach (MProApplicationSettingModelV10 i in pdictApplicationSettingModels.OrderBy(kval => kval.Value.mintDisplayOrder).Select(kval => kval.Value).ToList())
            {
                // A model with display order -1 is never shown; a locked model with order 3 is
                // shown only when pblnShowLockedAppSettings is true.
                if (((!i.mblnIsLocked) || pblnShowLockedAppSettings) && i.mintDisplayOrder >= 0)
                {
                    objField = MobileProVersionFactory.CreateVersionedObject<ApplicationSettingFieldViewV10>();

                    if (pblnShowLockedAppSettings)
                    {
                        if ((i.mstrSettingKey.Equals("MobilePro.SyncAheadInDays", StringComparison.OrdinalIgnoreCase)) || (i.mstrSettingKey.Equals("MobilePro.KeepHistoryInDays", StringComparison.OrdinalIgnoreCase)))
                        {
                            // Sets the lock flag before LoadField reads the model.
                            i.mblnIsLocked = true;
                        }
                    }

                    objField.LoadField(i);
                    // Dictionary.Add throws ArgumentException if two shown models have the same
                    // setting key.
                    mdictApplicationSettingFields.Add(i.mstrSettingKey, objField);
                    xxamFieldStackLayout.Children.Add(objField);
                }
            }
        }
    }
}
