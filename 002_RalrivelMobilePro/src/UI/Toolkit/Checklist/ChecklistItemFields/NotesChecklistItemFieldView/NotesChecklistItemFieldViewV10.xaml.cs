/*
 * A checklist notes field turns focus on its inline editor into a call that opens an editor
 * overlay, passing the editor's current text. The view that opens the overlay sets a flag. The
 * edited text comes back through UpdateNoteValue, which uses that flag to choose how to apply the
 * value and then clears it.
 */
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NotesChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public NotesChecklistItemFieldViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Work runs only when StartUIEvent returns true, and the finally block always pairs it
        /// with EndUIEvent.
        /// </summary>
        protected override async void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    this.SetSelectedItemFromTemplatedView();

                    xxamNotesItemEditor.Unfocus();
                    // The overlay is opened on the view held as BindingContext, and only when that
                    // object is a NotesChecklistItemFieldViewV10.
                    if (BindingContext is NotesChecklistItemFieldViewV10 notesChecklistItemFieldViewV10)
                    {
                        await notesChecklistItemFieldViewV10.ShowEditorOverlay(xxamNotesItemEditor.Text);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to select item.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }


        /// <summary>
        /// Set when an overlay opens and cleared on the next UpdateNoteValue, so a repeated focus
        /// opens no second overlay.
        /// </summary>
        bool mblnNotesEditorIsOpen;
        async Task ShowEditorOverlay(string pstrValue)
        {
            if (!mblnNotesEditorIsOpen)
            {
                mblnNotesEditorIsOpen = true;
                await mxamChecklistPageV10.ShowEditorOverlay(pstrValue, true, "", this);
            }
        }


        /// <summary>
        /// With the flag set the value goes straight to DisplayValueString; otherwise the base
        /// class handles it.
        /// </summary>
        public override void UpdateNoteValue(string pstrNotesValue)
        {
            if (mblnNotesEditorIsOpen)
                this.DisplayValueString = pstrNotesValue;

            else
                base.UpdateNoteValue(pstrNotesValue);

            mblnNotesEditorIsOpen = false;            
        }

    }
}
