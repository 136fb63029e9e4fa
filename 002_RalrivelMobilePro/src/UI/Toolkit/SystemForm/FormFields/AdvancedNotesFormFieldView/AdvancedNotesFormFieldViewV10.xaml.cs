/*
 * Shows two notes for a form field: an existing note and a new note. The existing note is
 * read-only, and the new note's text lives in the "Note" column of a dynamic table record. Tapping
 * either label builds a notes editor view, places it in the active system form page's overlay and
 * caches which note was opened. On OK, only a changed new note is written back to the label and
 * record, and a value-changed notification is raised. Both OK and Cancel hide the overlay and
 * reset the cached note type. Emptiness and modification are read from the record's Note value,
 * and read-only mode hides the new-note frame.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.NotesFormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Data.DynamicTable;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.AdvancedNotesFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedNotesFormFieldViewV10 : FormFields.FormFieldView.FormFieldViewV10
    {
        /// <summary>
        /// Replaced by a fresh instance on every OpenNotesEditor call; the OK handler looks up its
        /// editor on whichever instance was opened last.
        /// </summary>
        private NotesFormFieldExpandedViewV10 mxamNotesFormFieldExpandedViewV10;

        /// <summary>
        /// Backing record for the new note; while it is null the new-note text exists only in its
        /// label.
        /// </summary>
        private DynamicTableRecordV10 msqlNewNoteDynamicTableRecordV10;

        /// <summary>
        /// Set by OpenNotesEditor and put back to NONE in the finally blocks of both overlay
        /// buttons, so an OK press with NONE cached saves nothing.
        /// </summary>
        private ADVANCEDNOTETEXTTYPE menmAdvancedNoteTextType = ADVANCEDNOTETEXTTYPE.NONE;

        /// <summary>
        /// Column key read and written in the new-note record by every member that touches it.
        /// </summary>
        public const string cstrNoteDetailNewNoteFieldName = "Note";

        public AdvancedNotesFormFieldViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base initialization runs first so the form model is stored before the caption is
        /// copied from its label.
        /// </summary>
        public override void Initialize(SystemFormPage pxamSystemFormPage,
            FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);

            xxamLabelFormFieldViewV10.Label = psqlFormFieldModelV10.mstrLabel;
        }

        protected override string DisplayValueString
        {
            get { return xxamFormFieldValueLabel.Text; }

            // Change events are switched off only around the label write, so setting the display
            // text from code is kept apart from user edits.
            set
            {
                FieldValueChangeEventIsDisabled = true;

                xxamFormFieldValueLabel.Text = value;

                FieldValueChangeEventIsDisabled = false;
            }
        }

        public DynamicTableRecordV10 NewNoteDynamicTableRecordV10
        {
            get { return msqlNewNoteDynamicTableRecordV10; }

            // Routes through NewNoteDisplayValueString, so the label and the record's Note value
            // stay in step; a null record shows an empty label.
            set
            {
                msqlNewNoteDynamicTableRecordV10 = value;

                if ( msqlNewNoteDynamicTableRecordV10 != null
                  && msqlNewNoteDynamicTableRecordV10.ContainsKey(cstrNoteDetailNewNoteFieldName))
                {
                    NewNoteDisplayValueString = msqlNewNoteDynamicTableRecordV10[cstrNoteDetailNewNoteFieldName].ValueString;
                }
                else
                {
                    NewNoteDisplayValueString = "";
                }
            }
        }

        /// <summary>
        /// Validity is read from whether the error layout is visible, not from the base; the setter
        /// still forwards to the base.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return !xxamFormFieldErrorStackLayout.IsVisible;
            }

            set
            {
                base.IsValid = value;
            }
        }

        /// <summary>
        /// Empty when there is no record or the Note value is null, empty or whitespace, so a note
        /// of only spaces counts as empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return
                    (  null == msqlNewNoteDynamicTableRecordV10
                   || string.IsNullOrWhiteSpace(msqlNewNoteDynamicTableRecordV10[cstrNoteDetailNewNoteFieldName].ValueString));
            }
        }

        /// <summary>
        /// Never reports a change without a record; otherwise it defers to the Note value's own
        /// modified state.
        /// </summary>
        public override bool IsModified
        {
            get
            {
                return
                    (  null != msqlNewNoteDynamicTableRecordV10
                    && msqlNewNoteDynamicTableRecordV10[cstrNoteDetailNewNoteFieldName].IsModified());
            }
        }

        public string NewNoteDisplayValueString
        {
            get { return xxamFormFieldNewNoteValueLabel.Text; }

            // Writes the label first, then mirrors the same text into the record when one is
            // attached.
            set
            {
                xxamFormFieldNewNoteValueLabel.Text = value;

                if (null != msqlNewNoteDynamicTableRecordV10)
                {
                    msqlNewNoteDynamicTableRecordV10[cstrNoteDetailNewNoteFieldName].ValueString = value;
                }
            }
        }

        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }

            // Only the new-note frame is toggled; the existing note label stays visible in both
            // modes.
            set
            {
                base.IsReadOnly = value;

                if (IsReadOnly)
                {
                    xxamNewNoteValueFrame.IsVisible = false;
                }
                else
                {
                    xxamNewNoteValueFrame.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Saves the editor text back only for a new note, on a form that is not read-only; the
        /// overlay is closed in every case.
        /// </summary>
        public async void OnXxamNotesExpandedViewOKButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsReadOnly)
                {
                    switch (menmAdvancedNoteTextType)
                    {
                        // The existing note is opened read-only in OpenNotesEditor, so there is
                        // nothing to save.
                        case ADVANCEDNOTETEXTTYPE.EXISTING_NOTE:
                           // System form does not allow editing existimg note.
                              break;

                        case ADVANCEDNOTETEXTTYPE.NEW_NOTE:
                            Editor peditorXxamNotesExpandedViewEditor = mxamNotesFormFieldExpandedViewV10.FindByName<Editor>("xxamNotesExpandedViewEditor");

                            if (null != peditorXxamNotesExpandedViewEditor)
                            {
                                if (NewNoteDynamicTableRecordV10 != null)
                                {
                                    // Saves and notifies only on a real change: stored "abc" with
                                    // editor "abc" does nothing. Whitespace-only editor text is
                                    // stored as null.
                                    if (NewNoteDynamicTableRecordV10[cstrNoteDetailNewNoteFieldName].ValueString != peditorXxamNotesExpandedViewEditor.Text)
                                    {
                                        NewNoteDisplayValueString = !string.IsNullOrWhiteSpace(peditorXxamNotesExpandedViewEditor.Text) ? peditorXxamNotesExpandedViewEditor.Text : null;

                                        // Fire the Value changed event if the Default Value has changed.
                                        FieldValueChanged();
                                    }
                                }
                            }
                            break;
                    }
                }

                // Reached even when nothing was saved, so OK always closes the overlay unless
                // hiding it throws.
                await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Closing Notes Viewer", ex);
            }
            finally
            {
                // Reset the Note Type to None
                menmAdvancedNoteTextType = ADVANCEDNOTETEXTTYPE.NONE;
            }
        }

        /// <summary>
        /// Discards whatever was typed; the label and record are left untouched.
        /// </summary>
        public async void OnXxamNotesExpandedViewCancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Closing Notes Viewer", ex);
            }
            finally
            {
                // Reset the Note Type to None
                menmAdvancedNoteTextType = ADVANCEDNOTETEXTTYPE.NONE;
            }
        }

        /// <summary>
        /// EndUIEvent runs in the finally block whether or not StartUIEvent returned true.
        /// </summary>
        private async void OnXxamFieldValueLabel_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (MobileProApp.Instance.StartUIEvent())
                {
                    await OpenNotesEditor(ADVANCEDNOTETEXTTYPE.EXISTING_NOTE);
                }
            }
            finally
            {
                MobileProApp.Instance.EndUIEvent();
            }
        }

        /// <summary>
        /// Shared by both tap handlers; the note type decides which text is shown, whether the
        /// editor is read-only, and the title.
        /// </summary>
        private async Task OpenNotesEditor(ADVANCEDNOTETEXTTYPE penmAdvanceNoteTextType)
        {
            try
            {
                // Cache the Note Type so it's know after the Controls hide
                menmAdvancedNoteTextType = penmAdvanceNoteTextType;

                StackLayout xamSystemFormOverlayStackLayout = ActiveSystemFormPageV10.FindByName<StackLayout>("xxamSystemFormOverlayStackLayout");
                Label xamSystemFormOverlayTitleLabel = ActiveSystemFormPageV10.FindByName<Label>("xxamOverlayTitleLabel");

                // The existing note passes the read-only main label text with read-only set; the
                // new note passes its editable text.
                mxamNotesFormFieldExpandedViewV10 = MobileProVersionFactory.CreateVersionedObject<NotesFormFieldExpandedViewV10>();

                // Pass the Value and the ValueIsReadonly Values
                // Readonly when it is an existing note
                mxamNotesFormFieldExpandedViewV10.Initialize((ADVANCEDNOTETEXTTYPE.EXISTING_NOTE == penmAdvanceNoteTextType ? xxamFormFieldValueLabel.Text : NewNoteDisplayValueString), this, (ADVANCEDNOTETEXTTYPE.EXISTING_NOTE == penmAdvanceNoteTextType));

                // Clearing first leaves this editor as the only child of the shared overlay.
                xamSystemFormOverlayStackLayout.Children.Clear();
                xamSystemFormOverlayStackLayout.Children.Add(mxamNotesFormFieldExpandedViewV10);

                Editor peditorXxamNotesExpandedViewEditor = mxamNotesFormFieldExpandedViewV10.FindByName<Editor>("xxamNotesExpandedViewEditor");

                Button xxamNotesExpandedViewOKButton = mxamNotesFormFieldExpandedViewV10.FindByName<Button>("xxamNotesExpandedViewOKButton");

                // The overlay is shown before the title is set. An existing note uses the bare
                // label, while a new note with label "Comments" gets "Add Comments".
                await ActiveSystemFormPageV10.ToggleOverlayVisibility(true);

                // Set the Title (Add if not readonly)
                xamSystemFormOverlayTitleLabel.Text = (ADVANCEDNOTETEXTTYPE.EXISTING_NOTE == penmAdvanceNoteTextType ? "" : "Add ") + msqlFormFieldModelV10.mstrLabel;

                // Set focus on the the OK Button
                xxamNotesExpandedViewOKButton.Focus();
            }
            catch (Exception ex)
            {
                // Failures are reported rather than rethrown; the cached note type is not reset
                // here.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Notes Viewer", ex);
            }
        }

        /// <summary>
        /// EndUIEvent is called only when StartUIEvent returned true, and then even if opening the
        /// editor fails.
        /// </summary>
        private async void OnXxamFieldNewNoteValueLabel_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    await OpenNotesEditor(ADVANCEDNOTETEXTTYPE.NEW_NOTE);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
