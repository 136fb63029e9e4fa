/*
 * Shows a form field as a picker whose choices come from the field model's select-list spec. The
 * spec is either a select(...) query on a local SQLite table, a schema request, or a
 * semicolon-separated static list. Initialize parses the spec into a list type plus table and
 * field names, then LoadPickerItemsData fills mdictSelectListValues through LoadPickerItemsValues
 * and rebuilds the picker through LoadPickerItemsIntoUI. Picker positions map to dictionary key
 * positions, shifted past a blank item and an optional quick-add item. Items load lazily on first
 * focus. Until a full load, the DisplayValueString setter shows only the current value as a single
 * picker item.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;
using Rg.Plugins.Popup.Extensions;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SelectFormFieldViewV10 : FormFieldView.FormFieldViewV10
    {
        /// <summary>
        /// Maps each return value (key) to the text shown for it (value). For the simple, filtered
        /// and static types, key and value are the same string. Picker positions and
        /// GetReturnValueFromUI both depend on the order of Keys.
        /// </summary>
        Dictionary<string, string> mdictSelectListValues;

        /// <summary>
        /// Set by LoadSelectListProperties. It stays at the enum's default while that method has
        /// not run, for example for a field hidden at Initialize.
        /// </summary>
        public SELECT_LIST_TYPE menumSELECT_LIST_TYPE;
        public string mstrBaseTable = string.Empty;
        public string mstrReturnField = string.Empty;
        public string mstrCompareOrDisplayField = string.Empty;
        public string mstrFormFieldToCompare = string.Empty;
        /// <summary>
        /// Value of the other form field that the last filtered load compared against.
        /// </summary>
        public string mstrFilterValueUsed = string.Empty;
        /// <summary>
        /// True only after a load with pblnReloadAllData set. A partial load or
        /// ClearPickerItemsData leaves it false, and DisplayValueString then treats the picker as a
        /// single plain item.
        /// </summary>
        bool mblnPickerItemsAreLoaded = false;
        /// <summary>
        /// Becomes false when a filtered spec names a field that is not on the page.
        /// DisplayValueString then reads the raw picker text instead of using the dictionary.
        /// </summary>
        bool mblnFilterFieldFound = true;

        public SelectFormFieldViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occupies picker index 1 when SelectListQuickAddEnabled returns true. Choosing it opens
        /// the quick-add form and does not set a value.
        /// </summary>
        const string cstrSelectListQuickAddKeyWord = "ADD +";

        public override void Initialize(Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);

            // The spec is parsed only for visible fields.
            if (!this.IsHidden)
            {
                this.LoadSelectListProperties();
            }
        }

        public void LoadSelectListProperties()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.msqlFormFieldModelV10.mstrSelectList))
                {
                    // Example: "select('customer','customer_id','name')" loses "select(", then the
                    // trailing ')' and the quotes, giving "customer,customer_id,name". This splits
                    // into 3 tokens, so the type is display-field, the table is customer, the
                    // return field is customer_id and the display field is name. Tokens are not
                    // trimmed, so a space after a comma stays in the name.
                    if (this.msqlFormFieldModelV10.mstrSelectList.StartsWith("select(", StringComparison.CurrentCultureIgnoreCase))
                    {
                        //Select List settings
                        //examples:
                        //select('customer','name')
                        //select('customer','customer_id','name')
                        //select('customer','customer_id','name','city')

                        string[] lstrSelectListTokens = this.msqlFormFieldModelV10.mstrSelectList.Remove(0, ("select(").Length).TrimEnd(new char[] { ')' }).Replace("'", "").Split(',');

                        switch (lstrSelectListTokens.Length) 
                        {
                            // Fewer than two tokens cannot name both a table and a return field.
                            case 0:
                            case 1:
                                throw new MobileProException("'" + this.msqlFormFieldModelV10.mstrSelectList + "' does not conform to the SelectList format.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                            case 2:
                                this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.SELECT_3_PARAM_SIMPLE;
                                this.mstrBaseTable = lstrSelectListTokens[0];
                                this.mstrReturnField = lstrSelectListTokens[1];
                                break;
                            //Show field1, but return field2 value
                            case 3:
                                this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD;
                                this.mstrBaseTable = lstrSelectListTokens[0];
                                this.mstrReturnField = lstrSelectListTokens[1];
                                this.mstrCompareOrDisplayField = lstrSelectListTokens[2]; 
                                break;

                            //Same as '4 parameter display field' but filtered
                            case 4:
                                this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.SELECT_5_PARAM_FILTERED;
                                this.mstrBaseTable = lstrSelectListTokens[0];
                                this.mstrReturnField = lstrSelectListTokens[1];
                                this.mstrCompareOrDisplayField = lstrSelectListTokens[2];
                                this.mstrFormFieldToCompare = lstrSelectListTokens[3];
                                break;

                            // Five or more tokens only set the type. No table or fields are stored,
                            // and LoadPickerItemsValues has no case for this type, so no items are
                            // loaded.
                            default:
                                this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.SELECT_6_PARAM_MULTICOLUMN;
                                break;
                        }
                    }
                    else if (this.msqlFormFieldModelV10.mstrSelectList.StartsWith("getschemacolumns(", StringComparison.CurrentCultureIgnoreCase))                    
                    {
                        this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.GETSCHEMACOLUMNS;
                    }
                    else if (this.msqlFormFieldModelV10.mstrSelectList.StartsWith("getschemaTables(", StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.GETSCHEMATABLES;
                    }
                    else if (this.msqlFormFieldModelV10.mstrSelectList.StartsWith("getschematablesforapplication(", StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.GETSCHEMATABLESFORAPPLICATION;
                    }
                    else
                    {
                        // Any other non-blank spec is read as a static list, for example
                        // "Red;Green;Blue".
                        this.menumSELECT_LIST_TYPE = SELECT_LIST_TYPE.STATIC;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the format error thrown for too few tokens, with
                // the field name added.
                throw new MobileProException("Error occurred while loading selectlist data for field '" + this.msqlFormFieldModelV10.mstrFieldName + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Rebuilds the dictionary and the picker, then reselects the value that was current before
        /// the rebuild. With pblnReloadAllData false, the database cases fetch only the row for the
        /// current value.
        /// </summary>
        public void LoadPickerItemsData(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null, bool pblnReloadAllData = true)
        {
            // Captured before the rebuild clears the picker. Once items are loaded, the
            // picker-derived return value is current; before that, the field's ValueString is
            // used.
            string lstrValueStringCopy = mblnPickerItemsAreLoaded ? this.DisplayValueString : this.ValueString;

            if (!string.IsNullOrWhiteSpace(this.msqlFormFieldModelV10.mstrSelectList))
            {
                LoadPickerItemsValues(psqlMobileProSqliteConnectionV10, pblnReloadAllData);
            }
            else
            {
                mdictSelectListValues = new Dictionary<string, string>();
            }

            LoadPickerItemsIntoUI();

            // Set before the value is written back, so the setter uses the index lookup after a
            // full load and the single-item path after a partial one.
            mblnPickerItemsAreLoaded = pblnReloadAllData;

            // A null copy is not written back, so the rebuilt picker keeps whatever selection the
            // rebuild leaves.
            if (lstrValueStringCopy != null)
            {
                this.DisplayValueString = lstrValueStringCopy;
            }            
        }
        
        /// <summary>
        /// Switches between the editable picker and a read-only label. The DisplayValueString
        /// setter keeps the label text in step with the selection.
        /// </summary>
        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;

                this.xxamFieldValueStackLayout.IsVisible = !this.IsReadOnly;
                this.xxamFormFieldReadonlyValueLabel.IsVisible = this.IsReadOnly;
            }
        }

        public override bool IsHidden
        {
            get
            {
                return base.IsHidden;
            }
            set
            {
                // The old state is read before the base setter runs, so that only a
                // hidden-to-visible change triggers the full reload below.
                bool lblnIsHidden = this.IsHidden;
                base.IsHidden = value;

                if (lblnIsHidden == true && this.IsHidden == false)
                {
                    if (this.menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD)
                    {
                        this.LoadPickerItemsData(null);
                    }
                }
            }
        }

        /// <summary>
        /// Layout: index 0 is blank, index 1 is the quick-add keyword when enabled, then one entry
        /// per dictionary entry. Example with quick-add on and keys {A, B}: items are "", "ADD +",
        /// "A", "B", and index 3 maps to key position 1, which is "B".
        /// </summary>
        public void LoadPickerItemsIntoUI()
        {
            // Also removes the single item that the DisplayValueString setter may have placed.
            if (this.xxamFieldValuePicker.Items.Count > 0)
            {
                this.xxamFieldValuePicker.Items.Clear();
            }

            //Add Empty Value
            this.xxamFieldValuePicker.Items.Add("");

            //Add see all option, if enabled
            if (this.SelectListQuickAddEnabled() == true)
            {
                this.xxamFieldValuePicker.Items.Add(cstrSelectListQuickAddKeyWord);
            }

            // Display-field lists show display texts. The other types show keys, which equal their
            // values.
            if (this.menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD)
            {
                foreach (string lstrValue in mdictSelectListValues.Values)
                {
                    this.xxamFieldValuePicker.Items.Add(lstrValue);
                }
            }
            else
            {
                foreach (string lstrValue in mdictSelectListValues.Keys)
                {
                    this.xxamFieldValuePicker.Items.Add(lstrValue);
                }
            }
        }

        public void LoadPickerItemsValues(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null, bool pblnRefreshAllData = true)
        {
            // Keys compare case-insensitively here, so two return values differing only in case,
            // or any duplicate, make Add throw. That error is rewrapped below.
            mdictSelectListValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            MobileProSqliteConnectionV10 lsqlMobileProSqliteConnectionV10 = null;
            List<DynamicTableRecordV10> lobjresultList = null;

            try
            {
                switch (menumSELECT_LIST_TYPE)
                {
                    //SELECT_3_PARAM_SIMPLE: 
                    case SELECT_LIST_TYPE.SELECT_3_PARAM_SIMPLE:

                        // Connection precedence: the page's refresh transaction, then the caller's
                        // connection, then one opened here. The finally block disposes only the
                        // one opened here.
                        lsqlMobileProSqliteConnectionV10 = this.mxamSystemFormPage.msqlRefreshMobileProSqliteTransactionV10 ?? psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                        // When pblnRefreshAllData is false, only the row whose return field equals
                        // the current ValueString is fetched, which is enough to show the current
                        // value. When it is true, the filter and arguments are null and every row
                        // is returned.
                        lobjresultList = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().FetchMultiple(lsqlMobileProSqliteConnectionV10, this.mstrBaseTable, new List<string> { this.mstrReturnField }, !pblnRefreshAllData ? this.mstrReturnField + " = @ReturnValue" : null, !pblnRefreshAllData ? new object[] { this.ValueString} : null);

                        if (lobjresultList.Count > 0)
                        {
                            foreach (Dictionary<string, DynamicTableFieldV10> lobjSelectListItemDictionary in lobjresultList)
                            {
                                mdictSelectListValues.Add(lobjSelectListItemDictionary[mstrReturnField].ValueString, lobjSelectListItemDictionary[mstrReturnField].ValueString);
                            }
                        }

                        break;

                    case SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD:

                        lsqlMobileProSqliteConnectionV10 = this.mxamSystemFormPage.msqlRefreshMobileProSqliteTransactionV10 ?? psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                        lobjresultList = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().FetchMultiple(lsqlMobileProSqliteConnectionV10, this.mstrBaseTable, new List<string> { this.mstrReturnField, mstrCompareOrDisplayField }, !pblnRefreshAllData ? this.mstrReturnField + " = @ReturnValue": null, !pblnRefreshAllData ? new object[] { this.ValueString } : null);

                        if (lobjresultList.Count > 0)
                        {
                            foreach (Dictionary<string, DynamicTableFieldV10> lobjSelectListItemDictionary in lobjresultList)
                            {
                                // Example: a row with customer_id "17" and name "Smith" adds key
                                // "17" with text "Smith". The picker shows "Smith", while the
                                // return value is "17".
                                mdictSelectListValues.Add(lobjSelectListItemDictionary[mstrReturnField].ValueString, lobjSelectListItemDictionary[mstrCompareOrDisplayField].ValueString);
                            }
                        }

                        break;

                    case SELECT_LIST_TYPE.SELECT_5_PARAM_FILTERED:

                        // When the compared field is missing, no query runs and the dictionary
                        // stays empty.
                        this.mblnFilterFieldFound = this.ActiveSystemFormPageV10.FormFieldExists(mstrFormFieldToCompare);

                        if (this.mblnFilterFieldFound)
                        {
                            // Example: for select('order','order_no','customer_id','customer'),
                            // this reads the customer field's current value. The query then
                            // returns order_no from order rows whose customer_id equals it.
                            this.mstrFilterValueUsed = this.ActiveSystemFormPageV10.GetFormFieldView(mstrFormFieldToCompare).ValueString;
                            lsqlMobileProSqliteConnectionV10 = this.mxamSystemFormPage.msqlRefreshMobileProSqliteTransactionV10 ?? psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                            // Arguments follow the placeholder order: the filter value first,
                            // then, on a partial load, the current value.
                            lobjresultList = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().FetchMultiple(lsqlMobileProSqliteConnectionV10, this.mstrBaseTable, new List<string> { this.mstrReturnField }, mstrCompareOrDisplayField + " = @FilterValue" + (!pblnRefreshAllData ? " AND " + this.mstrReturnField + " = @ReturnValue" : ""), pblnRefreshAllData ? new string[] { this.mstrFilterValueUsed } : new object[] { this.mstrFilterValueUsed, this.ValueString } );

                            if (lobjresultList.Count > 0)
                            {
                                foreach (Dictionary<string, DynamicTableFieldV10> lobjSelectListItemDictionary in lobjresultList)
                                {
                                    mdictSelectListValues.Add(lobjSelectListItemDictionary[mstrReturnField].ValueString, lobjSelectListItemDictionary[mstrReturnField].ValueString);
                                }
                            }
                        }                        

                        break;

                    //STATIC: 
                    case SELECT_LIST_TYPE.STATIC:

                        // Entries are kept exactly as split, including blank ones, and in spec
                        // order, because static lists skip the re-order below. A repeated entry
                        // makes Add throw.
                        foreach (string lstrItemString in this.msqlFormFieldModelV10.mstrSelectList.Split(';'))
                        {
                            mdictSelectListValues.Add(lstrItemString, lstrItemString);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error occurred while loading selectlist data for field '" + this.msqlFormFieldModelV10.mstrFieldName + "'. Selectlist '" + this.msqlFormFieldModelV10.mstrSelectList + "' may be badly formatted or not supported.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Both outer sources being null means the connection was opened in this method.
                if (this.mxamSystemFormPage.msqlRefreshMobileProSqliteTransactionV10 == null && psqlMobileProSqliteConnectionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
                }
            }

            // Non-static lists are sorted by key, which for display-field lists is the return
            // value, not the shown text. The copy is filled in sorted order, and picker positions
            // rely on Keys enumerating in that order. The copy uses the default case-sensitive
            // comparer, which affects the ContainsKey lookup in the setter.
            if (this.menumSELECT_LIST_TYPE != SELECT_LIST_TYPE.STATIC)
            {
                //Re-order
                mdictSelectListValues = new Dictionary<string, string>(new SortedDictionary<string, string>(new SortedDictionary<string, string>(mdictSelectListValues)));
            }
        }

        /// <summary>
        /// Commits the choice when the picker loses focus. Nothing happens while the setter has
        /// change events disabled, or when there is no selection.
        /// </summary>
        private void OnXxamFieldValuePicker_UnFocused(object sender, EventArgs e)
        {
            try
            {
                if (this.FieldValueChangeEventIsDisabled == false && this.xxamFieldValuePicker.SelectedIndex > -1)
                {
                    string lstrReturnValue = this.GetReturnValueFromUI();

                    if (this.SelectListQuickAddEnabled() == true && !string.IsNullOrWhiteSpace(lstrReturnValue) && lstrReturnValue.Equals(cstrSelectListQuickAddKeyWord) == true)
                    {
                        // Reselects the item for ValueString so the keyword is not left as the
                        // selection while the quick-add form is open.
                        this.DisplayValueString = this.ValueString;
                        this.mxamSystemFormPage.OpenSelecListQuickAddForm(this);
                    }
                    else
                    {
                        // Reports the new value pair. Errors are shown in a dialog rather than
                        // thrown to the UI.
                        this.FieldValueChanged(this.Value, this.DisplayValueString);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to set selectlist value.", ex);
            }
        }       

        /// <summary>
        /// Quick-add is off here; derived views can override this. The answer must not change
        /// between a load and later reads, because it fixes the index offset.
        /// </summary>
        protected virtual bool SelectListQuickAddEnabled()
        {
            return false;
        }

        private string GetReturnValueFromUI()
        {
            string lstrReturnValue;
            // The offset counts the fixed items ahead of the dictionary entries: the blank item,
            // plus the keyword when it is shown.
            int lintQuickAddLiteralOffset = this.SelectListQuickAddEnabled() ? 2 : 1;

            if (this.xxamFieldValuePicker.SelectedIndex == 0)
            {
                lstrReturnValue = string.Empty;
            }
            else if (this.xxamFieldValuePicker.SelectedIndex == 1 && this.SelectListQuickAddEnabled() == true)
            {
                lstrReturnValue = cstrSelectListQuickAddKeyWord;
            }
            else
            {
                // Valid only while the picker items were built by LoadPickerItemsIntoUI from the
                // current dictionary.
                lstrReturnValue = this.mdictSelectListValues.Keys.ToList()[this.xxamFieldValuePicker.SelectedIndex - lintQuickAddLiteralOffset];
            }

            return lstrReturnValue;
        }

        private void OnXxamFieldValuePicker_Focused(object sender, EventArgs e)
        {

            // When StartUIEvent returns false, focus does nothing. EndUIEvent runs only for an
            // event that was started.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (this.IsReadOnly == false)
                    {
                        // Items load on first focus. Filtered lists reload on every focus, since
                        // the compared field may have changed since the last load.
                        if (!this.mblnPickerItemsAreLoaded || menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_5_PARAM_FILTERED)
                        {
                            this.LoadPickerItemsData(null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to load selectlist.", ex);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// After a full load, the getter returns the return value (the key, such as "17"), not the
        /// shown text. In the single-item state it returns the item text, which for a display-field
        /// list may be the display text.
        /// </summary>
        protected override string DisplayValueString
        {
            get
            {
                string lstrReturnValue = string.Empty;

                if (this.xxamFieldValuePicker.SelectedIndex > -1)
                {
                    // Unless the full list is shown, the picker only holds the single fallback
                    // item, so that item's text is returned as it stands.
                    if (mdictSelectListValues != null && mblnPickerItemsAreLoaded && this.mblnFilterFieldFound)
                    {
                        // With the fixed items first, index 0 maps to an empty string and index 1
                        // may map to the keyword.
                        if (this.xxamFieldValuePicker.Items[this.xxamFieldValuePicker.SelectedIndex] != null)
                        {
                            lstrReturnValue = this.GetReturnValueFromUI();
                        }
                    }
                    else
                    {
                        lstrReturnValue = this.xxamFieldValuePicker.Items[this.xxamFieldValuePicker.SelectedIndex];
                    }
                }

                return lstrReturnValue;
            }
            set
            {
                // Change events are disabled while the selection moves, so the unfocus handler
                // ignores selections made here. They are re-enabled at the end.
                int lintQuickAddLiteralOffset = this.SelectListQuickAddEnabled() ? 2 : 1;

                this.FieldValueChangeEventIsDisabled = true;

                if (value == null)
                {
                    // Clearing the selection leaves the read-only label text unchanged.
                    this.xxamFieldValuePicker.SelectedItem = null;
                }
                else
                {
                    if (mblnPickerItemsAreLoaded && this.mblnFilterFieldFound)
                    {
                        int lintSelectListItemIndex = 0;
                        bool lblnFoundSelectListItem = false;

                        // Linear search: each key is trimmed, while value is not, and the
                        // comparison ignores case. If no key matches, the selection stays as it
                        // was.
                        foreach (string lstrItemValue in mdictSelectListValues.Keys)
                        {
                            if (lstrItemValue.Trim().Equals(value, StringComparison.CurrentCultureIgnoreCase))
                            {
                                lblnFoundSelectListItem = true;
                                break;
                            }
                            lintSelectListItemIndex++;
                        }

                        // Example: offset 1 and a match at key position 2 select picker index 3.
                        if (lintSelectListItemIndex < mdictSelectListValues.Count && lblnFoundSelectListItem == true)
                        {
                            this.xxamFieldValuePicker.SelectedIndex = lintSelectListItemIndex + lintQuickAddLiteralOffset;
                            this.xxamFieldValuePicker.SelectedItem = this.xxamFieldValuePicker.Items[lintSelectListItemIndex + lintQuickAddLiteralOffset];
                        }
                    }
                    else
                    {
                        //Clear old existing values... only ever display 1 item.
                        this.xxamFieldValuePicker.Items.Clear();

                        // After a partial load, the dictionary holds at most the row for the
                        // current value, so "17" is shown as "Smith". An unknown value is shown as
                        // given, and the case-sensitive comparer of the re-ordered dictionary
                        // applies to this lookup.
                        if (menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD && !string.IsNullOrWhiteSpace(value) && mdictSelectListValues != null && mdictSelectListValues.ContainsKey(value) == true)
                        {
                            this.xxamFieldValuePicker.Items.Add(mdictSelectListValues[value]);
                            this.xxamFieldValuePicker.SelectedIndex = 0;
                        }
                        else
                        {
                            this.xxamFieldValuePicker.Items.Add(value);
                            this.xxamFieldValuePicker.SelectedIndex = 0;
                        }
                    }


                    // Mirrors the selected item into the read-only label, or empties it when the
                    // item is neither a string nor a key/value pair.
                    if (this.xxamFieldValuePicker.SelectedItem is string)
                    {
                        this.xxamFormFieldReadonlyValueLabel.Text = (string)this.xxamFieldValuePicker.SelectedItem;
                    }
                    else if (this.xxamFieldValuePicker.SelectedItem is KeyValuePair<string, string>)
                    {
                        this.xxamFormFieldReadonlyValueLabel.Text = ((KeyValuePair<string, string>)this.xxamFieldValuePicker.SelectedItem).Key;
                    }
                    else
                    {
                        this.xxamFormFieldReadonlyValueLabel.Text = string.Empty;
                    }
                }

                this.FieldValueChangeEventIsDisabled = false;
            }
        }

        /// <summary>
        /// Only the flag is reset; the items and the dictionary stay. The next focus does a full
        /// reload, and until then DisplayValueString uses the single-item path.
        /// </summary>
        public void ClearPickerItemsData()
        {
            this.mblnPickerItemsAreLoaded = false;
        }
    }
}
