using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10 : CenterPageV10
    {
        // Private Methods

        //  Try to refresh any attachment field views to replace the old record attachments with the new item record attachments.		
        public async Task UpdateChecklistAttachments( string pstrSQLTableName, object pobjOldIDValue, object pobjNewIDValue )
        {
            try
            {
                // Only attachment records matter here; sync updates for any other table leave the
                // checklist views untouched.
                if ( pstrSQLTableName.Equals( "Attachment", StringComparison.OrdinalIgnoreCase ) )
                {
                    foreach ( ChecklistPageViewV10 finfChecklistPageView in this.mdicChecklistPageViewV10s.Values )
                    {
                        // Pages whose item views are built are searched directly; pages not yet
                        // loaded can still hold modified items in their cache, which must pick up
                        // the new ID too.
                        if ( finfChecklistPageView.mblnItemsLoaded )
                        {
                            foreach ( ChecklistItemFieldViewV10 findChecklistField in finfChecklistPageView.mlstChecklistItemFieldViewV10s )
                            {
                                // The search stops at the first field that takes the new ID, but
                                // only within this page view; every other page view is still
                                // searched.
                                if ( ProcessNewAttachmentID( findChecklistField, pobjOldIDValue, pobjNewIDValue ) )
                                {
                                    //  Just need to update once since there can not be multiple attachments with the same ID value in a checklist.
                                    break;
                                }
                            }
                        }
                        else if ( finfChecklistPageView.HasCachedModifiedRecords )
                        {
                            foreach ( ChecklistItemFieldViewV10 findChecklistField in finfChecklistPageView.mdicCachedModifiedChecklistItemFieldViewV10s.Values )
                            {
                                if ( ProcessNewAttachmentID( findChecklistField, pobjOldIDValue, pobjNewIDValue ) )
                                {
                                    //  Just need to update once since there can not be multiple attachments with the same ID value in a checklist.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception exe )
            {
                // Any failure is rethrown as one user-facing exception whose message tells the
                // user to reopen the checklist.
                throw new MobileProException( "Failed to refresh checklist attachment items in the current checklist. Close and re-open this checklist to see changes.", exe, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT );
            }
        }        

        /// <summary>
        /// Toggles the Checklist Header records section visibility
        /// </summary>
        private async Task HideShow_ChecklistHeaderSection_V10()
        {
            try
            {
                // A header row at height zero is treated as hidden and set back to Auto; any other
                // height, including Auto, collapses it to zero.
                xxamChecklistMainGrid.RowDefinitions[0].Height = xxamChecklistMainGrid.RowDefinitions[0].Height.Value == 0 ? GridLength.Auto : 0;
            }
            catch ( Exception exe )
            {
                // A failed toggle only shows an error dialog, so the caller never sees an
                // exception.
                ErrorLogger.ShowErrorDialogue( ErrorSeverity.Error, "Error trying to show/hide checklist header section.", exe, StatusMessageType.Generic );
            }
        }
    }
}
