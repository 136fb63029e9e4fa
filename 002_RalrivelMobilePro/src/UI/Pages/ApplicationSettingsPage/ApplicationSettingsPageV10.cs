/*
 * Shows the stored application settings on a page, lets the user edit them and saves them on
 * close. LoadPage fetches every setting from SQLite into mdictApplicationSettingModels and builds
 * a field container over that dictionary. The close handler relies on LoadPage having run first:
 * it copies field values back into the same model objects, asks for confirmation of risky changes,
 * writes each setting and then pops the page. A changed setting may trigger side effects: a new
 * Project Sync Level clears the Project and ProjectTask tables, and a changed value reinitializes
 * calendar integration.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsPageV10 : CenterPageV10
    {
        //**********************************************************************
        //* Member Variables
        //**********************************************************************
        private Dictionary<String, MProApplicationSettingModelV10> mdictApplicationSettingModels;

        /// <summary>
        /// Built in LoadUI; its mdictApplicationSettingFields is looked up with the same keys as
        /// mdictApplicationSettingModels when values are read back.
        /// </summary>
        private ApplicationSettingFieldViewContainerV10 mfptApplicationSettingFieldViewContainerV10;

        //**********************************************************************
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ApplicationSettingsPageV10()
        {
            InitializeComponent();

            // The null-conditional call skips screen logging when no analytics service is set.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Settings");
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// StartUIEvent gates re-entry, and EndUIEvent runs in finally only when that gate was
        /// passed. If the user cancels a warning, or saving throws, the page stays open with the
        /// edited values already copied into the models.
        /// </summary>
        private async void OnXxamSettingsCloseButton_Clicked(object sender, System.EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    GetValuesFromUI();

                    // Saving and navigation happen only when every warning shown was accepted.
                    if (await DisplayAppSettingSaveWarnings())
                    {
                        SavePageData();

                        await Navigation.PopAsync();
                    }
                }
                catch (Exception exception)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                        "Error when saving settings.",
                        exception,
                        StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Returns false as soon as the user cancels a warning; the second warning can only appear
        /// when the first was accepted or not shown.
        /// </summary>
        private async Task<bool> DisplayAppSettingSaveWarnings()
        {
            MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory
                .CreateVersionedObject<MProApplicationSettingStoreV10>();

            Boolean blnDisplayWarning;
            Boolean blnContinue = true;

            // The value is trimmed and compared ignoring case, so a stored " verbose " also
            // triggers the warning.
            blnDisplayWarning =
                mdictApplicationSettingModels.ContainsKey("MobilePro.ErrorLoggingErrorSeverity") &&
                mdictApplicationSettingModels["MobilePro.ErrorLoggingErrorSeverity"].mstrValue.Trim().Equals(ErrorSeverity.Verbose.ToString(), StringComparison.OrdinalIgnoreCase);

            if (blnDisplayWarning)
            {
                blnContinue = await DisplayAlert("Warning!",
                    $@"Verbose error logging should only be used while troubleshooting as it consumes significant phone storage capacity",
                    "Continue",
                    "Cancel");
            }

            // Sync level counts as changed by an ordinal string comparison against the value
            // loaded from the database, so a case-only edit also shows this warning.
            blnDisplayWarning = blnContinue &&
                (
                    (
                        mdictApplicationSettingModels.ContainsKey(sqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting) &&
                        mdictApplicationSettingModels[sqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting].mstrValue !=
                        mdictApplicationSettingModels[sqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting].mstrOriginalValue                        
                    )
                );

            if (blnDisplayWarning)
            {
                blnContinue = await DisplayAlert("Warning!",
                    $@"Changing the Project Sync Level will clear all Project related data on the device. A sync is required to get updated Project data.",
                    "Continue",
                    "Cancel");
            }

            return blnContinue;
        }


        /// <summary>
        /// Each setting is written in its own transaction, so an exception on one setting leaves
        /// earlier settings committed and later ones unsaved, and skips their change handling.
        /// </summary>
        private void SavePageData()
        {
            MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10;
            MobileProSqliteTransactionV10 sqlSqliteTransactionV10 = null;

            sqlApplicationSettingStoreV10 = MobileProVersionFactory
                .CreateVersionedObject<MProApplicationSettingStoreV10>();

            foreach (MProApplicationSettingModelV10 model in
                mdictApplicationSettingModels.Values)
            {
                try
                {
                    sqlSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                    sqlApplicationSettingStoreV10.InsertOrReplace(sqlSqliteTransactionV10, model);

                    sqlSqliteTransactionV10.CommitSqliteTransaction();
                }
                finally
                {
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlSqliteTransactionV10);
                }

                // This check is case-sensitive, so a change from "Low" to "low" reaches
                // OnAppSettingChanged, where the case-insensitive test then skips the calendar
                // step.
                if (!model.mstrValue.Equals(model.mstrOriginalValue))
                {
                    OnAppSettingChanged(model.mstrSettingKey,
                        model.mstrOriginalValue,
                        model.mstrValue);
                }
            }
        }

        /// <summary>
        /// The two checks are independent: a sync level change resets project data and, unless only
        /// letter case differs, also reinitializes calendar integration.
        /// </summary>
        private void OnAppSettingChanged(String pstrAppSettingName, String pstrOldValue, String pstrNewValue)
        {
            MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory
                .CreateVersionedObject<MProApplicationSettingStoreV10>();

            if (pstrAppSettingName.Equals(sqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting,
                StringComparison.CurrentCultureIgnoreCase))
            {
                ResetProjectTableData();
            }

            if (!pstrOldValue.Equals(pstrNewValue, StringComparison.CurrentCultureIgnoreCase))
            {
                MobileProApp.Instance.CalendarIntegrationManagerV10.Initialize();
            }
        }

        /// <summary>
        /// Both tables are reset in one transaction, so a failure part-way leaves neither the sync
        /// dates nor the deletes committed.
        /// </summary>
        private void ResetProjectTableData()
        {
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10;
            MobileProSqliteTransactionV10 sqlSqliteTransactionV10 = null;

            MobileDBSchemaStoreV10 _MobileDBSchemaStoreV10 = MobileProVersionFactory
                .CreateVersionedObject<MobileDBSchemaStoreV10>();

            try
            {
                sqlSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                //Set the last sync date to the min 
                sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10("Project", sqlSqliteTransactionV10);
                // The schema row's last sync date is set to the minimum SQL date constant before
                // the rows are deleted.
                sqlMobileDBSchemaModelV10.mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                _MobileDBSchemaStoreV10.InsertOrReplace(sqlSqliteTransactionV10, sqlMobileDBSchemaModelV10);                
                sqlSqliteTransactionV10.Execute("DELETE FROM Project");

                sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10("ProjectTask", sqlSqliteTransactionV10);
                sqlMobileDBSchemaModelV10.mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                _MobileDBSchemaStoreV10.InsertOrReplace(sqlSqliteTransactionV10, sqlMobileDBSchemaModelV10);                
                sqlSqliteTransactionV10.Execute("DELETE FROM ProjectTask");

                sqlSqliteTransactionV10.CommitSqliteTransaction();
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlSqliteTransactionV10);
            }          

            // Sent only after the transaction block completes without an exception, so listeners
            // are notified after the deletes are committed.
            MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                new SqliteStoreSqliteDBDataUpdateEvent("Project", null));
        }

        /// <summary>
        /// LoadData must run before LoadUI because LoadUI builds fields from the dictionary;
        /// calling LoadPage again replaces both the models and the view.
        /// </summary>
        public void LoadPage()
        {
            LoadData();
            LoadUI();
        }

        private void LoadData()
        {
            MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory
                .CreateVersionedObject<MProApplicationSettingStoreV10>();

            MobileProSqliteConnectionV10 sqlSqliteConnectionV10 = null;
            try
            {
                sqlSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // The fetched dictionary replaces any earlier one, and the connection is disposed
                // in finally even when the fetch throws.
                mdictApplicationSettingModels = sqlApplicationSettingStoreV10
                    .FetchAll(sqlSqliteConnectionV10);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlSqliteConnectionV10);
            }
        }

        private void LoadUI()
        {
            // A new container is created on each load rather than reusing the previous one.
            mfptApplicationSettingFieldViewContainerV10 = new ApplicationSettingFieldViewContainerV10();
            mfptApplicationSettingFieldViewContainerV10.LoadFields(mdictApplicationSettingModels, true);
            // Replaces whatever content the scroll view held before.
            xxamApplicationSettingsScrollView.Content = mfptApplicationSettingFieldViewContainerV10;
        }
        /// <summary>
        /// Models without a matching field keep their loaded values, yet SavePageData still writes
        /// them back.
        /// </summary>
        private void GetValuesFromUI()
        {
            foreach (KeyValuePair<String, MProApplicationSettingModelV10> keyValuePair in mdictApplicationSettingModels)
            {
                if (mfptApplicationSettingFieldViewContainerV10.mdictApplicationSettingFields
                    .ContainsKey(keyValuePair.Key))
                {
                    mfptApplicationSettingFieldViewContainerV10.mdictApplicationSettingFields[keyValuePair.Key]
                        .GetFieldValues(keyValuePair.Value);
                }
            }
        }        
    }
}
