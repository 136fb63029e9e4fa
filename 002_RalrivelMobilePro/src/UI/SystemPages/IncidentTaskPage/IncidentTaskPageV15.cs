/*
 * Extends the standard form page load so that the checklist button on an incident task form is
 * shown only when the stored task already has checklist rows. After the base load, the button is
 * hidden. Outside add mode it is shown again if a count over ChecklistItem for the page's ID is
 * above zero. A transaction passed in by the caller is reused and left open. Otherwise a
 * transaction is begun here and rolled back and disposed once the count has run.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.SystemPages.IncidentTaskPage
{
    internal class IncidentTaskPageV15 : SystemFormPage
    {
        public IncidentTaskPageV15()
        {
        }

        /// <summary>
        /// Loads the page data.
        /// </summary>
        /// <param name="pfptCenterPageConfigV10">The PFPT center page configuration v10.</param>
        /// <param name="pstrSqliteDBSchemaTableName">Name of the PSTR sqlite database schema table.</param>
        /// <param name="pblnLoadDataImmediately">if set to <c>true</c> [PBLN load data immediately].</param>
        /// <param name="pblnLoadDataIntoModifiedFormFields">if set to <c>true</c> [PBLN load data into modified form fields].</param>
        /// <returns></returns>
        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // Runs before the checklist check, so anything the base load does to the button's
            // visibility is overridden by the lines below.
            await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

            var checklistFormField = GetFormFieldView("btn_checklist");

            if (checklistFormField != null)
            {
                // Hidden by default. In add mode the button therefore stays hidden, and it also
                // stays hidden if the count query below throws.
                checklistFormField.IsHidden = true;

                if (mfptCenterPageConfigV10.Mode != MODE.ADD)
                {
                    MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

                    try
                    {
                        sqlMobileProSqliteTransactionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.BeginSqliteTransaction();

                        // Example: a task with 3 ChecklistItem rows gives a count of 3, so
                        // IsHidden becomes false. With no rows the count is 0 and the button stays
                        // hidden.
                        checklistFormField.IsHidden = sqlMobileProSqliteTransactionV10.ExecuteScalar<int>("select count(*) from ChecklistItem where IncidentTaskID = @ID", mfptCenterPageConfigV10.ID) == 0;
                    }
                    finally
                    {
                        // Only a transaction begun here is rolled back and disposed, and the
                        // caller finishes its own. The rollback loses nothing because only a
                        // select ran on it.
                        if (psqlMobileProSqliteTransactionV10 == null)
                        {
                            MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                        }
                    }
                }
            }
        }
    }
}
