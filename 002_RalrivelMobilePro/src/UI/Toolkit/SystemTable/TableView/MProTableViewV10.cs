using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.TableField;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView;
using Ralrivel.MobilePro.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Xamarin.Essentials;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Forms.Maps;
using Plugin.FirebasePushNotification;
using Acr.UserDialogs;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    /// <summary>
    /// Base of the versioned table-view behaviours. Each later version overrides only what it
    /// changes, so every default here is what the oldest table definitions get.
    /// </summary>
    public class MProTableViewV10
    {
        /// <summary>
        /// When we have summary fields, we need to hide all TableFieldViews that are not configured to display
        /// on both portrait and landscape mode.  We'll set the IsVisible property to false for those.  We'll do
        /// this for both the NavigationView's TableFieldView collection, and the main body's collection.  The
        /// src_mpro_navigation_header component will only show when we are in portrait mode (from its trigger
        /// responding to property "mblnIsInPortraitMode").  When we're in landscape mode, the TableFieldView(s)
        /// that were hidden in the NavigationView will be visible in their respective section on the body.  
        /// When we have summary fields, we do not hide the first three manually since that's handled automatically
        /// by the layout.
        /// </summary>
        public virtual void ToggleTableFieldVisibilityForSummaryFields(int pintNumberOfVisibleTableFieldsWithDisplayInNavigationViewSet, TableFieldViewV10 pxamTableFieldViewV10, DisplayOrientation pxamDisplayOrientation, int pintIndex)
        {
        }

        /// <summary>
        /// Determine if TransferName field exists.  In V10, field was not available in TableDefModelV10
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public virtual bool TableDefTransferNameExists(TableDefModelV10 psqlTableDefModelV10)
        {
            // False keeps callers from reaching the transfer loader, which in this version returns
            // null rather than a list.
            return false;
        }

        /// <summary>
        /// Load dynamic records into collection from an FENREBEXTransfer.  In V10, TransferName was not available in TableDefModelV10, so return nothing
        /// </summary>
        /// <param name="pxamMProTableView"></param>
        /// <param name="pintCurrentPage"></param>
        /// <param name="pintPageSize"></param>
        /// <param name="pstrSortField"></param>
        /// <param name="pstrSortDirection"></param>
        /// <param name="psqlTableDefModelV10"></param>
        /// <param name="plstTableFieldModelV10s"></param>
        /// <param name="pstrSearchText"></param>
        /// <returns></returns>
        public virtual async Task<List<DynamicTableRecordV10>> LoadDynamicTableRecordsFromFENREBEXTransfer(MProTableView pxamMProTableView, int pintCurrentPage, int pintPageSize, string pstrSortField, string pstrSortDirection, TableDefModelV10 psqlTableDefModelV10, List<TableFieldModelV10> plstTableFieldModelV10s, string pstrSearchText)
        {
            // Null here means no records; callers must treat null as distinct from an empty list.
            return null;
        }

        /// <summary>
        /// Executes any logic associated with determining what the page size should be.  In V10, it hard-codes it to 10.
        /// Older devices do not have a default value of 100, so we'll improve performance by hard coding it.
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public virtual int GetTablePageSize(TableDefModelV10 psqlTableDefModelV10)
        {
            // MobilePro V22 added a new 'Rows' field that contains the default value
            return 10;
        }

        /// <summary>
        /// Determine if table grouping is enabled
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public virtual bool IsTableGroupingEnabled(TableDefModelV10 psqlTableDefModelV10)
        {
            // Grouping is off for every definition until a subclass reads the setting from a newer
            // model.
            return false;
        }
    }
}
