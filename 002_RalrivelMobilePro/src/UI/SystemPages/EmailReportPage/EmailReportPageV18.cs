/*
 * Email-report form page used for workflow transitions. On load it fills the email subject and
 * body from the workflow action's email template. It can also fill the recipient list from
 * notification recipients linked to the form's address. On save it copies the report name and each
 * email field's recipients, subject and body into extra record entries that are not stored in
 * SQLite. LoadPageData runs the base load first and then edits field values. SavePageData adds its
 * entries before calling the base save, and email fields are paired with their subject and body
 * fields by a shared name prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.EmailFormFieldView;
using Ralrivel.MobilePro.Data.System.WorkflowAction;

namespace Ralrivel.MobilePro.UI.SystemPages.EmailReportPage
{
    internal class EmailReportPageV18 : SystemFormPage
    {
        public EmailReportPageV18() : base()
        {

        }

        /// <summary>
        /// When a transaction is given, it is passed to the base load and reused as the connection
        /// here, and the caller keeps ownership of it.
        /// </summary>
        public async override Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10,
            string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true,
            bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            string strAutoPopulateFieldName = null;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 sqlEmailTemplateDynamicTableRecordV10 = null;

            await base.LoadPageData(pfptCenterPageConfigV10,
                pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

            // Acts only when loading into modified fields, in TRANSITION mode, with a
            // WorkflowActionModelV18. Otherwise the base load's result is left as it is.
            if (pblnLoadDataIntoModifiedFormFields && mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowActionModelV10 is WorkflowActionModelV18)
            {
                try
                {
                    // A supplied transaction is used in place of opening a connection; the finally
                    // block releases the connection only when this method opened it.
                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

                    var sqlEmailWorkflowActionModelV18 = (WorkflowActionModelV18)mfptCenterPageConfigV10.msqlWorkflowActionModelV10;

                    // A template id of zero or less means no template, so the subject and body
                    // fields keep their loaded values.
                    if (sqlEmailWorkflowActionModelV18.mintEmailTemplate > 0)
                    {
                        sqlEmailTemplateDynamicTableRecordV10 = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "EmailTemplate",
                            sqlEmailWorkflowActionModelV18.mintEmailTemplate);
                    }

                    // The break further down ends the loop at the first email field that has a
                    // form field model, so only that field's subject, body and recipients are
                    // filled here.
                    foreach (var xamFormFieldViewV10 in mdicFormFieldViewV10s.Values)
                    {
                        if (xamFormFieldViewV10.msqlFormFieldModelV10 != null)
                        {
                            if (xamFormFieldViewV10 is EmailFormFieldViewV10 xamEmailFormFieldViewV10)
                            {
                                // The prefix is lower-cased with "emailrecipients" removed. For
                                // example, "IncidentEmailRecipients" gives "incident", and the
                                // page then looks for "incidentemailsubject" and
                                // "incidentemailbody".
                                var strRecipientEntityablePrefix = xamEmailFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName.ToLower().Replace("emailrecipients", "");

                                if (sqlEmailTemplateDynamicTableRecordV10 != null)
                                {
                                    // Subject and body are set only when the matching field
                                    // exists. The template text is passed with the page's field
                                    // record through ReplaceParameters before it is assigned.
                                    if (FormFieldExists(strRecipientEntityablePrefix + "emailsubject"))
                                        GetFormFieldView(strRecipientEntityablePrefix + "emailsubject").Value =
                                            ReplaceParameters(sqlEmailTemplateDynamicTableRecordV10["Subject"].ValueString, DynamicTableFieldRecordV10);
                                    if (FormFieldExists(strRecipientEntityablePrefix + "emailbody"))
                                        GetFormFieldView(strRecipientEntityablePrefix + "emailbody").Value =
                                            ReplaceParameters(sqlEmailTemplateDynamicTableRecordV10["Body"].ValueString, DynamicTableFieldRecordV10);
                                }

                                // All three entity names choose the same column,
                                // IncidentAutoRecipient. Any other entity leaves the name null and
                                // skips the recipient autofill.
                                switch (msqlMobileDBSchemaModelV10.mstrEntity.ToLower())
                                {
                                    case "incident":
                                        strAutoPopulateFieldName = "IncidentAutoRecipient";
                                        break;
                                    case "incident task":
                                        strAutoPopulateFieldName = "IncidentAutoRecipient";
                                        break;
                                    case "project task":
                                        strAutoPopulateFieldName = "IncidentAutoRecipient";
                                        break;

                                       
                                }

                                // Autofill also needs DatabaseColumnExists to report an AddressID
                                // column and the form to hold a non-null AddressID value.
                                if (strAutoPopulateFieldName != null && DatabaseColumnExists(sqlMobileProSqliteConnectionV10, "AddressID"))
                                {
                                    var fptAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");

                                    if (fptAddressIDFormFieldViewV10 != null && fptAddressIDFormFieldViewV10.Value != null)
                                    {
                                        // Autofill Recipients using Address
                                        var sqlNotificationRecipientDynamicTableRecordsV10 = sqlDynamicTableStoreV10.FetchMultiple(sqlMobileProSqliteConnectionV10,
                                            "NotificationRecipient", new List<string>() { "UserEmail" },
                                            strAutoPopulateFieldName + " = @AutoRecipient and LinkValue = @AddressID and Entity = 'Address'", new object[] { 1, fptAddressIDFormFieldViewV10.Value },
                                            "EmailAddress ASC");

                                        // Recipients are selected where the chosen column equals
                                        // 1, LinkValue equals the address and Entity is 'Address',
                                        // ordered by EmailAddress. Their UserEmail values are
                                        // joined with semicolons: records A, B and C give "A;B;C".
                                        // With no records the result is an empty string, which
                                        // still replaces the field's value.
                                        var sqlRecipientsStringBuilder = new StringBuilder();

                                        foreach (var sqlNotificationRecipientDynamicTableRecordV10 in sqlNotificationRecipientDynamicTableRecordsV10)
                                        {
                                            // A separator goes before every entry except the
                                            // first, so the result has no leading or trailing
                                            // semicolon.
                                            if (sqlRecipientsStringBuilder.Length > 0)
                                            {
                                                sqlRecipientsStringBuilder.Append(';');
                                            }

                                            sqlRecipientsStringBuilder.Append(sqlNotificationRecipientDynamicTableRecordV10["UserEmail"].ValueString);
                                        }

                                        xamEmailFormFieldViewV10.Value = sqlRecipientsStringBuilder.ToString();
                                    }
                                }

                                break;
                            }
                        }
                    }

                }
                finally
                {
                    // Only a connection opened by this method is released; a caller's transaction
                    // is left for the caller to finish.
                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                }

            }

        }

        /// <summary>
        /// In TRANSITION mode, with a V18 action that names a report, the report name is stored in
        /// a Signature_ReportName entry that is not written to SQLite. In every other case that
        /// entry is left untouched.
        /// </summary>
        protected override Task SavePageData()
        {

            if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowActionModelV10 != null)
            {
                var fptFormReportWorkflowActionModelV18 = mfptCenterPageConfigV10.msqlWorkflowActionModelV10 as WorkflowActionModelV18;

                if (fptFormReportWorkflowActionModelV18 != null && !string.IsNullOrWhiteSpace(fptFormReportWorkflowActionModelV18.mstrReportName))
                {
                    // The entry is created once and reused, so repeated saves only update its
                    // value.
                    if (!DynamicTableFieldRecordV10.ContainsKey("Signature_ReportName"))
                    {
                        var sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                        sqlDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                        DynamicTableFieldRecordV10.Add("Signature_ReportName", sqlDynamicTableFieldV10);
                    }

                    DynamicTableFieldRecordV10["Signature_ReportName"].Value = fptFormReportWorkflowActionModelV18.mstrReportName;
                }
            }

            // The email entries are added before base.SavePageData, so they are already in the
            // record when the base save runs.
            AddEmailReportInboundFields();


            return base.SavePageData();
        }

        /// <summary>
        /// For each email field, this adds extra values named
        /// FENREBEX_EMAIL_&lt;prefix&gt;_Recipients, _Subject and _Body that are not saved to SQLite.
        /// Unlike the load step, it handles every email field.
        /// </summary>
        private void AddEmailReportInboundFields()
        {

            foreach (var fptFormFieldViewV10 in mdicFormFieldViewV10s.Values)
            {
                if (fptFormFieldViewV10.msqlFormFieldModelV10 != null)
                {
                    if (fptFormFieldViewV10 is EmailFormFieldViewV10 fptEmailFormFieldViewV10)
                    {
                        var strRecipientEntityablePrefix = fptEmailFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName;
                        // The last 15 characters are removed and the original case is kept. For
                        // example, "IncidentEmailRecipients" gives "Incident", so the key is
                        // "FENREBEX_EMAIL_Incident_Recipients". The name must be at least 15
                        // characters long, or Substring throws.
                        strRecipientEntityablePrefix = strRecipientEntityablePrefix.Substring(0, strRecipientEntityablePrefix.Length - ("EmailRecipients").Length);

                        // Each of the three entries follows the same pattern: it is created once
                        // with mblnSaveToSqliteDB false, then its value is assigned on every save.
                        if (!DynamicTableFieldRecordV10.ContainsKey("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Recipients"))
                        {
                            var sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                            sqlDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                            DynamicTableFieldRecordV10.Add("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Recipients", sqlDynamicTableFieldV10);
                        }

                        // Recipients are always copied. Subject and body are copied only when a
                        // field named prefix + "emailsubject" or prefix + "emailbody" exists. Here
                        // the prefix keeps its original case, for example "Incidentemailsubject",
                        // unlike the lower-cased prefix used on load.
                        DynamicTableFieldRecordV10["FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Recipients"].Value = fptEmailFormFieldViewV10.Value;

                        if (FormFieldExists((strRecipientEntityablePrefix + "emailsubject")))
                        {

                            var fptEmailSubjectFormFieldViewV10 = GetFormFieldView((strRecipientEntityablePrefix + "emailsubject"));

                            if (!DynamicTableFieldRecordV10.ContainsKey("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Subject"))
                            {
                                var sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                                sqlDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                                DynamicTableFieldRecordV10.Add("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Subject", sqlDynamicTableFieldV10);
                            }

                            DynamicTableFieldRecordV10["FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Subject"].Value = fptEmailSubjectFormFieldViewV10.Value;
                        }


                        if (FormFieldExists((strRecipientEntityablePrefix + "emailbody")))
                        {
                            var fptEmailBodyFormFieldViewV10 = GetFormFieldView((strRecipientEntityablePrefix + "emailbody"));

                            if (!DynamicTableFieldRecordV10.ContainsKey("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Body"))
                            {
                                var sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                                sqlDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                                DynamicTableFieldRecordV10.Add("FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Body", sqlDynamicTableFieldV10);
                            }

                            DynamicTableFieldRecordV10["FENREBEX_EMAIL_" + strRecipientEntityablePrefix + "_Body"].Value = fptEmailBodyFormFieldViewV10.Value;
                        }

                    }

                }
            }



        }



    }
}
