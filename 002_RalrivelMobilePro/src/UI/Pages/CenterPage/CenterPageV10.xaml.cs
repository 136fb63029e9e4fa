/*
 * Base class for the app's center pages: derived pages override the empty virtual hooks for
 * refresh, title-bar taps, context menus and showing. LoadPage records the config, parent page and
 * type passed in, and InitializeCenterPageConfigFromOnClick builds such a config from a click
 * string. ReplaceParameters fills bracketed placeholders in a string from a record. The
 * context-menu list is static, so every center page instance reads and changes the same list.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using System.Collections.Generic;
using System.Linq;
using System;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.Data.DynamicTable;
using System.Text.RegularExpressions;

namespace Ralrivel.MobilePro.UI.Pages.CenterPage
{
    public class CenterPageV10 : MobileProBasePageV10
    {
        #region "Constants"

        /// <summary>
        /// Default for RefreshPage's pstrEntity argument.
        /// </summary>
        public const string cstrRefreshAllSqliteDBTables = "*";

        #endregion

        #region "Class Variables"

        public CenterPageType menmPageType { get; set; }
        public bool mblnIsCurrentCenterPage { get; set; }
        public bool mblnIsBookmarked { get; set; }
        /// <summary>
        /// Parent page passed to LoadPage; null when the page was loaded without one.
        /// </summary>
        public CenterPageV10 mxamParentCenterPageV10;
        public MODE menumOrignalMode { get; set; }
        public CenterPageConfigV10 mfptCenterPageConfigV10 = new CenterPageConfigV10();
        public int mintUsedCount = 1;

        #endregion

        public CenterPageV10() : base() { }

        public virtual async Task RefreshPage( string pstrEntity = cstrRefreshAllSqliteDBTables, bool pblnRefreshDataImmediately = true, bool pblnRefreshDirtyFormFields = true )
        {

        }

        public virtual void ResetUI() { }


        #region "Properties"

        /// <summary>
        /// Both IsModified and IsDirty report false here; derived pages override them to report
        /// unsaved changes.
        /// </summary>
        public virtual bool IsModified { get => false; }

        public virtual bool IsDirty { get => false; }

        #endregion

        #region "Methods"

        public virtual async Task OnCenterPageTitleBarTapped() { }

        #region Context Menu Items 
        /// <summary>
        /// Static, so the list is shared by all center pages rather than held per page.
        /// </summary>
        public static List<ContextMenuItem> mlstContextMenuItems = new List<ContextMenuItem>();

        /// <summary>
        /// Replaces the shared list with a new empty one, dropping every item any page added.
        /// </summary>
        public void InitializeContextMenuList()
        {
            mlstContextMenuItems = new List<ContextMenuItem>();
        }
        /// <summary>
        /// Rejects any item named "Cancel" and any item whose ActionName is already in the list;
        /// both cases show an error dialog instead of adding.
        /// </summary>
        public void AddToContextMenuList( ContextMenuItem pfptContextMenuItem )
        {
            //if the menu item doesn't already exist in the list add it
            if ( pfptContextMenuItem.ActionName != "Cancel" && !mlstContextMenuItems.Where( i => i.ActionName == pfptContextMenuItem.ActionName ).Any() )
            {
                mlstContextMenuItems.Add( pfptContextMenuItem );
            }
            else // shouldn't happen, but if it does we want to know about it
            {
                ErrorLogger.ShowErrorDialogue( ErrorSeverity.Error, pfptContextMenuItem.ActionName + " already exists in the list mlstContextMenuItems", StatusMessageType.Generic );
            }
        }
        public void RemoveFromContextMenuList( ContextMenuItem pfptContextMenuItem )
        {
            //if exists in collection remove the menu item
            if ( mlstContextMenuItems.Where( i => i.ActionName == pfptContextMenuItem.ActionName ).Any() )
            {
                mlstContextMenuItems.Remove( pfptContextMenuItem );
            }
        }
        #endregion


        /// <summary>
        /// Resets the shared list before returning it, so this base version always returns an empty
        /// list.
        /// </summary>
        public virtual List<ContextMenuItem> GetContextMenuItems()
        {
            InitializeContextMenuList();
            return mlstContextMenuItems;
        }

        public virtual async Task ContextMenuSelected( string pstrAction ) { }

        /// <summary>
        /// Only copies the title, config, parent and type onto the page.
        /// </summary>
        public virtual async Task LoadPage( CenterPageConfigV10 pfptLoaderPageModelV10, CenterPageV10 pfptParentCenterPageV10 = null )
        {
            this.Title = pfptLoaderPageModelV10.Title;

            mfptCenterPageConfigV10 = pfptLoaderPageModelV10;
            mxamParentCenterPageV10 = pfptParentCenterPageV10;

            menmPageType = pfptLoaderPageModelV10.Type;

        }
        public virtual async Task ShowPage() { }
        /// <summary>
        /// Parses text such as "LoadPage(type:x,id:5,title:Jobs)" into a new versioned config; the
        /// prefix match ignores case.
        /// </summary>
        public CenterPageConfigV10 InitializeCenterPageConfigFromOnClick( string pstrOnClickMetadata )
        {
            CenterPageConfigV10 ofptCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
            if ( pstrOnClickMetadata.StartsWith( "loadpage", StringComparison.CurrentCultureIgnoreCase ) )
            {
                pstrOnClickMetadata = pstrOnClickMetadata.Substring( "LoadPage".Length );
            }
            //remove parentheses around onclick details
            pstrOnClickMetadata = pstrOnClickMetadata.TrimStart( '(' ).TrimEnd( ')' );
            //loop through onclick attributes
            foreach ( string metaData in pstrOnClickMetadata.Split( ',' ) )
            {
                // Parts with no colon are skipped.
                if ( metaData.Contains( ":" ) )
                {
                    // Only the key is lowercased; each value keeps its case apart from the enum
                    // values below.
                    switch ( metaData.ToLower().Split( ':' )[0] )
                    {
                        // Enum values are uppercased before Enum.Parse, which throws when the name
                        // is not a member of the enum.
                        case "type": ofptCenterPageConfigV10.Type = (CenterPageType)Enum.Parse( typeof( CenterPageType ), metaData.Split( ':' )[1].ToUpperInvariant() ); break;
                        // Split(':')[1] keeps only the text up to the next colon, so
                        // "document:a:b" stores "a".
                        case "document": ofptCenterPageConfigV10.Document = metaData.Split( ':' )[1]; break;
                        case "id": ofptCenterPageConfigV10.ID = metaData.Split( ':' )[1]; break;
                        case "title": ofptCenterPageConfigV10.Title = metaData.Split( ':' )[1]; break;
                        case "mode": ofptCenterPageConfigV10.Mode = (MODE)Enum.Parse( typeof( MODE ), metaData.Split( ':' )[1].ToUpperInvariant() ); break;
                        case "linkfield": ofptCenterPageConfigV10.LinkField = metaData.Split( ':' )[1]; break;
                        case "linkvalue": ofptCenterPageConfigV10.LinkValue = metaData.Split( ':' )[1]; break;
                        case "loadas": ofptCenterPageConfigV10.LoadAs = (LOADAS)Enum.Parse( typeof( LOADAS ), metaData.Split( ':' )[1].ToUpperInvariant() ); break;
                        // Takes everything after the first colon, so "url:a:b" stores "a:b",
                        // unlike the other keys.
                        case "url": ofptCenterPageConfigV10.URL = metaData.Substring( metaData.IndexOf( ':' ) + 1 ); break;
                        // Unknown keys are ignored.
                        default: continue;
                    }
                }
            }
            return ofptCenterPageConfigV10;
        }

        public string ReplaceParameters( string pstrParameter, DynamicTableRecordV10 pdictRecordData )
        {
            // A null string or a null record gives an empty string rather than an exception.
            if ( pstrParameter == null || pdictRecordData == null)
            {
                return string.Empty;
            }

            string strNewCriteria = pstrParameter;
            string strKey = string.Empty;

            // The non-greedy pattern matches each bracketed name separately, so "[A] and [B]"
            // gives two matches, not one.
            Regex regex = new Regex( @"\[(.*?)\]", RegexOptions.IgnoreCase );
            foreach ( Match match in regex.Matches( strNewCriteria ) )
            {
                // Try to get the record parameter value to plug into the Sql
                try
                {
                    // Drops the brackets, e.g. "[JobID]" becomes the key "JobID".
                    strKey = match.Value.Substring( 1, match.Value.Length - 2 );
                    // A key that is not in the record becomes an empty string rather than an
                    // error.
                    string strValue = pdictRecordData.ContainsKey( strKey ) ? Convert.ToString( pdictRecordData[strKey].Value ) : string.Empty;
                    // Replace changes every copy of the placeholder, so "ID=[JobID]" with JobID 42
                    // becomes "ID=42".
                    strNewCriteria = strNewCriteria.Replace( match.Value, strValue );
                }
                catch ( Exception )
                {
                    // Didn't find the record parameter...inserting a test string
                    strNewCriteria = strNewCriteria.Replace( match.Value, "Field " + strKey + " Not Found" );
                }
            }

            // Any text outside brackets is returned unchanged.
            return strNewCriteria;
        }
        #endregion
    }
}
