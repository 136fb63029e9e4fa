/*
 * Shows a paged, filterable list of error log or deleted-record log entries. LoadPage runs LoadUI,
 * which builds mintPageSize hidden expander rows and wires the picker and date handlers, and then
 * LoadData. LoadData opens a SQLite connection and builds a parameterized WHERE clause from the
 * applied search text, the severity picker and the date flag. It then fetches one page with a
 * LIMIT suffix, counts all matching rows, updates the pager and fills the reused rows. The picker
 * index picks the log that is read: 0 to 4 the error log, 5 the deleted-record log. The search and
 * picker handlers reset mintCurrentPageNumber to 1 before reloading, and a context menu runs log
 * and database actions with server sync switched off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Constants;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.ErrorLog;
using Ralrivel.MobilePro;
using System.Linq;
using Telerik.XamarinForms.Input;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Data.DeletedRecordLog;

namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuditLogPageV10 : MobileProBasePageV10
    {
        /// <summary>
        /// Count of all rows that match the current filter, not just the shown page; set by
        /// BuildPaging and shown in the toolbar.
        /// </summary>
        private long mlngTotalRows = 0;
        /// <summary>
        /// Sets both how many expander rows LoadUI creates and the LIMIT count in each query.
        /// LoadData indexes the rows from 0 to mintPageSize - 1, so the row count and the query
        /// size must always match.
        /// </summary>
        private const int mintPageSize = 20;
        /// <summary>
        /// The search text that was actually applied. It differs from the entry's live text until a
        /// search runs. When null or whitespace, no text filter is added.
        /// </summary>
        private string mstrCurrentTableSearchText;

        /// <summary>
        /// True for picker indices 0 to 4, the positions of the base GetDropDownMenu list. It is
        /// false when no item is selected (index -1) or when the picker is not yet created.
        /// </summary>
        private bool ShowErrorLog
        {
            get
            {
                if (xxamErrorSeverityPicker == null){
                    return false;
                }

                //Error Log uses the first 5 options, so make sure index is valid for ErrorLog
                if(xxamErrorSeverityPicker.SelectedIndex >= 0 && xxamErrorSeverityPicker.SelectedIndex <= 4)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// True only for index 5, which exists only when GetDropDownMenu returns a sixth entry. The
        /// base list has five, so index 5 is never offered by this class's own menu.
        /// </summary>
        private bool ShowDeletedLog
        {
            get
            {
                if (xxamErrorSeverityPicker == null)
                {
                    return false;
                }

                //It really sucks that we need to hardcode this dropdown, but leaving it in to avoid much larger refactoring.
                if(xxamErrorSeverityPicker.SelectedIndex == 5)
                {
                    return true;
                }
                else
                {
                    return false;
                }               

            }
        }
        /// <summary>
        /// Page total from the last BuildPaging; it is 1 when no rows match, so the toolbar never
        /// shows "of 0".
        /// </summary>
        private int mintPageCount = 1;
        /// <summary>
        /// One-based page number. GetPaginationQueryString turns it into the row offset. The filter
        /// handlers set it back to 1 so the offset cannot point past a smaller result set.
        /// </summary>
        public int mintCurrentPageNumber = 1;

        /// <summary>
        /// Starts false. Only while it is true does GetWhereClauseQueryStringWithParameters add the
        /// CreateDate range from the two date pickers.
        /// </summary>
        private bool mblnDateFilterExists = false;

        /// <summary>
        /// The fixed pool of row views created once by LoadUI and refilled on each load instead of
        /// rebuilt.
        /// </summary>
        List<ExpanderViewV10> mlstExpanderViewV10s = new List<ExpanderViewV10>();

        public AuditLogPageV10()
        {
            InitializeComponent();

            // The null-conditional call skips logging when no analytics service is present.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Audit Log");

            IUtilities utilities = DependencyService.Get<IUtilities>();

            // On devices that report a home indicator, reserves 24 units under the main grid so
            // the bottom content stays clear of it.
            if (utilities.HomeIndicatorExists())
            {
                xxamMainGrid.Margin = new Thickness(0, 0, 0, 24);
            }
        }

        /// <summary>
        /// Triggers no load; the picker and rows are set up only by LoadPage.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Order matters: LoadData indexes mlstExpanderViewV10s, which stays empty until LoadUI
        /// fills it. Any failure is shown as an error dialog instead of being rethrown.
        /// </summary>
        public async Task LoadPage()
        {
            try
            {
                LoadUI();
                // Passes false so the first load shows no busy message.
                await LoadData(false);

            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Error Logs Page", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Position matters more than text. Index 0 means no severity filter. Index i from 1 to 4
        /// filters on ErrorSeverity value i-1 and every lower value. Any index above 4 leaves the
        /// error log.
        /// </summary>
        protected virtual List<string> GetDropDownMenu()
        {
            return new List<string>()
            {
                "All",
                "Error (Red)",
                "Warning (Yellow)",
                "Info (Green)",
                "Verbose (Black)"
            };
        }
        /// <summary>
        /// Resets the row pool and sets up the filter controls. Calling it again rebuilds the rows
        /// from empty.
        /// </summary>
        public void LoadUI()
        {
            MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10 = null;

            //It really sucks that we need to hardcode this dropdown, but leaving it in to avoid much larger refactoring.
            List<string> plstErrorSeverityOptions = this.GetDropDownMenu();
            try
            {
                //This will setup ErrorLog Table if it is not already
                MobileProVersionFactory.CreateVersionedObject<ErrorLogStoreV10>();

                // The connection is released in finally, whether or not setup throws.
                psqlFPSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Both the list and the layout are cleared together so list index i stays the same
                // view as layout child i.
                mlstExpanderViewV10s.Clear();
                xxamErrorListRecordsStackLayout.Children.Clear();

                // Creates exactly mintPageSize rows, all hidden until LoadData has an entry for
                // them.
                for (int intIndex = 0; intIndex < mintPageSize; intIndex++)
                {
                    ExpanderViewV10 pnewExpanderView = MobileProVersionFactory.CreateVersionedObject<ExpanderViewV10>();
                    pnewExpanderView.IsVisible = false;
                    this.mlstExpanderViewV10s.Add(pnewExpanderView);
                    this.xxamErrorListRecordsStackLayout.Children.Add(pnewExpanderView);
                }

                xxamErrorSeverityPicker.ItemsSource = plstErrorSeverityOptions;
                // Selecting index 0 before subscribing the handler below means the initial "All"
                // selection does not trigger a reload.
                xxamErrorSeverityPicker.SelectedIndex = 0;
                xxamErrorSeverityPicker.SelectedIndexChanged += OnXxamErrorSeverityPicker_SelectedIndexChanged;

                xxamFromRadDateTimePicker.SelectionChanged += OnXxamFromRadDateTimePicker_SelectionChanged;
                xxamToRadDateTimePicker.SelectionChanged += OnXxamToRadDateTimePicker_SelectionChanged;

                // The From date cannot go back more than 7 days from load time, and the To date
                // cannot be earlier than load time.
                xxamFromRadDateTimePicker.MinimumDate = DateTime.Now.AddDays(-7);
                xxamToRadDateTimePicker.MinimumDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Wraps any setup failure so LoadPage's catch reports it.
                throw new MobileProException("Error trying to load page UI.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);
            }
        }

        /// <summary>
        /// If neither log is selected, both model lists stay null, the total stays 0 and the rows
        /// are left as they are. When blnShowLoader is true, a busy entry is queued at the start
        /// and dequeued in finally.
        /// </summary>
        public async Task LoadData(bool blnShowLoader = true)
        {
            MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10 = null;

            //Set Models up here so if none were filled from datastores they will be null.
            List<ErrorLogModelV10> plstErrorLogModelV1s = null;
            List<DeletedRecordLogModelV23> plstDeletedRecordLogModelV23s = null;

            long plngTotalRows = 0;
            try
            {
                if (blnShowLoader)
                {
                    await EnqueuePageIsBusy("Loading page " + mintCurrentPageNumber.ToString() + " of " + mintPageCount.ToString());
                }
                psqlFPSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // The where clause is built once per branch and shared by the page fetch and the
                // row count, so both use the same filter.
                if (this.ShowErrorLog)
                {
                    ErrorLogStoreV10 pErrorLogStoreV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogStoreV10>();

                    Tuple<string, List<object>> ptplWhereClauseQueryStringWithParameters = this.GetWhereClauseQueryStringWithParameters();
                    // Appends ORDER BY and LIMIT after the WHERE text. Parameters bind in list
                    // order, matching the order of the placeholders.
                    plstErrorLogModelV1s = pErrorLogStoreV10.FetchAll(psqlFPSqliteConnectionV10, ptplWhereClauseQueryStringWithParameters.Item1 + this.GetPaginationQueryString(), ptplWhereClauseQueryStringWithParameters.Item2.ToArray());
                    // Counts with the same WHERE text but no LIMIT, giving the total across all
                    // pages for BuildPaging.
                    plngTotalRows = GetTotalRows(psqlFPSqliteConnectionV10, pErrorLogStoreV10, ptplWhereClauseQueryStringWithParameters.Item1, ptplWhereClauseQueryStringWithParameters.Item2.ToArray());
                }
                else if (this.ShowDeletedLog)
                {
                    DeletedRecordLogStoreV23 pDeletedRecordLogStoreV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>();

                    Tuple<string, List<object>> ptplWhereClauseQueryStringWithParameters = this.GetWhereClauseQueryStringWithParameters();
                    // Same page query as the error branch, against the deleted-record table and
                    // its search fields.
                    plstDeletedRecordLogModelV23s = pDeletedRecordLogStoreV23.FetchAll(psqlFPSqliteConnectionV10, ptplWhereClauseQueryStringWithParameters.Item1 + this.GetPaginationQueryString(), ptplWhereClauseQueryStringWithParameters.Item2.ToArray());
                    plngTotalRows = GetTotalRows(psqlFPSqliteConnectionV10, pDeletedRecordLogStoreV23, ptplWhereClauseQueryStringWithParameters.Item1, ptplWhereClauseQueryStringWithParameters.Item2.ToArray());
                }

                // Runs before the rows are filled so the toolbar reflects the new total even if
                // the page is empty.
                BuildPaging(plngTotalRows);
                // Released before the UI work below; the finally call covers the paths where an
                // exception skips this line.
                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);

                // Walks every pooled row. Row i shows model i when the page has that many entries
                // and is hidden otherwise. For example, 7 results show rows 0 to 6 and hide 7 to
                // 19.
                for (int intIndex = 0; intIndex < mintPageSize; intIndex++)
                {
                    if (ShowErrorLog)
                    {
                        //Error Log Display
                        if (plstErrorLogModelV1s != null && intIndex < plstErrorLogModelV1s.Count)
                        {
                            mlstExpanderViewV10s[intIndex].IsVisible = true;
                            mlstExpanderViewV10s[intIndex].LoadData(plstErrorLogModelV1s[intIndex]);
                        }
                        else
                        {
                            mlstExpanderViewV10s[intIndex].IsVisible = false;
                        }
                    }
                    else if (ShowDeletedLog)
                    {
                        //Deleted Record Log display
                        if (plstDeletedRecordLogModelV23s != null && intIndex < plstDeletedRecordLogModelV23s.Count)
                        {
                            mlstExpanderViewV10s[intIndex].IsVisible = true;
                            mlstExpanderViewV10s[intIndex].LoadData(plstDeletedRecordLogModelV23s[intIndex]);
                        }
                        else
                        {
                            mlstExpanderViewV10s[intIndex].IsVisible = false;
                        }
                    }
                }

                // After a new page loads, the list jumps back to the top without animation.
                if (xxamErrorListScrollView.ScrollY > 0)
                {
                    await xxamErrorListScrollView.ScrollToAsync(0, 0, false);
                }
            }
            catch (Exception ex)
            {
                // Rethrown wrapped, so the calling handler's catch shows the dialog.
                throw new MobileProException("Error trying to load page data.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);
                // Pairs with the enqueue at the start; the first load passes false and skips both.
                if (blnShowLoader)
                {
                    await DequeuePageIsBusy(false);
                }
            }
        }


        /// <summary>
        /// Creates a parameterized query string. Use this when finer control is needed for the query.
        /// Also returns a list of paramters to pass to the create query. 
        /// </summary>
        private Tuple<string, List<object>> GetWhereClauseQueryStringWithParameters()
        {
            // The returned text starts with " WHERE " or is empty, so callers can append it
            // straight after the table query.
            StringBuilder pstrQueryString = new StringBuilder("");

            // Counts only search-field placeholders. It numbers @SearchValue1 to @SearchValue3 and
            // decides where the opening and closing parentheses go.
            int intParameterCount = 0;
            List<object> plstParameters = new List<object>();

            List<string> plstFieldSearchList = new List<string>()
            {
            "ErrorMessage",
            "DetailedMessage",
            "ExceptionMessage"
            };


            // Uses the applied text, not the entry's current text, so typing without searching
            // does not change results.
            bool blnCurrentTableSearchValid = string.IsNullOrWhiteSpace(mstrCurrentTableSearchText) == false;
            bool blnErrorSeverityValid = xxamErrorSeverityPicker.SelectedIndex > 0;

            DateTime? dattStartDateTime = null;
            DateTime? dattEndDateTime = null;

            //It really sucks that we need to hardcode this dropdown, but leaving it in to avoid much larger refactoring.
            if (ShowErrorLog)
            {
                // Error log: text search covers the three message columns, and the severity filter
                // applies when the index is above 0.
                plstFieldSearchList = new List<string>()
                {
                "ErrorMessage",
                "DetailedMessage",
                "ExceptionMessage"
                };

                blnErrorSeverityValid = xxamErrorSeverityPicker.SelectedIndex > 0;
            }
            else if (ShowDeletedLog) //If showing the DeletedRecordLog, only apply seach filter since the serverity filter isn't used by that table.
            {
                // The deleted-record table has its own three searchable columns.
                plstFieldSearchList = new List<string>()
                {
                "RecordDescription",
                "DeletedTable",
                "DeletedEntity"
                };
                // Severity is switched off here because the deleted-record table has no severity
                // column to filter on.
                blnErrorSeverityValid = false;
            }           

            // With no filter active the method returns an empty string and an empty parameter
            // list.
            if (blnCurrentTableSearchValid || blnErrorSeverityValid || mblnDateFilterExists)
            {
                pstrQueryString.Append(" WHERE ");

                // With search "abc" on the error log, this produces " (ErrorMessage like
                // @SearchValue1 OR DetailedMessage like @SearchValue2 OR ExceptionMessage like
                // @SearchValue3)" and three parameters "%abc%".
                if (blnCurrentTableSearchValid)
                {
                    foreach (string pstrField in plstFieldSearchList)
                    {
                        intParameterCount++;

                        // Only the first field opens the group; each later field is joined with
                        // OR.
                        if (intParameterCount == 1)
                        {
                            pstrQueryString.Append(" (");
                        }
                        else
                        {
                            pstrQueryString.Append(" OR ");
                        }

                        pstrQueryString.Append(pstrField + " like @SearchValue" + intParameterCount.ToString());
                        // The % wildcards on both sides make LIKE a contains match. Each field
                        // gets its own copy of the value.
                        plstParameters.Add("%" +  mstrCurrentTableSearchText +  "%");

                        // Closes the group after the last field, so the OR chain stays one unit
                        // when it is ANDed with the later filters.
                        if (intParameterCount == plstFieldSearchList.Count)
                        {
                            pstrQueryString.Append(")");
                        }
                    }
                }

                //Only use selected error type for Search when displaying ErrorLog Page.
                if(blnErrorSeverityValid)
                {
                    if (blnCurrentTableSearchValid)
                    {
                        pstrQueryString.Append(" AND ");
                    }

                    //If All, doesn't get into forloop since 0
                    for (int index = this.xxamErrorSeverityPicker.SelectedIndex; index > 0; index--)
                    {
                        // The loop runs from the selected index down to 1. Selecting index 3 adds
                        // the conditions for ErrorSeverity values 2, 1 and 0 in that order, as one
                        // parenthesized OR group with three parameters.
                        if(index == xxamErrorSeverityPicker.SelectedIndex)
                        {
                            pstrQueryString.Append(" (");
                        }
                        else
                        {
                            pstrQueryString.Append(" OR ");
                        }

                        // The placeholder name and the bound value are both the enum member's
                        // name, so the column is compared as text.
                        pstrQueryString.Append("ErrorSeverity = @" + ((ErrorSeverity)(index - 1)).ToString());
                        plstParameters.Add(((ErrorSeverity)(index - 1)).ToString());

                        // Index 1 is always the last pass, so the group closes here.
                        if (index == 1)
                        {
                            pstrQueryString.Append(")");
                        }
                    }
                }

                //Filter By Date Range
                if (mblnDateFilterExists)
                {
                    // Adds AND only when an earlier filter has already been written, keeping the
                    // clause valid when the date range is the only filter.
                    if (blnCurrentTableSearchValid || blnErrorSeverityValid)
                    {
                        pstrQueryString.Append(" AND ");
                    }

                    // BETWEEN includes both ends of the range.
                    pstrQueryString.Append(" CreateDate BETWEEN  @StartDateTime AND @EndDateTime");
                    // Both picker dates must be set: .Value on an empty date throws, and LoadData
                    // wraps that. The dates are converted to UTC before binding.
                    dattStartDateTime = xxamFromRadDateTimePicker.Date.Value.ToUniversalTime();
                    dattEndDateTime = xxamToRadDateTimePicker.Date.Value.ToUniversalTime();

                    plstParameters.Add(dattStartDateTime);
                    plstParameters.Add(dattEndDateTime);
                }
            }

            // Item1 is the WHERE text, and Item2 is the parameter values in placeholder order.
            return Tuple.Create(pstrQueryString.ToString(), plstParameters);

        }

        private string GetPaginationQueryString()
        {
            int intPageedStart;
            // Offset of the first row on the current page; page 3 gives (3 - 1) * 20 = 40.
            intPageedStart = (mintCurrentPageNumber - 1) * mintPageSize;   

            // SQLite's "LIMIT offset, count" form. Page 3 yields " ORDER BY ID DESC LIMIT 40, 20",
            // with the highest IDs first.
            return string.Format(" ORDER BY ID DESC LIMIT {0}, {1}",  intPageedStart, mintPageSize);
        }

        private void BuildPaging(long plngTotalRows)
        {
            try
            {
                mlngTotalRows = plngTotalRows;
                // Ceiling of total / page size: 45 rows give 45 / 20 = 2.25, so 3 pages; 40 rows
                // give exactly 2. Zero rows give 1 page.
                mintPageCount = mlngTotalRows > 0 ? Convert.ToInt32(Math.Ceiling(Convert.ToDouble(mlngTotalRows) / Convert.ToDouble(mintPageSize))) : 1;

                BuildPagingToolbar();
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error trying to build paging.", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Counts rows with the given WHERE text and parameters, without pagination.
        /// </summary>
        private long GetTotalRows(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, ErrorLogStoreV10 pErrorLogStoreV10, string pstrWhereClauseQueryString, object[] parrWhereClauseParameters)
        {
            return pErrorLogStoreV10.GetTotalNumberOfRows(psqlFPSqliteConnectionV10, pstrWhereClauseQueryString, parrWhereClauseParameters);
        }

        /// <summary>
        /// Same count for the deleted-record table; the overload is picked by the store type.
        /// </summary>
        private long GetTotalRows(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, DeletedRecordLogStoreV23 pDeletedRecordLogStoreV23, string pstrWhereClauseQueryString, object[] parrWhereClauseParameters)
        {
            return pDeletedRecordLogStoreV23.GetTotalNumberOfRows(psqlFPSqliteConnectionV10, pstrWhereClauseQueryString, parrWhereClauseParameters);
        }

        /// <summary>
        /// Arrows are hidden through opacity and also disabled. Opacity 0 keeps their layout space,
        /// so the labels do not shift between pages.
        /// </summary>
        private void BuildPagingToolbar()
        {
            xxamCurrentPageLabel.Text = "Page " + mintCurrentPageNumber.ToString() + " of " + mintPageCount.ToString();
            xxamTotalRowsLabel.Text = "Total " + mlngTotalRows.ToString() + " rows";
            // On page 1 there is nothing earlier, so First and Previous are hidden.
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

            // On a single-page result both checks match, so all four arrows are hidden.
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

        //Context Menu for Clear Log and Send Logs
        private async void OnXxamErrorLogContextMenuImageButton_Clicked(object sender, EventArgs e)
        {
            // The connection is opened only to read the database zip password and is released
            // right after.
            MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10 = null;
            try
            {
                List<string> plstErrorLogActions = new List<string>()
                {
                    "Clear Logs"
                };

                // Android offers Share Logs, and other platforms offer Email and Export.
                if (Device.RuntimePlatform == "Android")
                {
                    plstErrorLogActions.Add("Share Logs");
                }
                else
                {
                    plstErrorLogActions.Add("Email Logs");
                    plstErrorLogActions.Add("Export Logs");
                }

                psqlFPSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                //See if zip has password, add button
                MProApplicationSettingStoreV10 pMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
                string MobileDBZippedPassword;

                //Have try catch here because will except if no value found
                try
                {
                    // A missing setting throws, so the catch below treats it as no password.
                    MobileDBZippedPassword = pMProApplicationSettingStoreV10.FetchMobileDBZipPassword(psqlFPSqliteConnectionV10);
                }
                catch
                {
                    MobileDBZippedPassword = ""; //it will throw an exception, catch returns blank string
                }

                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);

                // Database actions are offered only when a non-blank zip password is stored.
                if (!String.IsNullOrWhiteSpace(MobileDBZippedPassword))
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        plstErrorLogActions.Add("Share Database");
                    }
                    else
                    {
                        plstErrorLogActions.Add("Export Database");
                    }
                }

                string pstrChosenOption = "";
                if (Device.RuntimePlatform == "iOS")
                {
                    pstrChosenOption = await DisplayActionSheet("Available Actions", "Cancel", null, plstErrorLogActions.ToArray());
                }
                else //Android
                {
                    pstrChosenOption = await DisplayActionSheet("Available Actions", "Cancel", null, plstErrorLogActions.ToArray());
                }

                // Sync stays off while the chosen action runs; the finally block turns it back on
                // on every path, including cancel and errors.
                MobileProApp.Instance.ServerSyncEnabled = false;
                // The case labels must match the option texts added above exactly. Any other
                // result, including Cancel, does nothing.
                switch (pstrChosenOption)
                {
                    case "Clear Logs":
                        await this.ClearErrorLogs();

                        break;

                    case "Email Logs":
                        await this.EmailErrorLogsOniOSDevice();

                        break;
                    case "Export Logs":
                        await this.ExportErrorLogsOniOSDevice();

                        break;
                    case "Share Logs":
                        await this.ShareMobileProLogs();

                        break;
                    case "Share Database":
                        await this.ShareDatabase();

                        break;
                    case "Export Database":
                        await this.ExportDBOniOSDevice();

                        break;

                    case "Cancel":
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Releases the connection if the failure came before the explicit release above.
                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error showing page context menu.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlFPSqliteConnectionV10);
                MobileProApp.Instance.ServerSyncEnabled = true;
            }
        }

        //When X is clicked
        private async void OnXxamSearchClearButton_Clicked(object sender, EventArgs e)
        {
            // The handler runs only when StartUIEvent returns true. EndUIEvent is called only in
            // that case, from finally.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Clears both the applied text and the entry, so TextChanged sees them as
                    // equal.
                    mstrCurrentTableSearchText = "";
                    xxamSearchEntry.Text = "";

                    // Back to page 1 because the unfiltered result may have a different page
                    // count.
                    mintCurrentPageNumber = 1;

                    // The message uses the page count from the previous load. LoadData queues and
                    // dequeues its own entry inside this one, and finally dequeues this one.
                    await EnqueuePageIsBusy("Loading page " + mintCurrentPageNumber.ToString() + " of " + mintPageCount.ToString());
                    await LoadData(true);

                    xxamSearchButton.IsVisible = true;
                    xxamSearchClearButton.IsVisible = false;
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading search results.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    await DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        /// <summary>
        /// Shows the search button while the typed text differs from the applied search, and the
        /// clear button once they match. With "abc" applied, typing "abcd" shows search, and
        /// deleting back to "abc" shows clear.
        /// </summary>
        private void OnXxamSearchEntry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (mstrCurrentTableSearchText != xxamSearchEntry.Text)
            {
                xxamSearchButton.IsVisible = true;
                xxamSearchClearButton.IsVisible = false;
            }
            else
            {
                xxamSearchButton.IsVisible = false;
                xxamSearchClearButton.IsVisible = true;
            }
        }
        /// <summary>
        /// The default arguments let this be called without an event.
        /// </summary>
        private async void OnXxamSearchEntry_Clicked(object sender = null, EventArgs e = null)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Reloads only when the text has changed; searching the same text again does
                    // nothing.
                    if (mstrCurrentTableSearchText != this.xxamSearchEntry.Text)
                    {
                        mstrCurrentTableSearchText = this.xxamSearchEntry.Text;
                        // Resets to page 1 so the offset is valid for the new, possibly smaller
                        // result.
                        mintCurrentPageNumber = 1;

                        await EnqueuePageIsBusy("Searching for '" + this.xxamSearchEntry.Text + "'...");
                        await this.LoadData(true);

                        xxamSearchButton.IsVisible = false;
                        xxamSearchClearButton.IsVisible = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Searching Audit Logs.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    await DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Switching the picker can switch between the error log and the deleted-record log, and
        /// LoadData reads the new index.
        /// </summary>
        private async void OnXxamErrorSeverityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The page number is reset before loading so the new filter starts at its
                    // first page.
                    mintCurrentPageNumber = 1;

                    await EnqueuePageIsBusy("Loading...");
                    // The default blnShowLoader is true, so LoadData adds its own busy entry
                    // inside the one queued here.
                    await LoadData();

                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading next page.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    await DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private void OnXxamDateRangeButton_Clicked(object sender, EventArgs e)
        {
            // Opens the date range popup; it only opens the popup and does not reload the list.
            xxamDateRangePopup.IsOpen = true;
        }
    }
}
