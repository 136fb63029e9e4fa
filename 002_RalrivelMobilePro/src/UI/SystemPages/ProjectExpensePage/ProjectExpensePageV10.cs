/*
 * Project expense form page that keeps its project link fields consistent with the incident and
 * with the page it was opened from. When the incident number changes, the project number, task
 * number and project task ID fields are cleared after the base change handling. In add mode, after
 * the base load, LoadProjectAndProjectTaskLinkValues copies these values from a parent form page
 * into fields whose stored record value is blank. It uses the caller's transaction as the
 * connection when one is given, and otherwise a connection opened and disposed here. Failures
 * during the copy are wrapped in a MobileProException.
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

namespace Ralrivel.MobilePro.UI.SystemPages.ProjectExpensePage
{
    internal class ProjectExpensePageV10 : SystemFormPage
    {
        /// <summary>
        /// Field and column names shared by the parent lookups, the column-existence checks and
        /// this page's own fields.
        /// </summary>
        private const string cstrProjectNumberFieldName = "ProjectNumber";
        private const string cstrProjectTaskNumberFieldName = "TaskNumber";
        private const string cstrProjectTaskIDFieldName = "ProjectTaskID";

        public ProjectExpensePageV10()
        {
        }

        /// <summary>
        /// Formfieldviews the value changed.
        /// </summary>
        /// <param name="pxamFormFieldViewV10">The PXAM form field view v10.</param>
        /// <param name="pfptFormFieldViewEventArgsV10">The PFPT form field view event args v10.</param>
        /// <returns></returns>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            FormFieldViewV10 fptProjectNumberView = null;
            FormFieldViewV10 fptTaskNumberView = null;
            FormFieldViewV10 fptProjectTaskIDView = null;

            // The base handler runs first, so it still sees the old project values; the clearing
            // below happens only afterwards.
            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);

            // Matches the incident field name in any letter case. Changing the incident clears all
            // three project link fields, so no project or task chosen under the earlier incident
            // stays set.
            if (pxamFormFieldViewV10.mstrFieldName.ToLower() == "incidentnumber")
            {
                fptProjectNumberView = GetFormFieldView("projectnumber");
                if (fptProjectNumberView != null)
                {
                    fptProjectNumberView.Value = null;
                }

                fptTaskNumberView = GetFormFieldView("tasknumber");
                if (fptTaskNumberView != null)
                {
                    fptTaskNumberView.Value = null;
                }

                fptProjectTaskIDView = GetFormFieldView(cstrProjectTaskIDFieldName);
                if (fptProjectTaskIDView != null)
                {
                    fptProjectTaskIDView.Value = null;
                }
            }

        }

        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

            // Link values are copied only when a new record is being added. In other modes the
            // fields keep what the base load put in them.
            if (mfptCenterPageConfigV10.Mode == MODE.ADD)
            {
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

                try
                {
                    // The caller's transaction doubles as the connection and is not disposed here.
                    // Only a connection opened on this line is disposed.
                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

                    LoadProjectAndProjectTaskLinkValues(sqlMobileProSqliteConnectionV10);

                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure during the copy in a MobileProException that names the
                    // project and task numbers, keeping the original exception as the inner
                    // exception.
                    throw new MobileProException($"Error occurred while loading Project Number and Task Number. ", ex);
                }
                finally
                {
                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                }
            }
        }

        /// <summary>
        /// Copies link values from the parent page into this record, filling each one only when
        /// this record's stored value is blank. It does nothing when there is no parent page or
        /// when the parent is not a SystemFormPage.
        /// </summary>
        private void LoadProjectAndProjectTaskLinkValues(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            if (mxamParentCenterPageV10 != null)
            {
                SystemFormPage parent = mxamParentCenterPageV10 as SystemFormPage;
                if (parent != null)
                {
                    if (string.IsNullOrWhiteSpace(DynamicTableFieldRecordV10[cstrProjectNumberFieldName].ValueString))
                    {
                        // The project number is copied only when the parent's table has a
                        // ProjectNumber column.
                        if (parent.DatabaseColumnExists(psqlMobileProSqliteConnectionV10, cstrProjectNumberFieldName))
                        {
                            GetFormFieldView(cstrProjectNumberFieldName).ValueString = parent.GetFormFieldView(cstrProjectNumberFieldName).ValueString;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(DynamicTableFieldRecordV10[cstrProjectTaskIDFieldName].ValueString))
                    {
                        // When the parent is a Project Task page, in any letter case, its own ID
                        // becomes this record's project task ID. Any other kind of parent leaves
                        // the field as it is.
                        if (string.Equals(parent.GetMobileDBSchemaEntity(), "Project Task", StringComparison.OrdinalIgnoreCase))
                        {
                            GetFormFieldView(cstrProjectTaskIDFieldName).ValueString = parent.GetFormFieldView("ID").ValueString;
                        }

                        // The task number is copied only when both this page's table and the
                        // parent's have a TaskNumber column. Because this sits inside the
                        // blank-ProjectTaskID test, a record that already has a project task ID
                        // also keeps its task number.
                        if (DatabaseColumnExists(psqlMobileProSqliteConnectionV10, cstrProjectTaskNumberFieldName))
                        {
                            if (parent.DatabaseColumnExists(psqlMobileProSqliteConnectionV10, cstrProjectTaskNumberFieldName))
                            {
                                GetFormFieldView(cstrProjectTaskNumberFieldName).ValueInt = parent.GetFormFieldView(cstrProjectTaskNumberFieldName).ValueInt;
                            }
                        }
                    }
                }
            }
        }

    }
}
