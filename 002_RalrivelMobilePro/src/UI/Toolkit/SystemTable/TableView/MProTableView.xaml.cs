/*
 * Shows a paged, sortable and searchable table of records for one table definition kept on the
 * device, reading its metadata from SQLite and its rows from either the local base table or a
 * server transfer. LoadTable reads the definition, fields, tabs and schema columns and calls
 * LoadTableUI. LoadTableUI builds a fixed pool of row views, one per page slot, together with the
 * header, tab picker, sort list and buttons. LoadTableData fills those pooled rows, and every
 * paging, tab, search and sort handler sets mblnDataLoaded to false before calling it, because it
 * skips fetching while that flag is set. GetTableWhereClauseAndParameters and BuildPaging build
 * the offline query and the page count, and GroupTableRowViews with the scroll handler drives a
 * sticky group header. Row taps and the add button open pages by sending MessagingCenter messages.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
    using Ralrivel.MobilePro.Data.DynamicTable;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using Ralrivel.MobilePro.Data.System.Field;
    using Ralrivel.MobilePro.Data.System.Form;
    using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
    using Ralrivel.MobilePro.Data.System.TableDef;
    using Ralrivel.MobilePro.Data.System.TableField;
    using Ralrivel.MobilePro.Data.System.TableTab;
    using Ralrivel.MobilePro.Services;
    using Ralrivel.MobilePro.UI.Pages;
    using Ralrivel.MobilePro.UI.Pages.CenterPage;
    using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.EmailFormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.TableLabelView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableHeaderView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableSortFieldItemView;
    using Ralrivel.MobilePro.Utilities;
    using Ralrivel.MobilePro.Utilities.SysUtils;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing;
    using ZXing.Mobile;
    using Convert = System.Convert;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MProTableView : ContentView
    {
        // Table visual properties
        private MProTableViewV10 mxamMProTableViewV10;
        /// <summary>
        /// Name of the table definition being shown; it is the lookup key for all metadata reads in
        /// LoadTable and appears in every error message.
        /// </summary>
        public string mstrTableName;
        /// <summary>
        /// Table definition read in LoadTable; it stays null until then, and most methods here
        /// dereference it, so they can only run after LoadTable has found the definition.
        /// </summary>
        public TableDefModelV10 msqlTableDefModelV10;
        /// <summary>
        /// Field definitions of the table; they drive the row layout, the sort list, the searchable
        /// columns and the mapping of record values to field views in LoadTableData.
        /// </summary>
        private List<TableFieldModelV10> mlstTableFieldModelV10;
        /// <summary>
        /// Tabs read from the metadata; LoadTableUI inserts a generic first tab at index 0 and, in
        /// multi-select mode, a "Selected Rows" tab at the end, so picker index 0 always means no
        /// tab filter.
        /// </summary>
        private List<TableTabModelV10> mlstTableTabModelV10;
        /// <summary>
        /// Schema columns of the base table; they are passed to every row view and checked by
        /// UpdateIDFieldOfRows to decide whether an ID change affects this table.
        /// </summary>
        private List<MobileDBSchemaColumnModelV10> mlstMobileDBSchemaColumnModelV10;
        /// <summary>
        /// Mode in which the table is hosted; it decides whether swipe navigation is wired, whether
        /// the add button can show and whether the workflow-button setting is read.
        /// </summary>
        public TABLEMODE menmTableMode;
        /// <summary>
        /// SINGLE or MULTI; MULTI shows the selection header, restores row checkboxes on each load
        /// and adds the "Selected Rows" tab.
        /// </summary>
        public ROWSELECTIONMODE menmRowSelectionMode;
        /// <summary>
        /// UNDEFINED makes the next LoadTableData probe the server; once ONLINE or OFFLINE is
        /// chosen it is kept for later page loads until the online/offline indicator button resets
        /// it to UNDEFINED.
        /// </summary>
        public TABLEDATARETRIEVALMODE menmTabelDataRetrievalMode;

        // Table parent properties
        public CenterPageV10 mxamParentCenterPageV10;
        /// <summary>
        /// Form field that hosts this table on a parent form; its look-up link field and protect
        /// expression control navigation links and the add button.
        /// </summary>
        public TableFormFieldViewV10 mxamParentFormTableFieldViewV10;

        // Table sub-element properties
        public TableHeaderViewV10 mxamTableHeaderViewV10;
        /// <summary>
        /// Form field that owns this table when it serves as a lookup; tapped lookup rows and the
        /// multi-select OK and Cancel buttons are forwarded to it.
        /// </summary>
        public FormFieldViewV10 mxamFormFieldViewV10;
        /// <summary>
        /// Page passed to the content-page overload of LoadTable, which also puts the table in
        /// CUSTOM mode.
        /// </summary>
        public ContentPage mxamCustomPageV10;
        /// <summary>
        /// Row total shown in the paging toolbar; set by the offline count query in BuildPaging or
        /// by the public BuildPagingToolbar overload.
        /// </summary>
        private long mlngTotalRows;
        /// <summary>
        /// Search text actually applied to the query; it is copied from the entry only when a
        /// search runs, so typing alone does not change what GetTableWhereClauseAndParameters
        /// filters on.
        /// </summary>
        private string mstrCurrentTableSearchText;
        /// <summary>
        /// Sort item chosen in the sort popup; null means the default sort field applies, and
        /// LoadDynamicTableRecordsFromDatabase fills it with the item of that default field.
        /// </summary>
        public TableSortFieldItemViewV10 mxamSelectedTableSortFieldItemViewV10;
        /// <summary>
        /// Fixed pool of row views created by LoadTableUI, one per page slot; slot i always shows
        /// record i of the current page and is hidden when the page has fewer records.
        /// </summary>
        private List<TableRowViewV10> mlstTableRowViewV10s = new List<TableRowViewV10>();

        // Table data properties
        public List<DynamicTableRecordV10> mlstDynamicTableFieldV10s = new List<DynamicTableRecordV10>();
        /// <summary>
        /// Number of pages; it is at least 1 even with no rows, so the toolbar reads "Page 1 of 1"
        /// and the next and last buttons are disabled.
        /// </summary>
        private int mintPageCount = 1;
        /// <summary>
        /// Rows per page; LoadTable replaces the default with the value from the versioned helper
        /// before LoadTableUI, because this also sets how many row views are pooled.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// One-based page number; the query offset is (page - 1) × page size, so page 3 with size
        /// 10 skips 20 rows.
        /// </summary>
        public int mintCurrentPageNumber = 1;
        /// <summary>
        /// UNDEFINED means the table definition's default sort order is used in both online and
        /// offline queries.
        /// </summary>
        public SortOrder menmSelectedSortOrder;
        /// <summary>
        /// Orientation seen last; OnSizeAllocated compares it with the current orientation and
        /// re-renders only when they differ.
        /// </summary>
        public DisplayOrientation menmDisplayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;
        /// <summary>
        /// Set to false around code that writes the search entry so that the debounced TextChanged
        /// search does not run for those writes.
        /// </summary>
        private bool mblnTableSearchEntryTextChangedEventEnabled = true;
        public string mstrLinkField;
        /// <summary>
        /// Value of the link field; when the link field is set but this is null in TABLEFORMFIELD
        /// mode, the offline query matches no rows.
        /// </summary>
        public object mobjLinkFieldValue;

        // Table data grouping properties
        private List<string> mlstTableRowGroupedHeaderText = new List<string>();
        /// <summary>
        /// Y offset of each group start, kept parallel to mlstTableRowGroupedHeaderText and also
        /// reversed, so the scroll lookup can stop at the first position at or above the scroll
        /// offset.
        /// </summary>
        private List<double> mlstTableRowViewGroupedPositionY = new List<double>();

        // Other vars
        public bool mblnDataLoaded;
        /// <summary>
        /// Set at the end of LoadTableUI; OnSizeAllocated ignores size changes until then, because
        /// the row views it re-lays out do not yet exist.
        /// </summary>
        private bool mblnUILoaded;
        private bool mblnShouldRerenderTableLayout = false;
        /// <summary>
        /// True after a row tap has sent a load-page message; the UI event begun by that tap stays
        /// open until the page-loaded message arrives and clears this flag.
        /// </summary>
        private bool mblnLoadingPage = false;
        private Stopwatch msysStopWatch;
        /// <summary>
        /// Lock object serializing the orientation check and re-render in OnSizeAllocated.
        /// </summary>
        private readonly object mobjDisplayOrientationLock = new object();

        // Multi Selection Properties
        public Dictionary<string, DynamicTableRecordV10> mdicMultiSelectedDynamicTableRecordV10s = new Dictionary<string, DynamicTableRecordV10>();

        /// <summary>
        /// Builds the XAML content, subscribes to the page-loaded message, then creates the
        /// version-specific helper that supplies page size, grouping, transfer checks, online
        /// loading and summary-field layout.
        /// </summary>
        public MProTableView()
        {
            this.InitializeComponent();

            // Register subscriptions at the MessageCenter that may or may not be unregistered in this class
            RegisterMessageCenterSubscriptions();

            // The helper must exist before LoadTable runs, since LoadTable immediately asks it for
            // the page size and the grouping flag.
            mxamMProTableViewV10 = MobileProVersionFactory.CreateVersionedObject<MProTableViewV10>();
        }

        /// <summary>
        /// Fades the loading overlay in or out over 200 ms; the overlay is made visible before
        /// fading in and hidden only after fading out, so both animations can be seen.
        /// </summary>
        public async Task ShowLoadingIndicator(bool pblnShowLoadingIndicator, string pstrLoadingText = null)
        {
            if (pblnShowLoadingIndicator)
            {
                // A null or empty text shows the default "Loading ..." caption.
                xxamLoadingIndicatorLabel.Text = string.IsNullOrEmpty(pstrLoadingText) ? "Loading ..." : pstrLoadingText;
                xxamTableViewLoadingIndicatorStackLayout.IsVisible = true;
                await xxamTableViewLoadingIndicatorStackLayout.FadeTo(1, 200);
            }
            else
            {
                await xxamTableViewLoadingIndicatorStackLayout.FadeTo(0, 200);
                // Resetting the caption here means a later call without text shows the default
                // again instead of the previous page message.
                xxamLoadingIndicatorLabel.Text = "Loading ...";
                xxamTableViewLoadingIndicatorStackLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Extra SQL condition for offline reads; it is joined to the generated clause with " and
        /// ", or used on its own when the generated clause is blank.
        /// </summary>
        public string CustomFilter { get; set; }

        /// <summary>
        /// Re-renders the layout only on an orientation change once the UI is built; for example,
        /// going from portrait to landscape renders the landscape layout once, and further
        /// same-orientation resizes do nothing.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.mblnUILoaded)
            {
                // The check, re-render and stored orientation update happen under one lock so two
                // size events cannot both re-render for the same change.
                lock (this.mobjDisplayOrientationLock)
                {
                    if (this.menmDisplayOrientation != DeviceDisplay.MainDisplayInfo.Orientation)
                    {
                        this.mblnShouldRerenderTableLayout = true;
                    }
                    else
                    {
                        this.mblnShouldRerenderTableLayout = false;
                    }

                    if (this.mblnShouldRerenderTableLayout)
                    {
                        RerenderTableLayout(DeviceDisplay.MainDisplayInfo.Orientation);
                    }

                    // Stored after re-rendering so the next size event compares against the
                    // orientation now on screen.
                    this.menmDisplayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;
                }
            }
        }

        /// <summary>
        /// The finalizer removes the page-loaded subscription for this instance.
        /// </summary>
        ~MProTableView()
        {
            UnRegisterMessageCenterSubscriptions();
        }

        /// <summary>
        /// Subscribes to the page-loaded message so that a row tap which started navigation can end
        /// its UI event when the detail page finishes loading.
        /// </summary>
        private void RegisterMessageCenterSubscriptions()
        {
            // Captured once at subscription time; the handler compares it with the app's current
            // value to tell whether the app instance has been restarted since.
            DateTime? datMessageCenterRegistrationTimeStamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;

            MessagingCenter.Subscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED", (sender, pfptCenterPageConfigV1) =>
            {
                // Ensure mdatAppInstantiationTimeStamp hasn't changed since the time this class was instantiated
                // it's possible the instance of MobilePro that instantiated this was shut down and logged off
                if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // Runs on the main thread because mblnLoadingPage and the UI event are also
                    // changed there by the tap handler.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only a table that itself started the page load ends the UI event, so a
                        // page-loaded message caused by other code does not end an event this
                        // table never began.
                        if (this.mblnLoadingPage)
                        {
                            MobileProApp.Instance.EndUIEvent();
                            this.mblnLoadingPage = false;
                        }
                    });
                }
                else
                {
                    // The app instance changed since subscribing, so the handler removes its own
                    // subscription instead of touching app state.
                    MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
                }
            });
        }

        /// <summary>
        /// Removes the page-loaded subscription; the finalizer calls this as well.
        /// </summary>
        public void UnRegisterMessageCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
        }

        /// <summary>
        /// Entry point for a table used as a form field lookup; it stores the owning form field
        /// before the main LoadTable runs, so later row taps and multi-select buttons can reach it.
        /// </summary>
        public async Task LoadTable(FormFieldViewV10 pxamFormFieldViewV10, string pstrTableName, bool pblnLoadData = true, TABLEMODE penmTableMode = TABLEMODE.STANDARD, ROWSELECTIONMODE penmRowSelectionMode = ROWSELECTIONMODE.SINGLE)
        {
            mxamFormFieldViewV10 = pxamFormFieldViewV10;
            await LoadTable(pstrTableName, pblnLoadData, penmTableMode, null, penmRowSelectionMode);
        }

        /// <summary>
        /// Entry point for a table hosted on a custom page; it always loads in CUSTOM mode, which
        /// disables swipe navigation, the workflow-button check and the tab-to-page link features.
        /// </summary>
        public async Task LoadTable(ContentPage pxamCustomPageV10, string pstrTableName, bool pblnLoadData = true, ROWSELECTIONMODE penmRowSelectionMode = ROWSELECTIONMODE.SINGLE)
        {
            mxamCustomPageV10 = pxamCustomPageV10;
            await LoadTable(pstrTableName, pblnLoadData, TABLEMODE.CUSTOM, null, penmRowSelectionMode);
        }

        /// <summary>
        /// Loads metadata, builds the UI and optionally the first page of data, keeping server sync
        /// paused for the whole call; any failure is rethrown as a MobileProException naming the
        /// table, and the finally block disposes the connection and resumes sync.
        /// </summary>
        public async Task LoadTable(string pstrTableName, bool pblnLoadData = true, TABLEMODE penmTableMode = TABLEMODE.STANDARD, CenterPageConfigV10 pfptCenterPageConfigV10 = null, ROWSELECTIONMODE penmRowSelectionMode = ROWSELECTIONMODE.SINGLE)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                // Paired with the RequestServerSyncPause(false) in finally, so sync resumes even
                // when loading fails.
                MobileProApp.Instance.RequestServerSyncPause(true);

                // Swipe-to-navigate is only wired when the table is not embedded in a form field
                // or a custom page, since those hosts are not the main center page.
                if (penmTableMode != TABLEMODE.TABLEFORMFIELD && penmTableMode != TABLEMODE.CUSTOM)
                {
                    this.xxamTableViewScrollView.SwipeLeft += (object pSender, EventArgs pEventArgs) => this.OnXxamTableViewScrollView_SwipedLeft(pSender, pEventArgs);
                    this.xxamTableViewScrollView.SwipeRight += (object pSender, EventArgs pEventArgs) => this.OnXxamTableViewScrollView_SwipedRight(pSender, pEventArgs);
                }

                mstrTableName = pstrTableName;
                menmTableMode = penmTableMode;
                menmRowSelectionMode = penmRowSelectionMode;
                // The selection count header with OK and Cancel appears only for multi-row
                // selection.
                xxamMultiSelectHeaderStackLayout.IsVisible = (menmRowSelectionMode.Equals(ROWSELECTIONMODE.MULTI)) ? true : false;

                // Get Table model
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                TableDefStoreV10 fptTableDefStoreV10 = MobileProVersionFactory.CreateVersionedObject<TableDefStoreV10>();
                TableFieldStoreV10 fptTableFieldStoreV10 = MobileProVersionFactory.CreateVersionedObject<TableFieldStoreV10>();
                TableTabStoreV10 fptTableTabStoreV10 = MobileProVersionFactory.CreateVersionedObject<TableTabStoreV10>();

                // A missing definition usually means the table was not delivered to the device, so
                // the next check turns it into a user-facing message.
                msqlTableDefModelV10 = fptTableDefStoreV10.FetchTableDefByTableName(sqlMobileProSqliteConnectionV10, mstrTableName);

                if (msqlTableDefModelV10 == null)
                {
                    throw new MobileProException("Could not find metadata for table '" + mstrTableName + "' on the device. Ensure you have security access for this table.", StatusMessageType.Generic);
                }

                mlstTableFieldModelV10 = fptTableFieldStoreV10.FetchTableFieldsByTableName(sqlMobileProSqliteConnectionV10, mstrTableName);

                mlstTableTabModelV10 = fptTableTabStoreV10.FetchTableTabsByTableName(sqlMobileProSqliteConnectionV10, mstrTableName);

                // Schema columns are read for the base table, not for the table definition name.
                mlstMobileDBSchemaColumnModelV10 = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(msqlTableDefModelV10.mstrBaseTable, sqlMobileProSqliteConnectionV10);

                // The read connection is closed before the write transaction below opens its own
                // connection; the finally block disposes it again for the early-failure paths.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Update list of any parent tables that this table depends on
                if (string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrDependentEntities))
                {
                    // The dependent entities are computed and stored only when the definition has
                    // none yet; RollbackAndDisposeTransaction runs in finally whether or not the
                    // commit was reached.
                    try
                    {
                        sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                        // Passed by ref so the store can hand back the updated definition model.
                        fptTableDefStoreV10.UpdateDependentEntities(sqlMobileProSqliteTransactionV10, ref msqlTableDefModelV10);
                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    }
                    finally
                    {
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                    }
                }

                // The page size has to be known before LoadTableUI, which creates exactly this
                // many row views.
                mintPageSize = mxamMProTableViewV10.GetTablePageSize(msqlTableDefModelV10);

                // Grouping handlers are attached only when grouping is on: scrolling updates the
                // sticky group header, and a size change regroups once row heights are known.
                if (mxamMProTableViewV10.IsTableGroupingEnabled(msqlTableDefModelV10))
                {
                    this.xxamTableViewScrollView.Scrolled += new EventHandler<ScrolledEventArgs>(this.OnXxamTableViewScrollView_Scrolled);
                    this.xxamTableViewRecordsStackLayout.SizeChanged += new EventHandler(this.OnXxamTableViewRecordsStackLayout_SizeChanged);
                }

                // The UI is built before data loading because LoadTableData writes into the pooled
                // row views created here.
                LoadTableUI();

                // Passing false lets the caller set link values or filters first and call
                // LoadTableData later.
                if (pblnLoadData)
                {
                    await LoadTableData(pfptCenterPageConfigV10);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error loading table '" + this.mstrTableName + "'", ex, StatusMessageType.Generic);
            }
            finally
            {
                // Covers failures that occur before the earlier Dispose call was reached.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                MobileProApp.Instance.RequestServerSyncPause(false);
            }
        }

        /// <summary>
        /// Returns the first field that defines a detail form or an OnClick action; null means
        /// tapping a row opens nothing.
        /// </summary>
        public TableFieldModelV10 GetDetailFormTableFieldModelV10()
        {
            return mlstTableFieldModelV10.Find(sqlTableFieldModelV10Record =>
                !string.IsNullOrEmpty(sqlTableFieldModelV10Record.mstrDetailForm) || !string.IsNullOrEmpty(sqlTableFieldModelV10Record.mstrOnClick));
        }

        /// <summary>
        /// Switches the rows between a portrait card layout (label above value, fields stacked) and
        /// a landscape grid layout (one horizontal line per row under a column header).
        /// </summary>
        public void RerenderTableLayout(DisplayOrientation pxamDisplayOrientation)
        {
            // Count of fields shown in the navigation view and not hidden; the versioned helper
            // uses it to decide which fields stay visible as summary fields.
            int intTotalTableFieldModels = mlstTableFieldModelV10.FindAll(sqlTableFieldViewV10 => sqlTableFieldViewV10.mblnDisplayInNavigationView && !sqlTableFieldViewV10.mblnHidden).Count;

            // Horizontal scrolling is needed only in landscape, where a row can be wider than the
            // screen.
            xxamTableViewHorizontalScrollView.Orientation = pxamDisplayOrientation == DisplayOrientation.Portrait ? ScrollOrientation.Neither : ScrollOrientation.Horizontal;
            // Grid row 0 holds the column header, so it collapses to 0 in portrait and is 38 high
            // in landscape.
            xxamTableViewScrollViewGrid.RowDefinitions[0].Height = pxamDisplayOrientation == DisplayOrientation.Portrait ? 0 : 38;

            if (mxamTableHeaderViewV10 != null)
            {
                mxamTableHeaderViewV10.IsVisible = !(pxamDisplayOrientation == DisplayOrientation.Portrait);
            }

            // Every child of the records stack layout is cast to a row view, so only row views may
            // be added to it.
            foreach (TableRowViewV10 sqlTableRowViewV10 in xxamTableViewRecordsStackLayout.Children)
            {
                StackLayout xxamFieldsStackLayout = sqlTableRowViewV10.FindByName<StackLayout>("xxamFieldsStackLayout");

                // Extended StackLayout rendering based on orientation
                xxamFieldsStackLayout.Orientation = pxamDisplayOrientation == DisplayOrientation.Portrait ? StackOrientation.Vertical : StackOrientation.Horizontal;

                // The row header labels show the group value; portrait pushes the value to the
                // right edge and pads the name evenly, while landscape indents the name by 28.
                Label xxamRowHeaderFieldValueLabel = sqlTableRowViewV10.FindByName<Label>("xxamRowHeaderFieldValueLabel");
                Label xxamRowHeaderFieldNameLabel = sqlTableRowViewV10.FindByName<Label>("xxamRowHeaderFieldNameLabel");
                xxamRowHeaderFieldValueLabel.HorizontalOptions = pxamDisplayOrientation == DisplayOrientation.Portrait ? LayoutOptions.EndAndExpand : LayoutOptions.Start;
                xxamRowHeaderFieldNameLabel.Padding = pxamDisplayOrientation == DisplayOrientation.Portrait ? new Thickness(8) : new Thickness(28, 0, 0, 0);

                for (int intTableFieldIndex = 0; intTableFieldIndex < xxamFieldsStackLayout.Children.Count; intTableFieldIndex++)
                {
                    TableFieldViewV10 sqlTableFieldViewV10 = (TableFieldViewV10)xxamFieldsStackLayout.Children[intTableFieldIndex];
                    // -1 lets the field size to its content in portrait; landscape fixes each cell
                    // at 32 so the row lines up with the header.
                    sqlTableFieldViewV10.HeightRequest = pxamDisplayOrientation == DisplayOrientation.Portrait ? -1 : 32;

                    Grid xxamTableFieldViewMainGrid = sqlTableFieldViewV10.FindByName<Grid>("xxamTableFieldViewMainGrid");

                    if (pxamDisplayOrientation == DisplayOrientation.Portrait)
                    {
                        // Portrait gives the field label a fixed 140-wide column and lets the
                        // value take the rest.
                        xxamTableFieldViewMainGrid.ColumnDefinitions[0].Width = 140;
                        xxamTableFieldViewMainGrid.ColumnDefinitions[1].Width = GridLength.Star;
                    }
                    else
                    {
                        xxamTableFieldViewMainGrid.ColumnDefinitions[0].Width = 0;
                        // Landscape collapses the label column and sizes the value by the
                        // configured width × 1.5, or 100 when the width is 0; for example a width
                        // of 80 becomes 120.
                        xxamTableFieldViewMainGrid.ColumnDefinitions[1].Width = sqlTableFieldViewV10.msqlTableFieldModelV10.mintWidth == 0 ? 100 : (sqlTableFieldViewV10.msqlTableFieldModelV10.mintWidth * 1.5);
                    }

                    TableLabelViewV10 xxamTableLabelViewV10 = sqlTableFieldViewV10.FindByName<TableLabelViewV10>("xxamTableLabelViewV10");
                    // Field labels are only needed in portrait, because landscape shows them once
                    // in the column header.
                    xxamTableLabelViewV10.IsVisible = pxamDisplayOrientation == DisplayOrientation.Portrait;

                    Label xxamFieldTableFieldViewValueLabel = sqlTableFieldViewV10.FindByName<Label>("xxamFieldTableFieldViewValueLabel");

                    if (xxamFieldTableFieldViewValueLabel != null)
                    {
                        // Portrait allows values to wrap to six lines, while landscape keeps each
                        // cell to a single line.
                        xxamFieldTableFieldViewValueLabel.MaxLines = pxamDisplayOrientation == DisplayOrientation.Portrait ? 6 : 1;
                    }

                    // If this is a summary column ("control type = color" and "column position = 0"), remove it from the stack layout if the rendered view is not horizontal.
                    // Otherwise it will display to the far left for every record.
                    if (sqlTableFieldViewV10.msqlTableFieldModelV10.menmControlType == FieldControlType.Color && sqlTableFieldViewV10.msqlTableFieldModelV10.mintCol == 0)
                    {
                        // A colour field in column 0 is never shown as a cell; in landscape the
                        // row's horizontal bar is shown instead.
                        sqlTableFieldViewV10.IsVisible = false;

                        BoxView xxamHorizontalBarBoxView = sqlTableRowViewV10.FindByName<BoxView>("xxamHorizontalBarBoxView");
                        xxamHorizontalBarBoxView.IsVisible = pxamDisplayOrientation == DisplayOrientation.Landscape;
                    }
                    else
                    {
                        // All other fields get their visibility from the versioned helper, based
                        // on their index and the count of navigation fields.
                        mxamMProTableViewV10.ToggleTableFieldVisibilityForSummaryFields(intTotalTableFieldModels, sqlTableFieldViewV10, pxamDisplayOrientation, intTableFieldIndex);
                    }
                }
            }

            // Keeps the sticky group header aligned in the same way as the per-row group headers
            // above.
            xxamTableGroupHeaderFieldValueLabel.HorizontalOptions = pxamDisplayOrientation == DisplayOrientation.Portrait ? LayoutOptions.EndAndExpand : LayoutOptions.Start;
            xxamTableGroupHeaderFieldNameLabel.Padding = pxamDisplayOrientation == DisplayOrientation.Portrait ? new Thickness(8) : new Thickness(28, 0, 0, 0);
        }

        /// <summary>
        /// Loads the following four main components of the table UI only:
        ///     - generic Table Header
        ///     - generic Table Records (based on mstrTableName)
        ///         - fields from list of mlstTableFieldModelV10
        ///         - tabs from list of mlstTableTabModelV10
        ///         - Add-New Record button (if applicable)
        /// </summary>
        public virtual void LoadTableUI()
        {
            // Rebuilds every piece of the table UI from the metadata loaded by LoadTable; it needs
            // mlstTableFieldModelV10, mlstTableTabModelV10, msqlTableDefModelV10 and mintPageSize
            // to be set, and wraps failures in a MobileProException naming the table.
            try
            {
                // Both the visual children and the pooled list are cleared so a rebuild does not
                // add a second set of rows.
                xxamTableViewRecordsStackLayout.Children.Clear();
                mlstTableRowViewV10s.Clear();

                // Load a table header row using defined Table Fields
                TableHeaderViewV10 xxamTableHeaderViewV10 = MobileProVersionFactory.CreateVersionedObject<TableHeaderViewV10>();
                // The header is built from the same field list as the rows so its columns match
                // the landscape cells.
                xxamTableHeaderViewV10.LoadTableHeaderView(mlstTableFieldModelV10);
                mxamTableHeaderViewV10 = xxamTableHeaderViewV10;
                mxamTableHeaderViewV10.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
                // Placed in grid row 0, whose height RerenderTableLayout switches between 0 and
                // 38.
                xxamTableViewScrollViewGrid.Children.Add(mxamTableHeaderViewV10, 0, 0);

                // Load the Table Rows using defined Table Fields
                TableRowViewV10 xxamTableRowViewV10;
                TableSortFieldItemViewV10 xxamTableSortFieldItemViewV10;

                // Creates one row view per page slot even before any data exists; LoadTableData
                // later hides the slots the page does not fill.
                for (int intRowIndex = 0; intRowIndex < mintPageSize; intRowIndex++)
                {
                    xxamTableRowViewV10 = MobileProVersionFactory.CreateVersionedObject<TableRowViewV10>();
                    xxamTableRowViewV10.LoadTableRowView(this, mlstTableFieldModelV10, mlstMobileDBSchemaColumnModelV10, menmRowSelectionMode);
                    // Alternating backgrounds: even slots use BGColorLight and odd slots
                    // BGColorDark.
                    xxamTableRowViewV10.BackgroundColor = (intRowIndex % 2 == 0) ? (Color)Application.Current.Resources["BGColorLight"] : (Color)Application.Current.Resources["BGColorDark"];
                    mlstTableRowViewV10s.Add(xxamTableRowViewV10);
                    xxamTableViewRecordsStackLayout.Children.Add(xxamTableRowViewV10);
                }

                // Load defined tabs and set the 'All' tab as selected
                // Add generic Table Tab models
                mlstTableTabModelV10.Insert(0, MobileProVersionFactory.CreateVersionedObject<TableTabModelV10>());
                // The generic first tab carries no query, so selecting it applies no tab filter;
                // its label falls back to "All Records".
                mlstTableTabModelV10[0].mstrDisplayLabel = (string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrFirstTabLabel) ? "All Records" : msqlTableDefModelV10.mstrFirstTabLabel);

                // In multi-select mode a tab is appended whose name,
                // MultiRowSelectionSelectedRows, tells GetTableWhereClauseAndParameters to filter
                // on the ticked IDs.
                if (menmRowSelectionMode == ROWSELECTIONMODE.MULTI)
                {
                    int intTableTabModelV10Count = mlstTableTabModelV10.Count;
                    mlstTableTabModelV10.Insert(intTableTabModelV10Count, MobileProVersionFactory.CreateVersionedObject<TableTabModelV10>());
                    mlstTableTabModelV10[intTableTabModelV10Count].mstrDisplayLabel = "Selected Rows";
                    mlstTableTabModelV10[intTableTabModelV10Count].mstrTabName = "MultiRowSelectionSelectedRows";
                }

                xxamTableTabPicker.ItemsSource = mlstTableTabModelV10;
                xxamTableTabPicker.ItemDisplayBinding = new Binding("mstrDisplayLabel");
                // Index 0 is selected before the handler is attached on the next line, so the
                // initial selection does not trigger a data load.
                xxamTableTabPicker.SelectedIndex = 0;
                xxamTableTabPicker.SelectedIndexChanged += new EventHandler(OnXxamTableTabPicker_SelectedIndexChanged);

                // Load the Table Sort Filter Picker
                TableSortFieldsStackLayout.Children.Clear();

                // Image fields and hidden fields are left out of the sort list.
                foreach (TableFieldModelV10 sqlTableFieldModelV10 in mlstTableFieldModelV10)
                {
                    if (sqlTableFieldModelV10.menmControlType != FieldControlType.Image && !sqlTableFieldModelV10.mblnHidden)
                    {
                        xxamTableSortFieldItemViewV10 = MobileProVersionFactory.CreateVersionedObject<TableSortFieldItemViewV10>();
                        xxamTableSortFieldItemViewV10.Initialize(sqlTableFieldModelV10, this);
                        TableSortFieldsStackLayout.Children.Add(xxamTableSortFieldItemViewV10);
                    }
                }

                // Update visibility on Add-New Record button
                xxamTableAddNewRecordButtonFrame.IsVisible =
                    (
                   !string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrNewRecordForm) &&
                    msqlTableDefModelV10.mblnAllowAdd &&
                    msqlTableDefModelV10.mblnSecurityAllowAdd &&
                    !menmTableMode.Equals(TABLEMODE.LOOKUPFORMFIELD) &&
                   (menmTableMode == TABLEMODE.TABLEFORMFIELD ? mxamParentCenterPageV10.mfptCenterPageConfigV10.Mode != MODE.ADD : true));
                // Messy line above:
                // Do not show '+' if this table is a child of another table (i.e. in an Edit Modal), since we cannot
                // dynamically re-render the parent table to show the new child row that was created.

                // Only show the Barcode Search button if a table field is of control type 'Barcode'
                xxamTableSearchBarcodeButton.IsVisible = mlstTableFieldModelV10.FindAll(sqlTableFieldModelV10 =>
                                                            sqlTableFieldModelV10.menmControlType == FieldControlType.Barcode
                                                         ).Count > 0;

                // Applies the current orientation to the new rows, then marks the UI as loaded so
                // OnSizeAllocated handles later orientation changes.
                RerenderTableLayout(DeviceDisplay.MainDisplayInfo.Orientation);
                mblnUILoaded = true;
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error trying to load Table UI for '" + this.mstrTableName + "'", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Takes the link field and value from a page configuration when one is given; otherwise
        /// the stored link values are reused, so paging and searching keep the parent restriction.
        /// </summary>
        public virtual async Task LoadTableData(CenterPageConfigV10 pfptCenterPageConfigV10 = null)
        {
            if (pfptCenterPageConfigV10 != null)
            {
                mobjLinkFieldValue = pfptCenterPageConfigV10.LinkValue;
                mstrLinkField = pfptCenterPageConfigV10.LinkField;
            }

            await LoadTableData(this.mstrLinkField, this.mobjLinkFieldValue);
        }

        /// <summary>
        /// Puts paging, sort, tab and search back to their starting state; if the picker was on
        /// another tab, setting index 0 fires OnXxamTableTabPicker_SelectedIndexChanged, which
        /// reloads page 1.
        /// </summary>
        public void ResetUI()
        {
            mintCurrentPageNumber = 1;
            ResetSelectedSort();
            xxamTableTabPicker.SelectedIndex = 0;
            mstrCurrentTableSearchText = "";
            // The TextChanged handler is switched off while the entry is cleared, so clearing does
            // not schedule a search.
            mblnTableSearchEntryTextChangedEventEnabled = false;
            xxamTableSearchEntry.Text = "";
            mblnTableSearchEntryTextChangedEventEnabled = true;
            xxamTableSearchButton.IsVisible = true;
            xxamTableSearchClearButton.IsVisible = false;
            // The scroll is started without waiting for it to finish.
            _ = ScrollToTop();
        }

        public async Task ScrollToTop(bool pblnAnimate = false)
        {
            await xxamTableViewScrollView.ScrollToAsync(0, 0, pblnAnimate);
        }

        /// <summary>
        /// Fills the pooled rows for the current page while server sync is paused: it chooses
        /// online or offline retrieval, fetches the records, maps each field value to its field
        /// view, sets icons and checkboxes, groups rows, and finally recomputes the add button; on
        /// failure it clears mblnDataLoaded and rethrows wrapped.
        /// </summary>
        public virtual async Task LoadTableData(string pstrLinkField, object pstrLinkFieldValue)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            Frame xxamSyncErrorIconFrame = null;
            Frame xxamUnreadIconFrame = null;
            CheckBox xxamCheckbox = null;
            bool blnEnableTableRowWFBtns = false;
            SystemFormPage xxamParentSystemFormPage = null;
            bool blnParentProtectExpression = false;
            MobileProVersionSVC fptMobileProVersionSVC = new MobileProVersionSVC();

            try
            {
                // Paired with RequestServerSyncPause(false) in finally.
                MobileProApp.Instance.RequestServerSyncPause(true);

                // When the page is already loaded the fetch is skipped, but the parent protect
                // check and add-button update below still run.
                if (!mblnDataLoaded)
                {
                    // Set before the first await so calls that arrive while this one is still
                    // fetching skip loading.
                    mblnDataLoaded = true;

                    DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    MProApplicationSettingStoreV10 fptApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                    this.mstrLinkField = pstrLinkField;
                    this.mobjLinkFieldValue = pstrLinkFieldValue;

                    // A table with both a transfer and a local base table can be read either way;
                    // the server is probed only while the mode is UNDEFINED, so later pages keep
                    // the mode chosen first.
                    if (mxamMProTableViewV10.TableDefTransferNameExists(msqlTableDefModelV10) && !string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrBaseTable))
                    {
                        if (menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.UNDEFINED)
                        {
                            if (await fptMobileProVersionSVC.IsServerAvailable())
                            {
                                menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.ONLINE;
                            }
                            else
                            {
                                menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.OFFLINE;
                            }

                            // The indicator button appears only in offline mode, and tapping it
                            // retries online retrieval.
                            xxamTableOnlineOfflineIndicatorButtonFrame.IsVisible = (menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.OFFLINE);

                            if (menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.OFFLINE)
                            {
                                MobileProApp.Instance.ToastControlV10.ShowToast(new StatusInfo()
                                {
                                    menmStatusSeverity = ErrorSeverity.Warning,
                                    menmStatusType = StatusMessageType.ServerSync,
                                    mstrStatusMessage = "Could not connect to the server. Offline data will be used instead."
                                }, Acr.UserDialogs.ToastPosition.Top);
                            }
                        }
                    }
                    else if (mxamMProTableViewV10.TableDefTransferNameExists(msqlTableDefModelV10))
                    {
                        // No base table on the device, so the data can only be retrieved online
                        menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.ONLINE;
                    }
                    else
                    {
                        // No transfer defined for this table - offline all the way
                        menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.OFFLINE;
                    }

                    if (menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.ONLINE)
                    {
                        // Online retrieval passes the current page, page size, the selected or
                        // default sort field, the selected or default sort order and the applied
                        // search text to the versioned helper.
                        try
                        {
                            // Retrieve the table data from the online database to display in LIVE mode.
                            mlstDynamicTableFieldV10s = await mxamMProTableViewV10.LoadDynamicTableRecordsFromFENREBEXTransfer(this, this.mintCurrentPageNumber, this.mintPageSize, mxamSelectedTableSortFieldItemViewV10 != null ? mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName : msqlTableDefModelV10.mstrDefaultSortField, menmSelectedSortOrder != SortOrder.UNDEFINED ? menmSelectedSortOrder.ToString() : msqlTableDefModelV10.menmDefaultSortOrder.ToString(), msqlTableDefModelV10, mlstTableFieldModelV10, this.mstrCurrentTableSearchText);
                        }
                        catch (Exception ex)
                        {
                            // Connection errors fall back to offline data when a base table
                            // exists; with no base table only a message is shown and
                            // mlstDynamicTableFieldV10s keeps its previous value; any other error
                            // is rethrown to the outer catch.
                            if (ErrorLogger.IsConnectionError(ex))
                            {
                                if (mxamMProTableViewV10.TableDefTransferNameExists(msqlTableDefModelV10) && !string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrBaseTable))
                                {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, "Unable to retrieve '" + msqlTableDefModelV10.mstrTableName + "' table data from server. Data will be loaded from device storage instead.", StatusMessageType.Generic);

                                    // Fall back to an offline retrieval of the data.
                                    menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.OFFLINE;
                                    mintCurrentPageNumber = 1;   // This is a safety measure, ensures that when we revert to offline mode, we re-retrieve the data starting at the first available record.
                                }
                                else
                                {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, "Unable to retrieve '" + msqlTableDefModelV10.mstrTableName + "' table data from server. Please check your network connection and try again.", StatusMessageType.Generic);
                                }
                            }
                            else
                            {
                                throw;  // otherwise, most likelyf a 401.
                            }
                        }
                    }

                    if (menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.OFFLINE)
                    {
                        // Opened only for the offline read and closed right after it; the finally
                        // block disposes it again if the read throws.
                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        // Deliberately use a separate 'if' for offline retrieval here.  When the above 'if' completes, it may trigger a fall-back to
                        // OFFLINE mode, and we want to make sure the data is retrieved.
                        mlstDynamicTableFieldV10s = this.LoadDynamicTableRecordsFromDatabase(sqlMobileProSqliteConnectionV10);
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }

                    // Lookup and custom tables never show workflow buttons, so the setting is read
                    // only in the other modes.
                    if (!menmTableMode.Equals(TABLEMODE.LOOKUPFORMFIELD) && !menmTableMode.Equals(TABLEMODE.CUSTOM))
                    {
                        // Retrieve the status of the MobileProApplicationSettings and if the Table Row Workflow buttons are enabled (we will enable them AFTER
                        // we load the table rows themselves, in the next 'for' statement below.
                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                        // A missing setting leaves the buttons off; an existing one turns them on
                        // only when its value is "yes", compared case-insensitively.
                        if (fptApplicationSettingStoreV10.ApplicationSettingExists(sqlMobileProSqliteConnectionV10, "MobilePro.EnableTableRowWorkFlowButtons"))
                        {
                            blnEnableTableRowWFBtns = string.Equals(fptApplicationSettingStoreV10.FetchApplicationSettingValue(sqlMobileProSqliteConnectionV10, "MobilePro.EnableTableRowWorkFlowButtons"), "yes", StringComparison.OrdinalIgnoreCase);
                        }

                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }

                    // Load the records into the fields that have been made visible
                    for (int intTableRowIndex = 0; intTableRowIndex < mintPageSize; intTableRowIndex++)
                    {
                        // Slots beyond the page's record count are hidden; for example a page size
                        // of 10 with 4 records shows slots 0–3 and hides slots 4–9, and a null
                        // list hides all slots.
                        if (mlstDynamicTableFieldV10s != null && intTableRowIndex < mlstDynamicTableFieldV10s.Count)
                        {
                            mlstTableRowViewV10s[intTableRowIndex].IsVisible = true;

                            // Assign the row to the TableRow.  This will be passed-into the Popup or Call Method later in OnXxamTableRowGrid_Tapped
                            mlstTableRowViewV10s[intTableRowIndex].mdicDynamicTableRecordV10 = mlstDynamicTableFieldV10s[intTableRowIndex];

                            // Enable the TableRow Workflow buttons if this feature is enabled.
                            if (blnEnableTableRowWFBtns)
                            {
                                // The workflow toolbar is loaded per row after the record is
                                // assigned to it.
                                await mlstTableRowViewV10s[intTableRowIndex].LoadTableRowWorkflowToolbar();
                            }

                            xxamSyncErrorIconFrame = mlstTableRowViewV10s[intTableRowIndex].FindByName<Frame>("xxamSyncErrorIconFrame");
                            // The sync-error icon shows when the record has a
                            // MOBILEPROSYNCERROROCCURRED value of 1.
                            xxamSyncErrorIconFrame.IsVisible = mlstDynamicTableFieldV10s[intTableRowIndex].ContainsKey("MOBILEPROSYNCERROROCCURRED") && (int?)mlstDynamicTableFieldV10s[intTableRowIndex]["MOBILEPROSYNCERROROCCURRED"].ValueInt == 1;
                            xxamUnreadIconFrame = mlstTableRowViewV10s[intTableRowIndex].FindByName<Frame>("xxamUnreadIconFrame");
                            // The unread icon is shown only when the sync-error icon is not, so at
                            // most one of the two icons appears on a row.
                            xxamUnreadIconFrame.IsVisible = !xxamSyncErrorIconFrame.IsVisible && mlstDynamicTableFieldV10s[intTableRowIndex].ContainsKey("MOBILEPROISUNREAD") && (int?)mlstDynamicTableFieldV10s[intTableRowIndex]["MOBILEPROISUNREAD"].ValueInt == 1;

                            // Every field definition must resolve to a value; if the row has no
                            // view for a field or the record lacks it, an exception naming the
                            // field and the record ID aborts the whole load.
                            foreach (TableFieldModelV10 sqlTableFieldModelV10 in mlstTableFieldModelV10)
                            {
                                // Unbound image fields take their value from the default value with the row's parameters replaced
                                if (sqlTableFieldModelV10.menmBindingType == FieldBindingType.Unbound && sqlTableFieldModelV10.menmControlType == FieldControlType.Image)
                                {
                                    DynamicTableFieldV10 sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();

                                    // Unbound image fields get their value from the field's
                                    // default value with the record's parameters replaced, and the
                                    // same text is passed as both arguments.
                                    sqlDynamicTableFieldV10.Initialize(mxamParentCenterPageV10.ReplaceParameters(sqlTableFieldModelV10.mstrDefaultValue, mlstDynamicTableFieldV10s[intTableRowIndex]),
                                                                       mxamParentCenterPageV10.ReplaceParameters(sqlTableFieldModelV10.mstrDefaultValue, mlstDynamicTableFieldV10s[intTableRowIndex]));
                                    mlstTableRowViewV10s[intTableRowIndex].mdicTableFieldViewV10s[sqlTableFieldModelV10.mstrFieldName].DynamicTableFieldV10 = sqlDynamicTableFieldV10;
                                }
                                else if (mlstTableRowViewV10s[intTableRowIndex].mdicTableFieldViewV10s.ContainsKey(sqlTableFieldModelV10.mstrFieldName) && mlstDynamicTableFieldV10s[intTableRowIndex].ContainsKey(sqlTableFieldModelV10.mstrFieldName))
                                {
                                    // Bound fields take the record's own field object when both
                                    // the row's view and the record have that field name.
                                    mlstTableRowViewV10s[intTableRowIndex].mdicTableFieldViewV10s[sqlTableFieldModelV10.mstrFieldName].DynamicTableFieldV10 = mlstDynamicTableFieldV10s[intTableRowIndex][sqlTableFieldModelV10.mstrFieldName];
                                }
                                else
                                {
                                    // Trying to access a field that doesn't exist
                                    throw new Exception("Field '" + sqlTableFieldModelV10.mstrFieldName + "' was not found when loading from the base table '" + msqlTableDefModelV10.mstrBaseTable + "'.\n" +
                                                        "Record ID: '" + Convert.ToString(mlstDynamicTableFieldV10s[intTableRowIndex][msqlTableDefModelV10.mstrIDField].Value) + "'");
                                }
                            }

                            if (menmRowSelectionMode == ROWSELECTIONMODE.MULTI)
                            {
                                // The checkbox is set from mdicMultiSelectedDynamicTableRecordV10s
                                // by the row's ID, so ticks made on other pages come back when
                                // those pages reload.
                                xxamCheckbox = mlstTableRowViewV10s[intTableRowIndex].FindByName<CheckBox>("xxamCheckbox");

                                if (this.mdicMultiSelectedDynamicTableRecordV10s.ContainsKey(GetTableRowIDValue(this.mlstTableRowViewV10s[intTableRowIndex])))
                                {
                                    xxamCheckbox.IsChecked = true;
                                }
                                else
                                {
                                    xxamCheckbox.IsChecked = false;
                                }

                                // Refreshes the selection count and colours, which the ticks
                                // restored above may change.
                                UpdateMultiSelectHeader();
                            }
                        }
                        else
                        {
                            // Unused slots stay in the layout but are hidden.
                            mlstTableRowViewV10s[intTableRowIndex].IsVisible = false;
                        }
                    }

                    // Grouping needs laid-out row heights; when the layout has no height yet, the
                    // SizeChanged handler attached in LoadTable groups the rows later.
                    if (mxamMProTableViewV10.IsTableGroupingEnabled(msqlTableDefModelV10) && this.xxamTableViewRecordsStackLayout.Height > 0)
                    {
                        this.GroupTableRowViews();
                    }
                }

                // Do not allow adding child records while the parent form field is protected
                xxamParentSystemFormPage = mxamParentFormTableFieldViewV10?.mxamSystemFormPage;

                // The parent form's protect expression for this field is evaluated on every call,
                // so the add button follows the parent form even when the data fetch was skipped.
                if (xxamParentSystemFormPage != null)
                {
                    blnParentProtectExpression = xxamParentSystemFormPage.EvalExpression(mxamParentFormTableFieldViewV10.ActiveFormFieldModelV10.mstrProtectExpression);
                }

                // Recomputed after data loads; in TABLEFORMFIELD mode the button is also hidden
                // while the parent page is in ADD mode or the parent field is protected, while
                // other modes depend only on the table definition flags and not being a lookup.
                xxamTableAddNewRecordButtonFrame.IsVisible = (!string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrNewRecordForm) &&
                                                                msqlTableDefModelV10.mblnAllowAdd &&
                                                                msqlTableDefModelV10.mblnSecurityAllowAdd &&
                                                                !menmTableMode.Equals(TABLEMODE.LOOKUPFORMFIELD) &&
                                                               (menmTableMode == TABLEMODE.TABLEFORMFIELD ? (mxamParentCenterPageV10.mfptCenterPageConfigV10.Mode != MODE.ADD && !blnParentProtectExpression) : true));
            }
            catch (Exception ex)
            {
                // Cleared so the next call fetches again instead of skipping with a half-filled
                // page.
                mblnDataLoaded = false;
                throw new MobileProException("Error loading '" + this.mstrTableName + "' table data.", ex, StatusMessageType.Generic);
            }
            finally
            {
                // Disposes whichever connection is still held if an exception interrupted the
                // steps above.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                MobileProApp.Instance.RequestServerSyncPause(false);
            }
        }

        /// <summary>
        /// Reads the current page from the local base table: it builds the filter and sort, selects
        /// a sort item when none is chosen, runs the count query for paging, then fetches the page.
        /// </summary>
        private List<DynamicTableRecordV10> LoadDynamicTableRecordsFromDatabase(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            List<DynamicTableRecordV10> lstDynamicTableRecordV10 = null;
            TableFieldModelV10 sqlTableFieldModelV10;
            string strSortField = string.Empty;

            try
            {
                // The tuple holds the count-query filter, the fetch filter, the positional
                // parameters and the sort-and-limit clause.
                Tuple<string, string, List<object>, string> strSQLTableDefSearchTuple = GetTableWhereClauseAndParameters(psqlMobileProSqliteConnectionV10, this.mstrLinkField, this.mobjLinkFieldValue);

                // With no sort chosen, the sort item whose field name matches the default sort
                // field, compared case-insensitively, becomes the selected one.
                if (mxamSelectedTableSortFieldItemViewV10 == null)
                {
                    strSortField = msqlTableDefModelV10.mstrDefaultSortField;

                    foreach (TableSortFieldItemViewV10 sqlTableSortFieldItemViewV10 in TableSortFieldsStackLayout.Children)
                    {
                        if (strSortField.Equals(sqlTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            mxamSelectedTableSortFieldItemViewV10 = sqlTableSortFieldItemViewV10;
                            break;
                        }
                    }

                    // It's possible that the given Sort Field does not actually reference a field in the Table Field.  This accommodates that by creating a temporary Table Field reference.
                    if (mxamSelectedTableSortFieldItemViewV10 == null)
                    {
                        // When the default sort field has no table field, a stand-alone field
                        // model whose heading and name are the sort field is created so the sort
                        // list can still show and highlight it.
                        sqlTableFieldModelV10 = MobileProVersionFactory.CreateVersionedObject<TableFieldModelV10>();
                        sqlTableFieldModelV10.mstrColumnHeading = strSortField;
                        sqlTableFieldModelV10.mstrFieldName = strSortField;

                        TableSortFieldItemViewV10 xxamTableSortFieldItemViewV10 = MobileProVersionFactory.CreateVersionedObject<TableSortFieldItemViewV10>();
                        xxamTableSortFieldItemViewV10.Initialize(sqlTableFieldModelV10, this);
                        // Inserted at the top of the sort list, ahead of the configured fields.
                        TableSortFieldsStackLayout.Children.Insert(0, xxamTableSortFieldItemViewV10);

                        mxamSelectedTableSortFieldItemViewV10 = xxamTableSortFieldItemViewV10;
                    }

                    // A default selection also takes the definition's default sort order and is
                    // highlighted in the sort popup.
                    if (mxamSelectedTableSortFieldItemViewV10 != null)
                    {
                        menmSelectedSortOrder = msqlTableDefModelV10.menmDefaultSortOrder;
                        HighlightSelectedSortField();
                    }
                }

                // The count filter is the generated clause joined with CustomFilter via " and ";
                // for example " 1 = 1" and "A = 2" give " 1 = 1 and A = 2", and a blank generated
                // clause uses CustomFilter alone.
                BuildPaging(psqlMobileProSqliteConnectionV10, string.IsNullOrWhiteSpace(strSQLTableDefSearchTuple.Item1) ? this.CustomFilter : strSQLTableDefSearchTuple.Item1 + (string.IsNullOrWhiteSpace(this.CustomFilter) ? "" : " and " + this.CustomFilter), strSQLTableDefSearchTuple.Item3);

                // The fetch uses the same filter and parameters as the count query, plus the
                // sort-and-limit clause in Item4.
                lstDynamicTableRecordV10 = fptDynamicTableStoreV10.FetchMultiple(psqlMobileProSqliteConnectionV10, msqlTableDefModelV10.mstrBaseTable, null,
                                                                                 string.IsNullOrWhiteSpace(strSQLTableDefSearchTuple.Item2) ? this.CustomFilter : strSQLTableDefSearchTuple.Item2 + (string.IsNullOrWhiteSpace(this.CustomFilter) ? "" : " and " + this.CustomFilter),
                                                                                 strSQLTableDefSearchTuple.Item3.ToArray(), strSQLTableDefSearchTuple.Item4);
            }
            catch
            {
                // Rethrows unchanged so the caller's catch wraps it with the table name.
                throw;
            }

            return lstDynamicTableRecordV10;
        }

        /// <summary>
        /// Returns the row's ID field value as text; this string is the key of
        /// mdicMultiSelectedDynamicTableRecordV10s, and it throws if the row has no record
        /// assigned.
        /// </summary>
        public string GetTableRowIDValue(TableRowViewV10 pxamTableRowViewV10)
        {
            return pxamTableRowViewV10.mdicDynamicTableRecordV10[msqlTableDefModelV10.mstrIDField].Value.ToString();
        }

        /// <summary>
        /// Forwards a tapped lookup table row to the owning form field.
        /// </summary>
        public void OnXxamLookupTableRowGrid_Tapped(TableRowViewV10 pxamTableRowViewV10)
        {
            // A lookup tap does nothing when no owning form field was given to LoadTable.
            if (mxamFormFieldViewV10 != null)
            {
                mxamFormFieldViewV10.OnXxamLookupTableRowStackLayout_Tapped(pxamTableRowViewV10);
            }

        }

        /// <summary>
        /// Called from TableRowView when Xamarin.Form.Grid fires the Tapped event
        /// </summary>
        public void OnXxamTableRowMultiSelectGrid_Tapped(TableRowViewV10 pxamTableRowViewV10)
        {
            // The handler runs only when StartUIEvent returns true, and the finally block always
            // ends the event it began.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    CheckBox xxamCheckbox = pxamTableRowViewV10.FindByName<CheckBox>("xxamCheckbox");
                    string strTableRowViewRecordID = GetTableRowIDValue(pxamTableRowViewV10);

                    // Toggles the row: an ID already in the dictionary is unticked and removed,
                    // otherwise the row is ticked and its record stored under that ID.
                    if (mdicMultiSelectedDynamicTableRecordV10s.ContainsKey(strTableRowViewRecordID))
                    {
                        xxamCheckbox.IsChecked = false;
                        mdicMultiSelectedDynamicTableRecordV10s.Remove(strTableRowViewRecordID);
                    }
                    else
                    {
                        xxamCheckbox.IsChecked = true;
                        mdicMultiSelectedDynamicTableRecordV10s.Add(strTableRowViewRecordID, pxamTableRowViewV10.mdicDynamicTableRecordV10);
                    }

                    UpdateMultiSelectHeader();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error executing multi row select procedure on <" + mstrTableName + ">", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Shows the number of selected rows; with at least one selection the header uses the
        /// accent background with white text, and with none it goes back to the light background
        /// with default and blue text.
        /// </summary>
        public void UpdateMultiSelectHeader()
        {
            xxamMultiSelectCountSpan.Text = mdicMultiSelectedDynamicTableRecordV10s.Count.ToString();

            if (mdicMultiSelectedDynamicTableRecordV10s.Count > 0)
            {
                xxamMultiSelectHeaderStackLayout.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
                xxamMultiSelectCountLabel.TextColor = Color.White;
                xxamMultiSelectCancelButton.TextColor = Color.White;
                xxamMultiSelectOKButton.TextColor = Color.White;
            }
            else
            {
                xxamMultiSelectHeaderStackLayout.BackgroundColor = (Color)Application.Current.Resources["BGColorLight"];
                xxamMultiSelectCountLabel.TextColor = (Color)Application.Current.Resources["DefaultTextColor"];
                xxamMultiSelectCancelButton.TextColor = (Color)Application.Current.Resources["BlueButtonColor"];
                xxamMultiSelectOKButton.TextColor = (Color)Application.Current.Resources["BlueButtonColor"];
            }
        }

        /// <summary>
        /// Flashes the tapped row, builds a page configuration from its record and sends a
        /// load-page message; when a page load is sent, the UI event stays open until the
        /// page-loaded message arrives.
        /// </summary>
        public async void OnXxamTableRowGrid_Tapped(TableRowViewV10 pxamTableRowViewV10)
        {
            CenterPageConfigV10 xxamCenterPage = null;
            MobileProSqliteConnectionV10 fptSqliteConnectionV10 = null;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    #region Table Row Click Animation
                    // Temporarily animate the table row background color when tapped to indicate it was selected.
                    // Animation has to wait 500ms
                    Color clrTableRowViewV10BackgroundColor = pxamTableRowViewV10.BackgroundColor;
                    // The fade to grey is awaited for 500 ms, while the fade back is not awaited,
                    // so navigation starts while the colour returns.
                    await pxamTableRowViewV10.ColorTo(clrTableRowViewV10BackgroundColor, Color.FromHex("CCC"), Color => pxamTableRowViewV10.BackgroundColor = Color, 500);
                    pxamTableRowViewV10.ColorTo(Color.FromHex("CCC"), clrTableRowViewV10BackgroundColor, Color => pxamTableRowViewV10.BackgroundColor = Color, 500);
                    #endregion

                    fptSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    // Returns null when no field defines a detail form or OnClick, and in that
                    // case nothing is sent.
                    xxamCenterPage = GenerateCenterPageConfigFromTableRow(fptSqliteConnectionV10, pxamTableRowViewV10.mdicDynamicTableRecordV10);

                    MobileProSqliteConnectionV10.Dispose(fptSqliteConnectionV10);

                    if (xxamCenterPage != null)
                    {
                        // For a child table on a form with a look-up link field, the new page gets
                        // that link field and the parent form field's formatted value, so it opens
                        // linked to the parent record.
                        if (mxamParentCenterPageV10 is SystemFormPage && mxamParentFormTableFieldViewV10 != null && !string.IsNullOrWhiteSpace(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField))
                        {
                            xxamCenterPage.LinkField = mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField;
                            xxamCenterPage.LinkValue = SysUtilsV10.FormatValue(((SystemFormPage)mxamParentCenterPageV10).GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).Value, ((SystemFormPage)mxamParentCenterPageV10).GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).DataType);
                        }

                        // mblnLoadingPage is set only after the message is sent; the page-loaded
                        // subscription later ends the UI event and clears it.
                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", xxamCenterPage);
                        mblnLoadingPage = true;
                    }
                }
                catch (Exception ex)
                {
                    // Disposes the connection if the failure happened before the earlier Dispose;
                    // the finally block disposes it again.
                    MobileProSqliteConnectionV10.Dispose(fptSqliteConnectionV10);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Center Page <" + mstrTableName + ">", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(fptSqliteConnectionV10);

                    // Ends the UI event right away only when no page load is pending, such as on
                    // error or when the row has no detail page.
                    if (!mblnLoadingPage)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }

                }
            }
        }

        /// <summary>
        /// Builds the page to open for a record from the detail field: an OnClick value has the
        /// record's parameters replaced and is turned into a configuration by the parent page;
        /// otherwise the DetailForm opens as a FORM page for the record's ID.
        /// </summary>
        public CenterPageConfigV10 GenerateCenterPageConfigFromTableRow(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, DynamicTableRecordV10 pfptDynamicTableRecordV10)
        {
            CenterPageConfigV10 xxamCenterPage = null;

            try
            {
                TableFieldModelV10 sqlTableFieldModelV10 = GetDetailFormTableFieldModelV10();

                if (sqlTableFieldModelV10 != null)
                {
                    xxamCenterPage = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();

                    if (!string.IsNullOrEmpty(sqlTableFieldModelV10.mstrOnClick))
                    {
                        // The parameters are replaced before parsing, and the configuration built
                        // from OnClick replaces the one created just above.
                        string strOnClickValueWithParametersReplaced = mxamParentCenterPageV10.ReplaceParameters(sqlTableFieldModelV10.mstrOnClick, pfptDynamicTableRecordV10);

                        // i.e. OnClick="{TableField:IssueItemTable:OnClick}"
                        xxamCenterPage = mxamParentCenterPageV10.InitializeCenterPageConfigFromOnClick(strOnClickValueWithParametersReplaced);
                    }
                    else
                    {
                        // i.e. simple DetailForm property specified
                        FormStoreV10 fptFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                        // The title comes from the form store, and the ID is the record's ID field
                        // value as text.
                        xxamCenterPage.Title = fptFormStoreV10.FetchFormTitle(psqlFPSqliteConnectionV10, sqlTableFieldModelV10.mstrDetailForm);
                        xxamCenterPage.Document = sqlTableFieldModelV10.mstrDetailForm;
                        xxamCenterPage.Type = CenterPageType.FORM;
                        xxamCenterPage.ID = pfptDynamicTableRecordV10[msqlTableDefModelV10.mstrIDField].Value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // The error names the record ID, read from the same record the configuration was
                // being built for.
                throw new MobileProException("Error generating Center Page Config for the Table Row with ID: " + pfptDynamicTableRecordV10[msqlTableDefModelV10.mstrIDField].Value.ToString(), e);
            }

            return xxamCenterPage;
        }
        /// <summary>
        /// Generates the WHERE Clause and Parameters for the Table Data fetch operation.
        /// </summary>
        /// <param name="pstrLinkField">Field linking this table to its parent record.</param>
        /// <param name="pobjLinkFieldValue">Value of the link field on the parent record.</param>
        /// <returns>TUPLE of WHERE clause (for the count query), WHERE clause (for the fetch), query parameters, and SORT and LIMIT clause</returns>
        private Tuple<string, string, List<object>, string> GetTableWhereClauseAndParameters(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrLinkField = null, object pobjLinkFieldValue = null)
        {
            // Builds the offline WHERE text, its positional parameters and the sort-and-limit
            // clause from the link values, the applied search text, the selected tab, the
            // definition's default filter and the current page.
            StringBuilder sblTableDefSearchClause = new StringBuilder("");
            StringBuilder sblTableDefSearchClause2 = new StringBuilder("");
            int intCurrentRecordIndex = 0;
            string strSecondarySortField = "";
            string strSecondarySortField2 = "";
            int intTmpParameterCount = 0;
            List<TableFieldModelV10> lstSearchableTableFieldV10s = new List<TableFieldModelV10>();
            // Link filtering needs both a field name and a non-null value.
            bool blnLinkFieldIsPopulated = !string.IsNullOrWhiteSpace(pstrLinkField) && pobjLinkFieldValue != null;
            bool blnTableSearchIsPopulated = !string.IsNullOrWhiteSpace(this.mstrCurrentTableSearchText);
            // Index 0 is the generic first tab, so only a higher index counts as a tab filter.
            bool blnTableTabFilterIsSelected = this.xxamTableTabPicker.SelectedIndex > 0;
            List<object> arlstTmpParameters = new List<object>();
            string wht = string.Empty;
            string wholeStr = string.Empty;
            // Create the WHERE clause to retrieve the records.

            sblTableDefSearchClause = new StringBuilder(@"");
            sblTableDefSearchClause2 = new StringBuilder(@"");

            // #1. No link field, search or tab filter - all records
            if (string.IsNullOrWhiteSpace(pstrLinkField) && !blnTableSearchIsPopulated && !blnTableTabFilterIsSelected)
            {
                // With no link, search or tab, the clause " 1 = 1" matches all rows, and the
                // default filter may still be added below.
                sblTableDefSearchClause.Append(" 1 = 1");
            }
            // #2. If there's no linking field, and a TableForm maintains this table, and the link field is null, the form field's value is not defined (i.e. saved) yet,
            // so return 0 records.  This will happen on an AddForm that has a child table on it.
            // Execution flow might look a bit convoluted here, but this is to accommodate the Add New Record flow.
            else if (!string.IsNullOrWhiteSpace(pstrLinkField) && pobjLinkFieldValue == null && menmTableMode == TABLEMODE.TABLEFORMFIELD)
            {
                // " 1 = 0" matches no row, so the child table of an unsaved record shows empty.
                sblTableDefSearchClause.Append(" 1 = 0");
            }
            // #3. Filter by link field, search text and selected tab
            else
            {
                //                                  Load the link field
                if (blnLinkFieldIsPopulated)
                {
                    // The link value is the first parameter, matching the @LinkValue placeholder.
                    sblTableDefSearchClause.Append(pstrLinkField + " = @LinkValue");
                    arlstTmpParameters.Add(pobjLinkFieldValue);
                }

                // #4.
                if (blnTableSearchIsPopulated)
                {
                    //                              Only load SEARCHABLE fields
                    lstSearchableTableFieldV10s = this.mlstTableFieldModelV10.FindAll(sqlTableFieldModelV10 => sqlTableFieldModelV10.mblnSearchable && !(sqlTableFieldModelV10.menmBindingType == FieldBindingType.Unbound));

                    // Only searchable, bound fields are searched; if there are none the search
                    // text adds no condition.
                    if (lstSearchableTableFieldV10s.Count > 0)
                    {
                        if (blnLinkFieldIsPopulated)
                        {
                            sblTableDefSearchClause.Append(" AND ");
                        }

                        foreach (TableFieldModelV10 sqlSearchableTableFieldModelV10 in lstSearchableTableFieldV10s)
                        {
                            // The counter both numbers the placeholders and places the brackets;
                            // for fields A and B with text "ab" it yields " (A like @FilterValue1
                            // OR B like @FilterValue2)" and adds "%ab%" twice to the parameters.
                            intTmpParameterCount += 1;

                            if (intTmpParameterCount == 1)
                            {
                                sblTableDefSearchClause.Append(" (");
                            }
                            else
                            {
                                sblTableDefSearchClause.Append(" OR ");
                            }

                            // Hardcoded LIKE
                            sblTableDefSearchClause.Append(sqlSearchableTableFieldModelV10.mstrFieldName + " like @FilterValue" + intTmpParameterCount);
                            arlstTmpParameters.Add("%" + this.mstrCurrentTableSearchText + "%");

                            if (intTmpParameterCount == lstSearchableTableFieldV10s.Count)
                            {
                                sblTableDefSearchClause.Append(")");
                            }
                        }
                    }
                }

                // If a tab is selected other than the 'All' tab
                if (blnTableTabFilterIsSelected)
                {
                    // The "Selected Rows" tab filters on the ticked IDs and takes precedence over
                    // any query that tab might carry.
                    if (this.menmRowSelectionMode == ROWSELECTIONMODE.MULTI && ((TableTabModelV10)this.xxamTableTabPicker.SelectedItem).mstrTabName == "MultiRowSelectionSelectedRows")
                    {
                        // When a clause has already been written, " AND " is needed first. Like
                        // the default-filter joining below, this checks the builder length.
                        if (sblTableDefSearchClause.Length > 0)
                        {
                            sblTableDefSearchClause.Append(" AND ");
                        }

                        // The IDs are written into the clause as quoted text with each single
                        // quote doubled, not passed as parameters.
                        sblTableDefSearchClause.Append(" (" + msqlTableDefModelV10.mstrIDField + " in ('" + string.Join("','", this.mdicMultiSelectedDynamicTableRecordV10s.Keys.Select(strSelectedRecordID => strSelectedRecordID.Replace("'", "''"))) + "'))");
                    }
                    else if (!string.IsNullOrWhiteSpace(((TableTabModelV10)this.xxamTableTabPicker.SelectedItem).mstrQuery))
                    {
                        if (sblTableDefSearchClause.Length > 0)
                        {
                            sblTableDefSearchClause.Append(" AND ");
                        }

                        // Any other tab adds its stored query in parentheses, joined with " AND "
                        // when a condition already exists.
                        sblTableDefSearchClause.Append(" (" + ((TableTabModelV10)this.xxamTableTabPicker.SelectedItem).mstrQuery + ")");
                    }
                }
            }

            // Append filters specified from the Table Definition screen, ONLY if some search / tab criteria haven't already been specified
            // i.e. if searching by linked field or doing Table Record Filtering of some sort.
            if (!blnTableTabFilterIsSelected && !string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrDefaultFilter))
            {
                // The definition's default filter applies only when no tab is chosen, and it is
                // joined with " and " when the clause is not empty.
                if (sblTableDefSearchClause.Length > 0)
                {
                    sblTableDefSearchClause.Append(" and ");
                }

                // Bracketed user tokens in the default filter are replaced first, as done by
                // ReplaceTableDefaultFilterParameters.
                sblTableDefSearchClause.Append(ReplaceTableDefaultFilterParameters(msqlTableDefModelV10.mstrDefaultFilter));
            }

            wht = sblTableDefSearchClause.ToString();
            // The row offset of the page; for example page 2 with 10 rows per page starts at row
            // 10.
            intCurrentRecordIndex = (this.mintCurrentPageNumber - 1) * this.mintPageSize;

            // Build the sort and paging part of the query.

            sblTableDefSearchClause2.Append("{0} {1} {2} {3}");

            // Becomes ", " plus the secondary sort field, or empty when the definition has none.
            strSecondarySortField2 = string.IsNullOrEmpty(msqlTableDefModelV10.mstrSecondarySortField) ? "" : ", " + msqlTableDefModelV10.mstrSecondarySortField;

            // If ORDER BY is done on the Child Table, an extra sorting param is added in the query to ensure the correct data is returned.
            if (!string.Equals(msqlTableDefModelV10.mstrDefaultSortField, msqlTableDefModelV10.mstrIDField) && !string.Equals(msqlTableDefModelV10.mstrSecondarySortField, msqlTableDefModelV10.mstrIDField))
            {
                // The ID field is added as the last sort key unless it is already the default or
                // secondary sort field, so rows with equal sort values keep one order across
                // pages.
                strSecondarySortField = ", " + msqlTableDefModelV10.mstrIDField;
            }

            string strSortField = msqlTableDefModelV10.mstrDefaultSortField;
            string strSortOrder = msqlTableDefModelV10.menmDefaultSortOrder.ToString();

            // A selected sort field replaces the default only while its order is ASC or DESC.
            if (mxamSelectedTableSortFieldItemViewV10 != null && menmSelectedSortOrder != SortOrder.UNDEFINED)
            {
                strSortField = mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName;
                strSortOrder = menmSelectedSortOrder.ToString();
            }

            // With sort field F in ASC order, secondary field S, ID field I, page 3 and size 10,
            // the formatted clause reads "F ASC , S , I LIMIT 20, 10".
            sblTableDefSearchClause2.Append(" LIMIT {4}, {5}");
            wholeStr = sblTableDefSearchClause.ToString();

            wht = sblTableDefSearchClause2.ToString();
            wht = string.Format(wht, strSortField, strSortOrder, strSecondarySortField2, strSecondarySortField, intCurrentRecordIndex, this.mintPageSize);

            // Both filter items hold the same clause, so the count and the fetch use identical
            // conditions and parameters.
            return Tuple.Create(wholeStr, wholeStr, arlstTmpParameters, wht);
        }

        /// <summary>
        /// Counts the matching base-table rows and derives the page count; for example 23 rows with
        /// size 10 give ceiling(2.3) = 3 pages, and 0 rows give 1 page.
        /// </summary>
        private void BuildPaging(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrWhereClause, List<object> lstWhereClauseQueryParameters)
        {
            StringBuilder sblPageQuery = new StringBuilder("");
            sblPageQuery.Append("SELECT COUNT(*) FROM {0}");

            if (!string.IsNullOrWhiteSpace(pstrWhereClause))
            {
                sblPageQuery.Append(" WHERE " + pstrWhereClause);
            }

            string strCountQueryStatement = sblPageQuery.ToString();
            // The base table name fills the {0} placeholder of the count query.
            strCountQueryStatement = string.Format(strCountQueryStatement, msqlTableDefModelV10.mstrBaseTable);
            // The parameter list must be in the same order as the placeholders written by
            // GetTableWhereClauseAndParameters.
            mlngTotalRows = psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(strCountQueryStatement, lstWhereClauseQueryParameters.ToArray());
            mintPageCount = mlngTotalRows > 0 ? Convert.ToInt32(Math.Ceiling(Convert.ToDouble(this.mlngTotalRows) / Convert.ToDouble(mintPageSize))) : 1;

            BuildPagingToolbar();
        }

        /// <summary>
        /// Lets other code supply a row total, for instance from an online read; a negative total
        /// counts as 0, which gives one page.
        /// </summary>
        public void BuildPagingToolbar(int pintTotalRows)
        {
            this.mlngTotalRows = pintTotalRows > -1 ? pintTotalRows : 0;
            mintPageCount = mlngTotalRows > 0 ? Convert.ToInt32(Math.Ceiling(Convert.ToDouble(this.mlngTotalRows) / Convert.ToDouble(mintPageSize))) : 1;
            BuildPagingToolbar();
        }

        /// <summary>
        /// Writes the page and row labels, then hides and disables first/previous on page 1 and
        /// next/last on the final page, so a single page hides all four buttons.
        /// </summary>
        private void BuildPagingToolbar()
        {
            xxamCurrentPageLabel.Text = "Page " + mintCurrentPageNumber + " of " + mintPageCount;
            xxamTotalRowsLabel.Text = "Total " + mlngTotalRows + " rows";

            if (mintCurrentPageNumber == 1)
            {
                xxamFirstPageButton.Opacity = 0;
                xxamPrevPageButton.Opacity = 0;
                xxamFirstPageButton.IsEnabled = false;
                xxamPrevPageButton.IsEnabled = false;
            }
            else
            {
                xxamFirstPageButton.Opacity = 1;
                xxamPrevPageButton.Opacity = 1;
                xxamFirstPageButton.IsEnabled = true;
                xxamPrevPageButton.IsEnabled = true;
            }

            if (mintCurrentPageNumber == mintPageCount)
            {
                xxamLastPageButton.Opacity = 0;
                xxamNextPageButton.Opacity = 0;
                xxamLastPageButton.IsEnabled = false;
                xxamNextPageButton.IsEnabled = false;
            }
            else
            {
                xxamLastPageButton.Opacity = 1;
                xxamNextPageButton.Opacity = 1;
                xxamLastPageButton.IsEnabled = true;
                xxamNextPageButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the new-record form of the table in ADD mode, after the OnAddNew hook agrees,
        /// inside a UI event that always ends in finally.
        /// </summary>
        private void OnXxamTableAddNewRecordButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (OnAddNew())
                    {
                        CenterPageConfigV10 addNewRecordCenterPage = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                        // No ID is passed, since the record does not exist yet.
                        addNewRecordCenterPage.ID = null;
                        addNewRecordCenterPage.Title = "New - " + this.msqlTableDefModelV10.mstrTitle;
                        addNewRecordCenterPage.Type = CenterPageType.FORM;
                        addNewRecordCenterPage.Document = this.msqlTableDefModelV10.mstrNewRecordForm;
                        addNewRecordCenterPage.Mode = MODE.ADD;

                        // A child table on a form passes the parent's look-up link field and
                        // formatted value, so the new record can be linked to the parent.
                        if (mxamParentCenterPageV10 is SystemFormPage && mxamParentFormTableFieldViewV10 != null && !string.IsNullOrWhiteSpace(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField))
                        {
                            addNewRecordCenterPage.LinkField = mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField;
                            addNewRecordCenterPage.LinkValue = SysUtilsV10.FormatValue(((SystemFormPage)mxamParentCenterPageV10).GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).Value, ((SystemFormPage)mxamParentCenterPageV10).GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).DataType);
                        }

                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", addNewRecordCenterPage);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to add new record from Table.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Hook that subclasses can override; returning false stops the new-record page from
        /// opening.
        /// </summary>
        protected virtual bool OnAddNew()
        {
            return true;
        }

        /// <summary>
        /// Moves one page forward and reloads; the toolbar disables this button on the last page.
        /// </summary>
        private async void OnXxamNextPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                mintCurrentPageNumber += 1;
                // Cleared so LoadTableData fetches the new page instead of skipping.
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true, "Loading page " + mintCurrentPageNumber + " of " + mintPageCount);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading '" + this.mstrTableName + "' table data.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        private async void OnXxamFirstPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Going back to page 1 keeps the current sort, search and tab.
                mintCurrentPageNumber = 1;
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true, "Loading page " + mintCurrentPageNumber + " of " + mintPageCount);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading first page of '" + this.mstrTableName + "' table data.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        private async void OnXxamLastPageButton_Clicked(object sender, EventArgs e)
        {

            try
            {
                // The last page number is the page count worked out by the latest paging update.
                mintCurrentPageNumber = mintPageCount;
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true, "Loading page " + mintCurrentPageNumber + " of " + mintPageCount);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading last page of '" + this.mstrTableName + "' table data.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        private async void OnXxamPrevPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The toolbar disables this button on page 1.
                mintCurrentPageNumber -= 1;
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true, "Loading page " + mintCurrentPageNumber + " of " + mintPageCount);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading previous page of '" + this.mstrTableName + "' table data.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        /// <summary>
        /// A tab change restarts at page 1 under the new filter; the analytics event is logged only
        /// when that service exists.
        /// </summary>
        private async void OnXxamTableTabPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("table_tab_changed");
                mintCurrentPageNumber = 1;
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading data for '" + this.mstrTableName + "' table.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        /// <summary>
        /// Clears the applied search and reloads page 1; the entry handler is turned off while the
        /// text is emptied and turned back on after the reload, and the search button replaces the
        /// clear button.
        /// </summary>
        private async void OnXxamTableSearchClearButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                mblnTableSearchEntryTextChangedEventEnabled = false;
                this.mstrCurrentTableSearchText = "";
                xxamTableSearchEntry.Text = "";
                mintCurrentPageNumber = 1;
                mblnDataLoaded = false;
                await ShowLoadingIndicator(true, "Loading page " + mintCurrentPageNumber + " of " + mintPageCount);
                await LoadTableData();
                await ScrollToTop();
                mblnTableSearchEntryTextChangedEventEnabled = true;
                xxamTableSearchButton.IsVisible = true;
                xxamTableSearchClearButton.IsVisible = false;
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading search results for '" + this.mstrTableName + "' table.", ex, StatusMessageType.Generic);
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        // Handles the text chnaged event of the table search box
        // 1. Put the timer delay to prevent a table data reload on each keypress
        // 2. Show '[x] Clear' button in place of '/[^] Search' button if any text is written in search box
        private void OnXxamTableSearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounces typing: each change starts a 500 ms one-shot timer that searches only if
            // the entry still holds the text seen when the timer started; typing "a" then "ab"
            // quickly makes the first timer skip and the second search for "ab".
            if (mblnTableSearchEntryTextChangedEventEnabled)
            {
                string strSearchText = xxamTableSearchEntry.Text;

                // The callback returns false, so each timer fires once.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), (Func<bool>)(() =>
                {
                    // Only search if the text hasn't changed since the timer was started
                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (strSearchText == xxamTableSearchEntry.Text)
                        {
                            await PerformTableSearch();
                        }
                    });

                    // return false to shutdown the timer
                    return false;
                }));
            }
        }

        /// <summary>
        /// Swaps the search and clear buttons based on the entry, applies its text as the search,
        /// and reloads page 1; errors are passed on to the caller after the loading overlay is
        /// hidden.
        /// </summary>
        private async Task PerformTableSearch()
        {
            try
            {

                xxamTableSearchButton.IsVisible = string.IsNullOrWhiteSpace(xxamTableSearchEntry.Text);
                xxamTableSearchClearButton.IsVisible = !xxamTableSearchButton.IsVisible;
                this.mstrCurrentTableSearchText = xxamTableSearchEntry.Text;
                mblnDataLoaded = false;
                mintCurrentPageNumber = 1;
                await ShowLoadingIndicator(true);
                await LoadTableData();
                await ScrollToTop();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                await ShowLoadingIndicator(false);
            }
        }

        /// <summary>
        /// Runs the search from the search button; the default arguments let the barcode handler
        /// call it directly, and errors are shown in a dialogue.
        /// </summary>
        private async void OnXxamTableSearchEntry_Clicked(object sender = null, EventArgs e = null)
        {
            try
            {
                await PerformTableSearch();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading search results for '" + this.mstrTableName + "' table.", ex, StatusMessageType.Generic);
            }

        }

        /// <summary>
        /// In portrait a left swipe asks the main page to show its history page; landscape swipes
        /// are ignored.
        /// </summary>
        private void OnXxamTableViewScrollView_SwipedLeft(object sender, EventArgs pEventArgs)
        {
            // Ensure this is being executed when in portrait mode
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE", pEventArgs);
            }
        }

        /// <summary>
        /// In portrait a right swipe asks the main page to show its menu page.
        /// </summary>
        private void OnXxamTableViewScrollView_SwipedRight(object sender, EventArgs pEventArgs)
        {
            // Ensure this is being executed when in portrait mode
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE", pEventArgs);
            }
        }

        /// <summary>
        /// Checks camera permission, scans a barcode with the ZXing scanner and searches the table
        /// for the scanned text.
        /// </summary>
        private async void OnXxamTableSearchBarcodeButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await AttachmentUtilities.CheckAndRequestCameraPermissionAsync();
                Result xxamResult = await new MobileBarcodeScanner().Scan();

                // Nothing changes when the scanner returns no result.
                if (xxamResult != null)
                {
                    xxamTableSearchEntry.Text = xxamResult.Text;
                    OnXxamTableSearchEntry_Clicked();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading Barcode Scanner", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamTableSortByColumnButton_Clicked(object sender, EventArgs e)
        {
            // Opens the popup that lists the sort fields built in LoadTableUI.
            trkFieldListPopup.IsOpen = true;
        }


        /// <summary>
        /// Updates the selected sort item to match menmSelectedSortOrder: UNDEFINED removes the
        /// highlight and clears the selection, while ASC or DESC highlights it with the arrow
        /// turned 90 or -90 degrees and the sort button flipped 180 for ASC.
        /// </summary>
        private void HighlightSelectedSortField()
        {
            if (mxamSelectedTableSortFieldItemViewV10 != null)
            {
                Image xxamTableSortFieldItemDirectionImage = mxamSelectedTableSortFieldItemViewV10.FindByName<Image>("xxamTableSortFieldItemDirectionImage");
                Label xxamTableSortFieldItemLabel = mxamSelectedTableSortFieldItemViewV10.FindByName<Label>("xxamTableSortFieldItemLabel");

                Image xxamTableSortByColumnButton = xxamTableSortByColumnButtonFrame.FindByName<Image>("xxamTableSortByColumnButton");

                if (menmSelectedSortOrder == SortOrder.UNDEFINED)
                {
                    xxamTableSortFieldItemDirectionImage.IsVisible = false;
                    mxamSelectedTableSortFieldItemViewV10.BackgroundColor = Color.White;
                    xxamTableSortFieldItemLabel.TextColor = (Color)Application.Current.Resources["DefaultTextColor"];
                    xxamTableSortFieldItemDirectionImage.Rotation = 90;
                    xxamTableSortByColumnButton.RotationX = 0;
                    trkFieldListPopup.VerticalOffset = 36;
                    mxamSelectedTableSortFieldItemViewV10 = null;
                }
                else
                {
                    xxamTableSortFieldItemDirectionImage.IsVisible = true;
                    mxamSelectedTableSortFieldItemViewV10.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
                    xxamTableSortFieldItemLabel.TextColor = Color.White;
                    xxamTableSortFieldItemDirectionImage.Rotation = (menmSelectedSortOrder == SortOrder.ASC ? 90 : -90);
                    xxamTableSortByColumnButton.RotationX = (menmSelectedSortOrder == SortOrder.ASC ? 180 : 0);

                    if (Device.RuntimePlatform == "Android")
                    {
                        // On Android the popup offset follows the button's flip: 8 for ascending
                        // and 36 for descending.
                        trkFieldListPopup.VerticalOffset = (menmSelectedSortOrder == SortOrder.ASC ? 8 : 36);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the highlight from the selected sort item and clears both the selection and the
        /// order; when nothing is selected it leaves everything as it is.
        /// </summary>
        private void ResetSelectedSort()
        {
            if (mxamSelectedTableSortFieldItemViewV10 != null)
            {
                mxamSelectedTableSortFieldItemViewV10.BackgroundColor = Color.White;
                Image xxamTableSortFieldItemDirectionImage = mxamSelectedTableSortFieldItemViewV10.FindByName<Image>("xxamTableSortFieldItemDirectionImage");
                xxamTableSortFieldItemDirectionImage.IsVisible = false;
                Label xxamTableSortFieldItemLabel = mxamSelectedTableSortFieldItemViewV10.FindByName<Label>("xxamTableSortFieldItemLabel");
                xxamTableSortFieldItemLabel.TextColor = (Color)Application.Current.Resources["DefaultTextColor"];
                xxamTableSortFieldItemDirectionImage = mxamSelectedTableSortFieldItemViewV10.FindByName<Image>("xxamTableSortFieldItemDirectionImage");
                xxamTableSortFieldItemDirectionImage.Rotation = 90;
                mxamSelectedTableSortFieldItemViewV10 = null;
                menmSelectedSortOrder = SortOrder.UNDEFINED;
            }
        }

        /// <summary>
        /// Cycles the sort: tapping a new field sorts it ascending, tapping the same field switches
        /// ASC and DESC, and an undefined order becomes ASC; for example A, A, B gives A ascending,
        /// then A descending, then B ascending; the page number is kept and the data reloads.
        /// </summary>
        public async void OnTableSortFieldItem_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    TableSortFieldItemViewV10 xxamTableSortFieldItemViewV10Object = (TableSortFieldItemViewV10)sender;

                    if (mxamSelectedTableSortFieldItemViewV10 != null && mxamSelectedTableSortFieldItemViewV10 != xxamTableSortFieldItemViewV10Object)
                    {
                        // The old item is cleared before the new one is selected, so only one sort
                        // item is highlighted at a time.
                        ResetSelectedSort();
                        menmSelectedSortOrder = SortOrder.ASC;
                        mxamSelectedTableSortFieldItemViewV10 = xxamTableSortFieldItemViewV10Object;
                        HighlightSelectedSortField();
                    }
                    else
                    {
                        if (menmSelectedSortOrder == SortOrder.DESC)
                        {
                            menmSelectedSortOrder = SortOrder.ASC;
                        }
                        else if (menmSelectedSortOrder == SortOrder.ASC)
                        {
                            menmSelectedSortOrder = SortOrder.DESC;
                        }
                        else
                        {
                            menmSelectedSortOrder = SortOrder.ASC;
                        }

                        mxamSelectedTableSortFieldItemViewV10 = xxamTableSortFieldItemViewV10Object;

                        HighlightSelectedSortField();
                    }

                    // Cleared so LoadTableData reads the page again with the new order.
                    mblnDataLoaded = false;
                    trkFieldListPopup.IsOpen = false;
                    await ShowLoadingIndicator(true);
                    await LoadTableData();
                    await ScrollToTop();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error sorting table data.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    await ShowLoadingIndicator(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Replaces bracketed user tokens in a default filter, case-insensitively: one is replaced
        /// with the user's employee code and the other with the user ID; other bracketed text stays
        /// as it is, and a null filter gives an empty string.
        /// </summary>
        public string ReplaceTableDefaultFilterParameters(string pstrDefaultFilter)
        {
            if (pstrDefaultFilter == null)
            {
                return string.Empty;
            }

            string strTableDefaultFilter = pstrDefaultFilter;
            string param = string.Empty;

            // The non-greedy pattern matches each bracketed token on its own, so "[x] and [y]"
            // yields two matches.
            Regex r = new Regex(@"\[(.*?)\]", RegexOptions.IgnoreCase);
            MatchCollection mc = r.Matches(strTableDefaultFilter);

            foreach (Match ma in mc)
            {
                try
                {
                    switch (ma.Value.ToLowerInvariant())
                    {
                        case "[userprofile.filtervalue]":
                            strTableDefaultFilter = strTableDefaultFilter.Replace(ma.Value, MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);
                            break;
                        case "[ralriveluserid]":
                            strTableDefaultFilter = strTableDefaultFilter.Replace(ma.Value, MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID);
                            break;
                    }
                }
                catch (Exception)
                {
                    // If reading the user profile throws, the token is replaced with a "Not Found"
                    // message text instead of a value.
                    strTableDefaultFilter = strTableDefaultFilter.Replace(ma.Value, "Field " + param + " Not Found");
                }
            }

            return strTableDefaultFilter;
        }

        /// <summary>
        /// Cancels a multi-select lookup; only an email form field owner is told, and any other
        /// owner is ignored.
        /// </summary>
        public async virtual void OnXxamMultiSelectCancelButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Only applies to EmailFields
                    if ((mxamFormFieldViewV10 != null) && (mxamFormFieldViewV10 is EmailFormFieldViewV10))
                    {
                        await ((EmailFormFieldViewV10)mxamFormFieldViewV10).OnXxamMultiSelectLookupTableCancelButton_Tapped();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error cancelling multi select Lookup.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Hands every ticked record to an email form field owner; any other owner is ignored.
        /// </summary>
        public async virtual void OnXxamMultiSelectOKButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Only applies to EmailFields
                    if ((mxamFormFieldViewV10 != null) && (mxamFormFieldViewV10 is EmailFormFieldViewV10))
                    {
                        await ((EmailFormFieldViewV10)mxamFormFieldViewV10).SetEmailFormFieldValue(this.mdicMultiSelectedDynamicTableRecordV10s);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting selected rows.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Retries online retrieval for a table that has both a transfer and a base table and is
        /// currently offline; resetting the mode to UNDEFINED makes LoadTableData probe the server
        /// again.
        /// </summary>
        private async void OnXxamTableOnlineOfflineIndicatorButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Can only toggle ON if this TableDef has Communication entry defined
                    if (mxamMProTableViewV10.TableDefTransferNameExists(msqlTableDefModelV10) && !string.IsNullOrWhiteSpace(msqlTableDefModelV10.mstrBaseTable) && menmTabelDataRetrievalMode == TABLEDATARETRIEVALMODE.OFFLINE)
                    {
                        // UNDEFINED is what makes LoadTableData check server availability again
                        // before choosing ONLINE or OFFLINE.
                        menmTabelDataRetrievalMode = TABLEDATARETRIEVALMODE.UNDEFINED;

                        mblnDataLoaded = false;
                        await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy("");
                        await LoadTableData();
                    }

                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while loading table data.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    await MobileProApp.Instance.ActivityIndicatorPage.DequeuePageIsBusy();
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        #region Table Group Row Views Method

        /// <summary>
        /// Shows a group header on each visible row whose header text differs from the row before,
        /// hides it on the others, and records each group's start Y; for rows A, A, B of height 100
        /// it stores A at 0 and B at 240, then reverses both lists.
        /// </summary>
        private void GroupTableRowViews()
        {
            Label xxamRowHeaderFieldNameLabel;
            Label xxamRowHeaderFieldValueLabel;
            Grid xxamTableRowGrid;
            Frame xxamRowHeaderFrame;
            string strPrevRowHeaderText = null;
            string tmpColumnHeading = "";
            double dblTotalTableRowViewHeights = 0;
            GridLength gl40 = new GridLength(40);
            GridLength gl0 = new GridLength(0);
            int intIndex = 0;

            try
            {
                // Both lists are rebuilt from scratch on each call, since a new page or sort
                // changes the groups.
                mlstTableRowGroupedHeaderText.Clear();
                mlstTableRowViewGroupedPositionY.Clear();

                // if plsSortField is null, most likely this is an intialization request for the table's default record AND default sort criteria
                // so we will simply default to the table defs mstrDefaultSortField value as the tmpColumnHeading
                if (mxamSelectedTableSortFieldItemViewV10 == null)
                {
                    // With no sort selected the heading comes from the default sort field; if no
                    // field matches, the lookup throws, and the catch below hides the group
                    // header.
                    tmpColumnHeading = mlstTableFieldModelV10.Find(sqlTableFieldModelV10 => sqlTableFieldModelV10.mstrFieldName.Equals(msqlTableDefModelV10.mstrDefaultSortField, StringComparison.OrdinalIgnoreCase)).mstrColumnHeading;
                }
                else
                {
                    tmpColumnHeading = mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrColumnHeading;
                }

                foreach (TableRowViewV10 tmpPrevTableRowViewV10 in this.xxamTableViewRecordsStackLayout.Children)
                {
                    if (tmpPrevTableRowViewV10.IsVisible)
                    {
                        xxamTableRowGrid = tmpPrevTableRowViewV10.FindByName<Grid>("xxamTableRowGrid");
                        xxamRowHeaderFrame = tmpPrevTableRowViewV10.FindByName<Frame>("xxamRowHeaderFrame");
                        xxamRowHeaderFieldNameLabel = tmpPrevTableRowViewV10.FindByName<Label>("xxamRowHeaderFieldNameLabel");
                        xxamRowHeaderFieldValueLabel = tmpPrevTableRowViewV10.FindByName<Label>("xxamRowHeaderFieldValueLabel");

                        // If the Row has a new Header Text...
                        if (strPrevRowHeaderText != tmpPrevTableRowViewV10.mstrRowHeaderText)
                        {
                            // If the Row is hidden
                            if (xxamTableRowGrid.RowDefinitions[0].Height.Equals(gl0))
                            {
                                // Opening a header adds 40 to the row; the row's current height
                                // does not include it yet, so 40 is added for every row except the
                                // first.
                                xxamTableRowGrid.RowDefinitions[0].Height = 40;
                                xxamRowHeaderFrame.IsVisible = true;

                                // first row has an extra 40 pts. to accommodate the Table Header row.  Accomodate for this here
                                if (intIndex > 0)
                                {
                                    dblTotalTableRowViewHeights += 40;
                                }
                            }

                            strPrevRowHeaderText = tmpPrevTableRowViewV10.mstrRowHeaderText;

                            // In case a user has set the Header Text of the first record to be the same as the Header Text of the second record
                            // and then re-sorts the Data. The first entry will be the same as the tmpPrevTableRowViewV10.mstrRowHeaderText
                            // OnXxamTableViewScrollViewScrolled method assumes the first entry always has a diff. header text
                            // To account for this, the topheader label is set and then inidividual header text collections are created
                            // from this point.
                            xxamRowHeaderFieldValueLabel.Text = strPrevRowHeaderText;
                            // The name label shows the heading of the sort column, and the value
                            // label shows the group value.
                            xxamRowHeaderFieldNameLabel.Text = tmpColumnHeading;

                            mlstTableRowGroupedHeaderText.Add(strPrevRowHeaderText);
                            mlstTableRowViewGroupedPositionY.Add(dblTotalTableRowViewHeights);
                        }
                        else
                        {
                            // If the Row is shown - and we want to hide it though!
                            if (xxamTableRowGrid.RowDefinitions[0].Height.Equals(gl40))
                            {
                                // Closing a header removes 40 for the same reason, again except on
                                // the first row.
                                xxamTableRowGrid.RowDefinitions[0].Height = 0;
                                xxamRowHeaderFrame.IsVisible = false;

                                // first row has an extra 40 pts. to accommodate the Table Header row.  Accomodate for this here
                                if (intIndex > 0)
                                {
                                    dblTotalTableRowViewHeights -= 40;
                                }
                            }
                        }

                        // Each visible row's current height is added, so the running total is the
                        // Y offset of the next row.
                        dblTotalTableRowViewHeights += tmpPrevTableRowViewV10.Height;
                        intIndex += 1;
                    }
                }

                if (mlstTableRowGroupedHeaderText.Count > 0)
                {
                    // The sticky header starts with the first group's value before any scrolling.
                    xxamTableGroupHeaderFieldNameLabel.Text = tmpColumnHeading;
                    xxamTableGroupHeaderFieldValueLabel.Text = mlstTableRowGroupedHeaderText[0];
                }

                // The sticky header is shown only when there is at least one group.
                this.xxamTableGroupHeaderGrid.IsVisible = mlstTableRowViewGroupedPositionY.Count > 0;
                // Reversed so GetTableGroupHeaderTextIndex can stop at the first position at or
                // above the scroll offset, which is the nearest group start above it.
                mlstTableRowGroupedHeaderText.Reverse();
                mlstTableRowViewGroupedPositionY.Reverse();
            }
            catch (Exception ex)
            {
                this.xxamTableGroupHeaderGrid.IsVisible = false;
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occured while grouping table rows.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Checks if the group header should be updated based on the scroll position of the table scroll view.
        /// </summary>
        private async void OnXxamTableViewScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The label changes only when the scroll enters another group, with a short 1.05 scale
            // pulse of 150 ms each way around the text change.
            string strCurrentHeaderText = xxamTableGroupHeaderFieldValueLabel.Text;
            int intTableGroupHeaderTextListIndex = GetTableGroupHeaderTextIndex(e.ScrollY);

            if (intTableGroupHeaderTextListIndex > -1 && !string.Equals(strCurrentHeaderText, mlstTableRowGroupedHeaderText[intTableGroupHeaderTextListIndex]))
            {
                await xxamTableGroupHeaderFieldValueLabel.ScaleTo(1.05, 150);
                xxamTableGroupHeaderFieldValueLabel.Text = mlstTableRowGroupedHeaderText[intTableGroupHeaderTextListIndex];
                await xxamTableGroupHeaderFieldValueLabel.ScaleTo(1, 150);
            }
        }

        /// <summary>
        /// Returns the index of the first stored group start at or above the scroll offset, or -1
        /// when there are no groups or none qualify; with stored positions 240 and 0, an offset of
        /// 250 gives 0 and 100 gives 1.
        /// </summary>
        private int GetTableGroupHeaderTextIndex(double pintScrollPosition)
        {
            int intIndex = -1;

            for (int intX = 0; intX < mlstTableRowViewGroupedPositionY.Count; intX++)
            {
                if (pintScrollPosition >= mlstTableRowViewGroupedPositionY[intX])
                {
                    intIndex = intX;
                    break;
                }
            }

            return intIndex;
        }

        /// <summary>
        /// Regroups after layout changes, because row heights are only final once the stack layout
        /// has been sized.
        /// </summary>
        private void OnXxamTableViewRecordsStackLayout_SizeChanged(object sender, EventArgs e)
        {
            GroupTableRowViews();
        }

        #endregion

        /// <summary>
        /// Marks the data as stale when the changed table is this definition's update table,
        /// compared case-insensitively, or when the changed column is in this table's schema, and
        /// reloads at once unless the caller asks not to.
        /// </summary>
        public async Task UpdateIDFieldOfRows(object pobjOldIDValue, object pobjNewIDValue, string pstrSQLTableName, string pstrColumnName, bool pblnRefreshIfSwappedFieldFound = true)
        {
            if ((msqlTableDefModelV10 != null && msqlTableDefModelV10.mstrUpdateTable.Equals(pstrSQLTableName, StringComparison.OrdinalIgnoreCase)) ||
                (mlstMobileDBSchemaColumnModelV10 != null && mlstMobileDBSchemaColumnModelV10.Find(sqlMobileDBSchemaColumnModelV10 => sqlMobileDBSchemaColumnModelV10.mstrColumnName.Equals(pstrColumnName, StringComparison.OrdinalIgnoreCase)) != null))
            {
                mblnDataLoaded = false;

                if (pblnRefreshIfSwappedFieldFound)
                {
                    await LoadTableData();
                }
            }
        }
        /// <summary>
        /// Selects the picker tab labelled "History", compared case-insensitively, which fires the
        /// tab handler and reloads page 1; with no such tab nothing changes.
        /// </summary>
        public void SwitchToHistoryTab()
        {
            try
            {
                if (this.mlstTableTabModelV10.Count > 0 && this.xxamTableTabPicker.Items.Count > 0)
                {
                    int intTabIndex = 0;

                    foreach (string strTableTabNameItem in this.xxamTableTabPicker.Items)
                    {
                        if (string.Equals(strTableTabNameItem, "History", StringComparison.OrdinalIgnoreCase))
                        {
                            this.xxamTableTabPicker.SelectedIndex = intTabIndex;
                            break;
                        }

                        intTabIndex += 1;
                    }
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Error occurred when trying to load History tab.", e);
            }
        }

        /// <summary>
        /// Static, so one dictionary is shared by every table view instance.
        /// </summary>
        public static Dictionary<string, SystemFormPage> DetailSystemForms = new Dictionary<string, SystemFormPage>();
    }
}
