/*
 * Ties advanced note fields on a form to NoteDetail records. Loading finds the NoteDetail row for
 * each note field by update table, record ID and field name, or creates a new one, and attaches it
 * to the field view. Saving later reads that attached record and writes it only if its Note value
 * changed, stamping the link columns first. So Load must run before Save, or Save finds no
 * attached record and skips the field. In both methods every error, including those raised inside
 * the loop, is wrapped in a single outer MobileProException.
 */
using Ralrivel.MobilePro.Data.Application.NoteDetail;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.AdvancedNotesFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.CenterPage;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV21 : SystemFormPageV16
    {
        public override void LoadAdvancedNoteFormFieldViews(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, Dictionary<string, FormFieldViewV10> pdicFormFieldViewV10s, SystemFormPage pxamSystemFormPage, bool pblnLoadDataIntoModifiedFormFields)
        {
            DynamicTableRecordV10 fptNoteDynamicTableRecordV10;
            // The note store and schema helper come from the version factory rather than being
            // constructed directly.
            NoteDetailStoreV21 fptNoteDetailStoreV21 = MobileProVersionFactory.CreateVersionedObject<NoteDetailStoreV21>();
            SqliteSchemaUtilV10 fptSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();


            try
            {
                foreach (FormFieldViewV10 fptFormFieldViewV10 in pdicFormFieldViewV10s.Values)
                {
                    // Only advanced note field views are handled; all other field types in the
                    // dictionary are skipped.
                    if (fptFormFieldViewV10 is AdvancedNotesFormFieldViewV10 fptAdvancedNotesFormFieldViewV10)
                    {
                        // The table check runs once per note field; a form with no note fields
                        // never checks for the table and so never throws.
                        if (fptSqliteSchemaUtilV10.TableExists(psqlMobileProSqliteConnectionV10, "NoteDetail"))
                        {
                            // A note is identified by three values: the form's update table, the
                            // center page record ID and the field's name.
                            fptNoteDynamicTableRecordV10 = fptNoteDetailStoreV21.FetchByTableNameAndLinkValue(psqlMobileProSqliteConnectionV10, pxamSystemFormPage.msqlFormModelV10.mstrUpdateTable, pxamSystemFormPage.mfptCenterPageConfigV10.ID, fptFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName);

                            if (fptNoteDynamicTableRecordV10 == null)
                            {
                                // With no stored note, a blank NoteDetail record is used, so every
                                // note field ends up with a record attached.
                                fptNoteDynamicTableRecordV10 = fptNoteDetailStoreV21.NewRecord("NoteDetail", psqlMobileProSqliteConnectionV10);
                            }


                            // If the field already has an edited note and the caller did not ask
                            // to load data into modified fields, the unsaved text is carried onto
                            // the freshly fetched record so a reload does not discard the user's
                            // edit.
                            if (!pblnLoadDataIntoModifiedFormFields && fptAdvancedNotesFormFieldViewV10.NewNoteDynamicTableRecordV10 != null)
                            {
                                if (fptAdvancedNotesFormFieldViewV10.NewNoteDynamicTableRecordV10["Note"].IsModified())
                                {
                                    // Whitespace-only text is stored as null, so a note of "   "
                                    // clears the value instead of saving blanks.
                                    fptNoteDynamicTableRecordV10["Note"].ValueString = !string.IsNullOrWhiteSpace(fptAdvancedNotesFormFieldViewV10.NewNoteDisplayValueString) ? fptAdvancedNotesFormFieldViewV10.NewNoteDisplayValueString : null;
                                }
                            }

                            // Replaces the field's record in every case; this is the record that
                            // SaveAdvancedNoteFormFieldViews later reads.
                            fptAdvancedNotesFormFieldViewV10.NewNoteDynamicTableRecordV10 = fptNoteDynamicTableRecordV10;
                        }
                        else
                        {
                            // This exception is caught by the catch below and becomes the inner
                            // exception of the general load error.
                            throw new MobileProException("Error loading Advanced Note fields. NoteDetail table does not exist.", StatusMessageType.Generic);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Error occurred while loading advanced note form fields.", e, StatusMessageType.Generic);
            }
        }

        public override void SaveAdvancedNoteFormFieldViews(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, Dictionary<string, FormFieldViewV10> pdicFormFieldViewV10s, SystemFormPage pxamSystemFormPage)
        {
            // One store instance serves every note field, and all writes go through the caller's
            // transaction.
            DynamicTableStoreV10 psqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            try
            {
                DynamicTableRecordV10 fptNoteDynamicTableRecordV10;
                foreach (FormFieldViewV10 fptFormFieldViewV10 in pdicFormFieldViewV10s.Values)
                {
                    if (fptFormFieldViewV10 is AdvancedNotesFormFieldViewV10 fptAdvancedNotesFormFieldViewV10)
                    {
                        fptNoteDynamicTableRecordV10 = fptAdvancedNotesFormFieldViewV10.NewNoteDynamicTableRecordV10;

                        // A null record means Load never attached one to this field, so nothing is
                        // written.
                        if (fptNoteDynamicTableRecordV10 != null)
                        {
                            // Unedited notes are skipped, so opening and saving a form without
                            // touching a note writes no NoteDetail row.
                            if (fptNoteDynamicTableRecordV10["Note"].IsModified())
                            {
                                // A new record has no ID yet and gets a fresh GUID string; an
                                // existing record keeps its ID, so it is updated rather than
                                // duplicated.
                                if (fptNoteDynamicTableRecordV10["ID"].Value == null)
                                {
                                    fptNoteDynamicTableRecordV10["ID"].ValueString = Guid.NewGuid().ToString();
                                }

                                // Clears mblnSyncToRalrivel on the ID field of every saved note.
                                fptNoteDynamicTableRecordV10["ID"].mblnSyncToRalrivel = false;
                                // Writes the same three link values that Load uses for lookup, so
                                // the saved note is found again on the next load.
                                fptNoteDynamicTableRecordV10["DocumentTable"].ValueString = pxamSystemFormPage.msqlFormModelV10.mstrUpdateTable;
                                fptNoteDynamicTableRecordV10["DocumentKey"].ValueString = pxamSystemFormPage.mfptCenterPageConfigV10.ID;
                                fptNoteDynamicTableRecordV10["DocumentField"].ValueString = fptAdvancedNotesFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName;
                                psqlDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, "NoteDetail", fptNoteDynamicTableRecordV10, false, null, false);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure for any field aborts the loop and surfaces as this one error, so
                // later note fields in the dictionary are not saved.
                throw new MobileProException("Error occurred while saving advanced notes fields.", e,StatusMessageType.Generic);
            }
        }
    }
}
