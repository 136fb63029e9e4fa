/*
 * Defines the default workflow, note and sync behaviour for a system form page, as a base class
 * that the versioned subclasses below extend one override at a time. Each method receives the
 * SystemFormPage or its models as arguments, so these classes hold no state of their own. By
 * default, expression checks and the geocode check return false, and advanced-note loading, saving
 * and on-demand syncing do nothing. Only the parent link check and the deleted-record exception do
 * real work here.
 */
using Ralrivel.MobilePro.Data.Application.NoteDetail;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.AdvancedNotesFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV10
    {
        /// <summary>
        /// Without a workflow expression to evaluate, forms treat the workflow condition as false
        /// until SystemFormPageV13 overrides this.
        /// </summary>
        public virtual bool EvalWorkflowExpression(SystemFormPage pxamSystemFormPage)
        {
            return false;
        }

        /// <summary>
        /// Defaults to false; SystemFormPageV16 evaluates the update expression on V16 workflow
        /// action models.
        /// </summary>
        public virtual bool EvalWorkflowActionUpdateExpression(SystemFormPage pxamSystemFormPage, WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            return false;
        }

        /// <summary>
        /// Does nothing here, so advanced note fields get no note record until SystemFormPageV21
        /// overrides this.
        /// </summary>
        public virtual void LoadAdvancedNoteFormFieldViews(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, Dictionary<string, FormFieldViewV10> pdicFormFieldViewV10s, SystemFormPage pxamSystemFormPage, bool pblnLoadDataIntoModifiedFormFields)
        {
        }

        /// <summary>
        /// Does nothing here; SystemFormPageV21 writes modified notes to the NoteDetail table
        /// inside the caller's transaction.
        /// </summary>
        public virtual void SaveAdvancedNoteFormFieldViews(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, Dictionary<string, FormFieldViewV10> pdicFormFieldViewV10s, SystemFormPage pxamSystemFormPage)
        {
        }

        /// <summary>
        /// Geocoding stays off unless SystemFormPageV22 reads the flag from a V22 action model.
        /// </summary>
        public virtual bool IsWorkflowGeocodeEnabled(WorkflowActionModelV10 pfptWorkflowActionModelV10)
        {
            return false;
        }

        public virtual bool IsParentLinkFieldValid(FormModelV10 psqlFormModelV10, CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            // Compares without regard to case, so "ParentID" and "parentid" match; a null
            // mstrLinkField on the form model throws instead of returning false. SystemFormPageV23
            // replaces this check with true.
            return psqlFormModelV10.mstrLinkField.Equals(pfptCenterPageConfigV10.LinkField, StringComparison.OrdinalIgnoreCase);
        }

        public virtual MobileProException GetRecordDeletedException(string pstrRecordDeletedMessage, FormModelV10 psqlFormModelV10, CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            // Builds the message from the center page config, e.g. Title "Order" and ID "42" give
            // "Order - 42 has been removed from this device. Closing form now.", with Info
            // severity and a Sqlite status type.
            return new MobileProException($"{pfptCenterPageConfigV10.Title} - {pfptCenterPageConfigV10.ID} has been removed from this device. Closing form now.",

                        ErrorSeverity.Info, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
        }

        /// <summary>
        /// Finishes at once without syncing anything; SystemFormPageV25 does the actual sync.
        /// </summary>
        public virtual async Task SyncOnDemandRecords(Dictionary<string, PendingOnDemandRecordData> mdicPendingOnDemandLookupRecords)
        {

        }
    }
}
