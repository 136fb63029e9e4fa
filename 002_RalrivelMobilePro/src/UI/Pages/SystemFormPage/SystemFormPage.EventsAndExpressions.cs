/*
 * Handles the form page's user events and evaluates its rule expressions. Tab button clicks show a
 * FormTabView and, on its first display, bind its FormFields to the record's DynamicTableFields.
 * They also subscribe the change handler and load any TableFormFieldView data. The back, close,
 * overlay, header, scroll and swipe handlers turn gestures into overlay animations, header
 * toggles, workflow toolbar visibility or MessagingCenter messages to the main detail page.
 * EvalExpression parses a textual condition of field comparisons joined by "and"/"or" and compares
 * each one against the current FormField values by data type. Most entry points pass through the
 * StartUIEvent/EndUIEvent gate and show failures in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Xamarin.Essentials;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
using Ralrivel.MobilePro.Data.System.FormTab;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Input.TimePicker;
using System.Threading;
using Telerik.XamarinForms.Input.AutoComplete;
using Telerik.XamarinForms.Input.RadioButton;
using System.Text.RegularExpressions;
using Xamarin.Forms.Maps;
using SysUtils = Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public partial class SystemFormPage : CenterPageV10
    {
        //
        // Button click event handler for FormTabView
        //
        public async void OnXxamFormTabButton_Clicked(object sender, EventArgs e)
        {
            // Set only when the tab has not been loaded before, so binding and handler wiring
            // happen on the first visit only; later visits just show the tab and refresh its
            // table.
            bool blnLoadFormFields = false;
            FormTabViewV10 xamFormTabViewV10;
            // When StartUIEvent refuses, for example while another UI event is still running, the
            // click is dropped and nothing below runs.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The tab is found by the clicked button's StyleId. An unknown id throws
                    // KeyNotFoundException, which the catch below turns into the "Unable to show
                    // FormTab." dialog.
                    xamFormTabViewV10 = mdicFormTabViews[((Button)sender).StyleId];
                    if (xamFormTabViewV10.mblnIsTabLoaded == false)
                    {
                        blnLoadFormFields = true;
                        // The busy overlay is queued only for the first, slower load, and its
                        // caption names the tab, e.g. "Loading Details...".
                        await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + xamFormTabViewV10.msqlFormTabModelV10.mstrTabName + "...");
                    }
                    //Display requested FormTab
                    InitializeFormTabViewAndMakeItVisible(xamFormTabViewV10);


                    //Load FormFields for FormTab if FormFields are not already loaded
                    if (blnLoadFormFields)
                    {
                        Dictionary<string, FormFieldViewV10> dicFormFieldViewV10s;
                        // Passing false keeps any values the user already typed into fields of
                        // this tab by copying them into the record before rebinding.
                        dicFormFieldViewV10s = GetFormFieldViewV10sInFormTab(xamFormTabViewV10);
                        SetDynamicTableFieldToFormFieldV10s(dicFormFieldViewV10s, false);
                        foreach (KeyValuePair<string, FormFieldViewV10> kvpitem in dicFormFieldViewV10s)
                        {
                            // Removing the handler before adding it keeps exactly one subscription
                            // per field, even if this block runs again for the same field views.
                            kvpitem.Value.FormFieldValueChangedEvent -= OnFormFieldValueChanged;
                            kvpitem.Value.FormFieldValueChangedEvent += OnFormFieldValueChanged;
                        }
                    }

                    //If tab contains TableFormFieldView then load data into it
                    TableFormFieldViewV10 xamTableFormFieldViewV10;
                    // The lookup uses the page's visible tab field rather than the local variable,
                    // so it relies on InitializeFormTabViewAndMakeItVisible having made this tab
                    // the visible one.
                    xamTableFormFieldViewV10 = GetTableFormFieldView(mxamVisibleFormTabViewV10);
                    if (xamTableFormFieldViewV10 != null)
                    {
                        // The view is reconfigured before its data is loaded, and this runs on
                        // every click, so revisiting a tab reloads its table.
                        UpdateTableFormFieldView(xamTableFormFieldViewV10);
                        await LoadTableFormFieldData(xamTableFormFieldViewV10, false);
                    }

                }
                catch (Exception ex)
                {
                    // Any failure while showing, binding or loading is reported to the user here
                    // instead of escaping the async void handler, where it could not be caught.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to show FormTab.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    // Runs on every path, so the busy state is released and the UI event gate
                    // reopened even after an exception.
                    await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        //
        // Binds the record's DynamicTableFields to the given FormFields
        //
        private void SetDynamicTableFieldToFormFieldV10s(Dictionary<string, FormFieldViewV10> pdicFormFieldViewV10s, bool pblnLoadDataIntoModifiedFormFields)
        {
            // The page-wide flag is true for the whole loop below, so it is raised while any
            // field's binding or value is being replaced here.
            mblnDisableFormFieldValueChangeEvent = true;
            // Each field takes one of two paths: bound fields (no model, or a binding type other
            // than Unbound) are attached to the record's column of the same key, and Unbound
            // fields are only cleared.
            foreach (KeyValuePair<string, FormFieldViewV10> kvpitem in pdicFormFieldViewV10s)
            {
                //
                // Bind a management DynamicTableFieldV10 object to the FormField
                //
                if (kvpitem.Value.msqlFormFieldModelV10 == null || kvpitem.Value.msqlFormFieldModelV10.menmBindingType != FieldBindingType.Unbound)
                {


                    // If modified FormFields are not reloaded, keep their values in the management record
                    //

                    if (!pblnLoadDataIntoModifiedFormFields)
                    {
                        if (kvpitem.Value.DynamicTableFieldV10 != null)
                        {
                            //
                            // Do not overwrite Workflow Status field
                            //
                            if (msqlWorkflowProcessModelV10 == null || (msqlWorkflowProcessModelV10 != null && kvpitem.Key != msqlWorkflowProcessModelV10.mstrStatusField))
                            {

                                // Reached only when reloading is off and the field already has a
                                // record field; the workflow status field is skipped so its record
                                // value is never replaced by the form value.
                                DynamicTableFieldV10 xamDynamicTableFieldV10;


                                // The indexer throws for a key the record lacks. This runs before
                                // the TryGetValue check below, so a missing column can surface
                                // here as a KeyNotFoundException first.
                                xamDynamicTableFieldV10 = DynamicTableFieldRecordV10[kvpitem.Key];


                                //
                                // Keep data the user has set in the form
                                //
                                if (kvpitem.Value.IsModified)
                                {
                                    // Example: a user typed 5 into QTY before the rebind; the
                                    // record's QTY becomes 5 and the field is then rebound to that
                                    // same record field, so the edit survives.
                                    xamDynamicTableFieldV10.Value = kvpitem.Value.Value;
                                }
                            }
                        }
                    }

                    //
                    // Bind management DynamicTableFieldV10 object to FormField
                    //
                    if (DynamicTableFieldRecordV10.TryGetValue(kvpitem.Key, out DynamicTableFieldV10 xamDirectDynamicTableFieldV10) == false)
                    {

                        // A form field key with no matching record column means the mobile table
                        // schema and the form definition disagree, and binding cannot continue.
                        throw new MobileProException("SQlite error retrieving value for formfield '" + kvpitem.Key + "'", "Sqlite table '" + DynamicTableFieldRecordV10.mstrMobileDBSchemaName + "' does not contain column '" + kvpitem.Key + "'", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }


                    // The field now shares the record's DynamicTableFieldV10 object, so the
                    // record's field object is the one this form field reads and writes.
                    kvpitem.Value.DynamicTableFieldV10 = xamDirectDynamicTableFieldV10;
                }
                else
                {
                    //
                    // Reset Unbound fields without any data binding when they are unmodified or modified fields are reloaded.
                    //
                    if (kvpitem.Value.msqlFormFieldModelV10 != null && kvpitem.Value.msqlFormFieldModelV10.menmBindingType == FieldBindingType.Unbound && (kvpitem.Value.IsModified == false || pblnLoadDataIntoModifiedFormFields))
                    {
                        // Only Unbound fields reach this branch. They are emptied when unmodified,
                        // or always when reloading is requested, and a modified Unbound field
                        // keeps its value otherwise.
                        kvpitem.Value.DynamicTableFieldV10.Initialize(null, null);
                        kvpitem.Value.Value = null;
                    }
                }
            }
            // Lowered again only after every field has been processed.
            mblnDisableFormFieldValueChangeEvent = false;
        }

        /// <summary>
        /// Save button handler: runs SavePageData inside the UI event gate, so a second tap while
        /// saving is ignored.
        /// </summary>
        protected async void OnXxamFloatingSaveButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    await this.SavePageData();
                }
                catch (Exception ex)
                {
                    // Save errors are shown in a dialog and do not escape the async void handler.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to save record.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        protected void OnXxamFloatingCloseButton_Clicked(object sender, EventArgs e)
        {
            // Asks the main detail page, via MessagingCenter, to unload this page. No UI event
            // gate is used, so the request is sent even while another event is running.
            MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
        }
        /// <summary>
        /// Back press: the real work is posted to the main thread, and true is returned at once so
        /// the platform's default back navigation does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
             {
                 // If the gate is closed, the back press is swallowed with no effect because true
                 // was already returned.
                 if (MobileProApp.Instance.StartUIEvent())
                 {
                     try
                     {
                         //If current form has overlay visible close it and return
                         if (mblnOverlayIsVisible)
                         {
                             // The animation task is discarded rather than awaited, so the gate is
                             // released while the overlay may still be sliding away.
                             _ = ToggleOverlayVisibility(false);
                         }
                         else
                         {
                             //
                             // For form launched from other forms, tell parent form to reset its my dependent form field properties
                             //
                             if (mfptCenterPageConfigV10.HasDependentParentForm && mxamParentCenterPageV10 != null && mxamParentCenterPageV10 is SystemFormPage)
                             {
                                 // A form opened from a parent SystemFormPage notifies that
                                 // parent, with its own config, before it unloads.
                                 await (mxamParentCenterPageV10 as SystemFormPage).OnDependentChildFormClosed(mfptCenterPageConfigV10);
                             }


                             // Unloading is requested only when no overlay was open, so the first
                             // back press closes the overlay and a second one closes the form.
                             MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);

                         }
                     }
                     catch (Exception e)
                     {
                         // On error the form is still removed, using the NOCHECK variant of the
                         // unload message, and the error is then reported with the form's document
                         // name.
                         MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                         ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "An error while closing form '" + this.mfptCenterPageConfigV10?.Document + "'", e, StatusMessageType.Generic);
                     }
                     finally
                     {
                         MobileProApp.Instance.EndUIEvent();
                     }
                 }
             }
             );

            // Returning true marks the back press as handled in Xamarin.Forms.
            return true;
        }
        //
        // Close FormTab overlay when close image button is clicked
        //
        void OnXxamOverlayCloseImageButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // As with back navigation, the hide animation is started but not awaited, so
                    // the gate closes immediately.
                    _ = ToggleOverlayVisibility(false);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        //
        // Show / Hide FormTab overlay
        //
        public async Task ToggleOverlayVisibility(bool pblnShowOverlay)
        {
            //
            // Show
            //
            if (pblnShowOverlay)
            {
                // Sliding the overlay grid to offset 0 brings it into view over 300 ms.
                await xxamSystemFormOverlayGrid.TranslateTo(0.0, 0.0, 300, Easing.SinIn);
                // The flag changes only after the animation completes, so a back press during the
                // slide still sees the old state.
                mblnOverlayIsVisible = true;
            }
            //
            // Hide
            //
            else
            {
                // Hiding moves the grid down by the page's full height, placing it just below the
                // visible area.
                await xxamSystemFormOverlayGrid.TranslateTo(0.0, this.Height, 300, Easing.SinInOut);
                mblnOverlayIsVisible = false;
            }

        }

        /// <summary>
        /// Refreshes a table shown on the visible tab when the page is shown again, since returning
        /// to the page causes no data change that would reload it.
        /// </summary>
        public override async Task ShowPage()
        {
            await base.ShowPage();

            //
            // Since there is no datachange when switching back to a form page that has a TableFormField, we need to refresh TableFormFieldView if present
            //
            TableFormFieldViewV10 xamTableFormFieldViewV10;
            xamTableFormFieldViewV10 = GetTableFormFieldView(mxamVisibleFormTabViewV10);
            if (xamTableFormFieldViewV10 != null)
            {
                // Reloads only when the table reports that its data is not loaded, so a returning
                // page with loaded data keeps it as is.
                if (xamTableFormFieldViewV10.mxamMProTableView.mblnDataLoaded == false)
                {
                    UpdateTableFormFieldView(xamTableFormFieldViewV10);
                    await LoadTableFormFieldData(xamTableFormFieldViewV10, true);
                }
            }
        }



        /// <summary>
        /// Evaluates a condition such as "status = 'open' or status = 'new' and qty &gt; 0". The
        /// text is split on " and " first and each part on " or ", so or binds tighter than and and
        /// no parentheses exist: this example becomes (status is open OR status is new) AND qty
        /// &gt; 0. Each comparison reads its left side as a form field name and its right side as a
        /// literal. A null or empty expression returns false.
        /// </summary>
        public bool EvalExpression(string pstrExpression_in)
        {
            bool blnReturn = false;
            // The separators include spaces, so "and"/"or" are recognized only as whole words
            // surrounded by single spaces; "a>1 AND b<2" also works because the text is lowercased
            // first.
            string[] arrOuterExpressions = { " and " };
            string[] arrInnerExpressions = { " or " };

            try
            {
                if (!String.IsNullOrEmpty(pstrExpression_in))
                {
                    // The text is lowercased and "==" and "!=" are rewritten to "=" and "<>", so
                    // both spellings reach the same operator branches below.
                    arrOuterExpressions = pstrExpression_in.ToLowerInvariant().Replace("==", "=").Replace("!=", "<>").Split(arrOuterExpressions, StringSplitOptions.RemoveEmptyEntries);
                    string[] arrInnerExpression;
                    string strLHS, strRHS;
                    string strOperator;
                    bool blnInnerResult, blnExpressionResult = false;
                    bool blnCurrentValue = false;
                    SysUtils.EVAL_EXPRESSION_OPERATOR enmEvalExpressionOperator;
                    SysUtils.FieldDataType eFieldDataType = SysUtils.FieldDataType.Undefined;
                    char[] charV_SingleQuotes = { '\'' };
                    char[] charV_DoubleQuotes = { '"' };
                    // There is no short-circuiting: every comparison is evaluated even after the
                    // result is decided, so an invalid later term still throws.
                    for (int iPos = 0; iPos <= arrOuterExpressions.Length - 1; iPos++)
                    {
                        arrInnerExpression = arrOuterExpressions[iPos].Split(arrInnerExpressions, StringSplitOptions.RemoveEmptyEntries);
                        for (int iInnerPos = 0; iInnerPos <= arrInnerExpression.Length - 1; iInnerPos++)
                        {
                            // Operators are tested longest first. "<=" and ">=" must come before
                            // "=", and "<>" before "<", or "a <> 1" would split at "<" and leave
                            // ">1" as the literal.
                            string strExpression = arrInnerExpression[iInnerPos].TrimStart();
                            if (strExpression.Contains("<="))
                            {
                                strOperator = "<=";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.LessThanOrEqual;
                            }
                            else if (strExpression.Contains(">="))
                            {
                                strOperator = ">=";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThanOrEqual;
                            }
                            else if (strExpression.Contains("="))
                            {
                                strOperator = "=";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.Equal;
                            }
                            else if (strExpression.Contains("<>"))
                            {
                                strOperator = "<>";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual;
                            }
                            else if (strExpression.Contains("<"))
                            {
                                strOperator = "<";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.LessThan;
                            }
                            else if (strExpression.Contains(">"))
                            {
                                strOperator = ">";
                                enmEvalExpressionOperator = SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThan;
                            }
                            else
                            {
                                throw new Exception("Error evaluating EvalExpression [" + strExpression + "]. No supported operator found in [" + strExpression + "]");
                            }

                            //
                            // Get Expression operands
                            //
                            strRHS = strExpression.Substring(strExpression.IndexOf(strOperator) + strOperator.Length).Trim().ToLowerInvariant();
                            // The expression is split at the first occurrence of the operator;
                            // everything to its left, trimmed, is the field name and the rest is
                            // the literal. Example: "qty >= 10" gives "qty" and "10".
                            strLHS = strExpression.Substring(0, strExpression.IndexOf(strOperator)).Trim().ToLowerInvariant();

                            //
                            // Get fieldformat for equation
                            //
                            FormFieldViewV10 xamFormFieldViewV10 = GetFormFieldView(strLHS);
                            // The field's data type, not the literal, decides how the literal is
                            // parsed and which comparison rules apply.
                            eFieldDataType = xamFormFieldViewV10.DataType;

                            //
                            // Check if RHS is encapsulated in single or double quotes, trim them to get the value
                            //
                            if (strRHS.StartsWith("'") && strRHS.EndsWith("'"))
                            {
                                // Trim removes every leading and trailing quote of that kind, so
                                // "'abc'" becomes "abc".
                                strRHS = strRHS.Trim(charV_SingleQuotes);
                            }
                            else if (strRHS.StartsWith("\"") && strRHS.EndsWith("\""))
                            {
                                strRHS = strRHS.Trim(charV_DoubleQuotes);
                            }


                            //
                            // Swap out user profile placeholders if present
                            //
                            if (strRHS.ToLower().Contains("[userprofile.filtervalue]"))
                            {
                                // The placeholder is replaced by the signed-in user's employee
                                // code, letting one rule compare a field against whoever is using
                                // the app.
                                strRHS = Regex.Replace(strRHS, "\\[userprofile.filtervalue\\]", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode, RegexOptions.IgnoreCase);
                            }

                            if (strRHS.ToLower().Contains("[userprofile.userid]"))
                            {
                                strRHS = Regex.Replace(strRHS, "\\[userprofile.userid\\]", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID, RegexOptions.IgnoreCase);
                            }

                            //
                            // If RHS is still formatted, unformat it and throw exception if unformatted value is not valid.
                            //
                            if (SysUtils.SysUtilsV10.IsValidFormattedValue(strRHS, eFieldDataType))
                            {
                                // A literal already in display format is turned into its
                                // unformatted string, so comparisons always use the stored
                                // representation.
                                strRHS = SysUtils.SysUtilsV10.UnformatedValueAsString(SysUtils.SysUtilsV10.UnformatValue(strRHS, eFieldDataType));
                            }
                            //
                            // If RHS is not formatted, verify it is an unformatted value
                            //
                            else
                            {
                                //
                                // Validate RHS user supplied data
                                //
                                if (!SysUtils.SysUtilsV10.IsValidUnformattedValue(strRHS, eFieldDataType))
                                {
                                    // A literal that is neither a valid formatted nor a valid
                                    // unformatted value for the field's type stops evaluation.
                                    throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "].  Literal value [" + strRHS + "] is not valid.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                }

                                //
                                // Format value according to eFieldDataType and unformat it according to eFieldDataType
                                //
                                strRHS = SysUtils.SysUtilsV10.UnformatedValueAsString(SysUtils.SysUtilsV10.UnformatValue(SysUtils.SysUtilsV10.FormatValue(strRHS, eFieldDataType), eFieldDataType));
                            }

                            // Formatting and then unformatting normalizes a raw literal to the
                            // same form produced by the branch above.
                            if (!xamFormFieldViewV10.IsValidExt(false) && this.mfptCenterPageConfigV10.Mode != MODE.ADD && xamFormFieldViewV10.IsEmpty == true)
                            {
                                // An invalid, empty field is rejected except in ADD mode, where
                                // new records are expected to start with empty fields.
                                throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "].  Field value [" + strRHS + "] is not valid.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                            }

                            //
                            // Operate on appropriate data type
                            //
                            switch (eFieldDataType)
                            {
                                case SysUtils.FieldDataType.Boolean:
                                    // Boolean literals are true only when they equal "1"; any
                                    // other normalized text compares as false.
                                    bool blnRHS = strRHS == "1";
                                    // An empty boolean field falls back to the type's default
                                    // value, which counts as true only when it converts to 1.
                                    bool blnLHS = xamFormFieldViewV10.ValueInt == null ? Convert.ToInt32(SysUtils.SysUtilsV10.DefaultValue(eFieldDataType)) == 1 : xamFormFieldViewV10.ValueInt == 1;
                                    switch (enmEvalExpressionOperator)
                                    {
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.Equal:
                                            blnInnerResult = blnRHS == blnLHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual:
                                            blnInnerResult = blnRHS != blnLHS;
                                            break;
                                        default:
                                            throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    break;
                                case SysUtils.FieldDataType.Number:
                                case SysUtils.FieldDataType.Money:
                                    // Only Equal and NotEqual apply to Boolean; numeric types
                                    // below accept all six operators.
                                    double dblRHS = double.Parse(strRHS);
                                    // An empty numeric field compares as the type's default, so
                                    // "qty > 0" on a blank field uses that default rather than
                                    // failing.
                                    double dblLHS = xamFormFieldViewV10.ValueDouble.HasValue ? xamFormFieldViewV10.ValueDouble.Value : Convert.ToDouble(SysUtils.SysUtilsV10.DefaultValue(eFieldDataType));
                                    switch (enmEvalExpressionOperator)
                                    {
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThan:
                                            blnInnerResult = dblLHS > dblRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThanOrEqual:
                                            blnInnerResult = dblLHS >= dblRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThan:
                                            blnInnerResult = dblLHS < dblRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThanOrEqual:
                                            blnInnerResult = dblLHS <= dblRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.Equal:
                                            blnInnerResult = dblLHS == dblRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual:
                                            blnInnerResult = dblLHS != dblRHS;
                                            break;
                                        default:
                                            throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    break;
                                case SysUtils.FieldDataType.Date:
                                case SysUtils.FieldDataType.DateTime:
                                case SysUtils.FieldDataType.MonthYear:
                                    DateTime dteRHS = DateTime.Parse(strRHS);
                                    // Date, DateTime and MonthYear all compare as full DateTime
                                    // values, with the type default used for an empty field.
                                    DateTime dteLHS = xamFormFieldViewV10.ValueDateTime.HasValue ? xamFormFieldViewV10.ValueDateTime.Value : Convert.ToDateTime(SysUtils.SysUtilsV10.DefaultValue(eFieldDataType));
                                    switch (enmEvalExpressionOperator)
                                    {
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThan:
                                            blnInnerResult = dteLHS > dteRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThanOrEqual:
                                            blnInnerResult = dteLHS >= dteRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThan:
                                            blnInnerResult = dteLHS < dteRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThanOrEqual:
                                            blnInnerResult = dteLHS <= dteRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.Equal:
                                            blnInnerResult = dteLHS == dteRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual:
                                            blnInnerResult = dteLHS != dteRHS;
                                            break;
                                        default:
                                            throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    break;
                                case SysUtils.FieldDataType.Time:
                                case SysUtils.FieldDataType.Duration:
                                case SysUtils.FieldDataType.Integer:
                                case SysUtils.FieldDataType.Timer:
                                    int intRHS = int.Parse(strRHS);
                                    // Time, Duration, Integer and Timer compare as whole numbers,
                                    // so their literals must parse with int.Parse.
                                    int intLHS = xamFormFieldViewV10.ValueInt.HasValue ? xamFormFieldViewV10.ValueInt.Value : Convert.ToInt32(SysUtils.SysUtilsV10.DefaultValue(eFieldDataType));
                                    switch (enmEvalExpressionOperator)
                                    {
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThan:
                                            blnInnerResult = intLHS > intRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.GreaterThanOrEqual:
                                            blnInnerResult = intLHS >= intRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThan:
                                            blnInnerResult = intLHS < intRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.LessThanOrEqual:
                                            blnInnerResult = intLHS <= intRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.Equal:
                                            blnInnerResult = intLHS == intRHS;
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual:
                                            blnInnerResult = intLHS != intRHS;
                                            break;
                                        default:
                                            throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    break;
                                case SysUtils.FieldDataType.String:
                                case SysUtils.FieldDataType.Text:
                                case SysUtils.FieldDataType.Phone:
                                case SysUtils.FieldDataType.Guid:
                                case SysUtils.FieldDataType.UCaseString:
                                case SysUtils.FieldDataType.Undefined:
                                    switch (enmEvalExpressionOperator)
                                    {
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.Equal:
                                            // Text comparisons ignore case. A null field value is
                                            // never equal to the literal, so Equal gives false and
                                            // NotEqual gives true.
                                            blnInnerResult = strRHS.Equals(xamFormFieldViewV10.ValueString, StringComparison.InvariantCultureIgnoreCase);
                                            break;
                                        case SysUtils.EVAL_EXPRESSION_OPERATOR.NotEqual:
                                            blnInnerResult = !strRHS.Equals(xamFormFieldViewV10.ValueString, StringComparison.InvariantCultureIgnoreCase);
                                            break;
                                        default:
                                            throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    break;
                                default:
                                    // Any data type not listed above cannot be used in an
                                    // expression.
                                    throw new MobileProException("Error evaluating EvalExpression [" + strExpression + "]. Invalid operator [" + strOperator + "] for datatype [" + eFieldDataType.ToString() + "]", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                            }

                            //
                            // If there are multiple InnerExpression values then OR operation is performed with all inner values.
                            //
                            if (iInnerPos > 0)
                            {
                                // Later alternatives in one or-group are OR'ed into the group
                                // result; the first one sets it, so earlier groups cannot leak in.
                                blnCurrentValue |= blnInnerResult;
                            }
                            else
                            {
                                blnCurrentValue = blnInnerResult;
                            }
                        }

                        //
                        // If there are multiple OuterExpression values then AND operation is performed on all outer values.
                        //   
                        if (iPos > 0)
                        {
                            // Each or-group result is AND'ed into the total, with the first group
                            // setting the starting value. Example: groups true, false, true give
                            // false.
                            blnExpressionResult &= blnCurrentValue;
                        }
                        else
                        {
                            blnExpressionResult = blnCurrentValue;
                        }
                    }
                    // Only reached when no exception occurred, so a returned true means every
                    // and-group held.
                    blnReturn = blnExpressionResult;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the specific messages thrown above, is wrapped in one
                // exception that names the whole original expression.
                throw new MobileProException("Error evaluating expression '" + pstrExpression_in + "'.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            return blnReturn;
        }

        //
        // Show/hide form header section
        //
        public async Task OnHeaderFieldsStackLayoutTapped()
        {
            try
            {
                // Same toggle as the title bar tap below, with its own error dialog so a failed
                // animation does not escape.
                await ToggleFormHeaderStackLayoutVisibility();
            }
            catch (Exception e)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to show/hide form header section.", e, StatusMessageType.Generic);
            }
        }
        //
        // Show/Hide form header section
        //
        public override async Task OnCenterPageTitleBarTapped()
        {
            try
            {
                await ToggleFormHeaderStackLayoutVisibility();
            }
            catch (Exception e)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to show/hide form header section.", e, StatusMessageType.Generic);
            }
        }
        //
        // enable clicks on error message to display it
        //
        public async Task OnHeaderSyncErrorMessageStackLayoutTapped()
        {
            // The label text is shown as the message and the MOBILEPROSYNCERRORTEXT field's value
            // as the detail of the dialog.
            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, xxamHeaderSyncErrorMessageLabel.Text, this.GetFormFieldView("MOBILEPROSYNCERRORTEXT").ValueString, StatusMessageType.Generic);
        }

        public string GetMobileDBSchemaEntity()
        {
            // Returns null when the page has no mobile DB schema model, so callers must handle a
            // missing entity.
            if (msqlMobileDBSchemaModelV10 == null)
            {
                return null;
            }
            else
            {
                return msqlMobileDBSchemaModelV10.mstrEntity;
            }
        }

        public void ProcessFormButtonSetValueOnClickMetaData(String pstrOnClickMetadata)
        {

            // Accepts metadata with or without a leading "SetValue" in any case. Example:
            // "SetValue(STATUS=1,NOTE=x)" becomes "(STATUS=1,NOTE=x)" and then "STATUS=1,NOTE=x".
            if (pstrOnClickMetadata.StartsWith("setvalue", StringComparison.CurrentCultureIgnoreCase))
                pstrOnClickMetadata = pstrOnClickMetadata.Substring("SetValue".Length);

            pstrOnClickMetadata = pstrOnClickMetadata.TrimStart(new char[] { '(' }).TrimEnd(new char[] { ')' });

            // Each comma-separated part is one assignment; parts without "=" are skipped. Keys are
            // used exactly as written, with no trimming or case change.
            foreach (var strAssignment in pstrOnClickMetadata.Split(','))
            {
                if (strAssignment.Contains("="))
                {
                    var Key = strAssignment.Split('=')[0];
                    // Only the text between the first and second "=" is taken as the value.
                    var value = strAssignment.Split('=')[1];

                    // Keys that are not columns of the record are skipped. The value is
                    // unformatted according to the target field's data type before it is assigned
                    // through the field view.
                    if (this.DynamicTableFieldRecordV10.ContainsKey(Key))
                        GetFormFieldView(Key).Value = SysUtils.SysUtilsV10.UnformatValue(value, mdicFormFieldViewV10s[Key].DataType);
                }


            }
        }

        private void OnXxamSystemFormMainScrollViewScrolled(object sender, ScrolledEventArgs pxamScrolledEventArgs)
        {
            //
            // Only when the initial FormTab is visible
            //
            if (mxamInitialFormTabViewV10 == mxamVisibleFormTabViewV10)
            {
                // Acts only on a state change: a hidden toolbar is shown when scrolled to the top
                // (ScrollY at or below 0), and a visible one is hidden once the view scrolls down.
                if (((!this.WorkflowToolbarContentStackLayoutIsVisible && pxamScrolledEventArgs.ScrollY <= 0) || (this.WorkflowToolbarContentStackLayoutIsVisible && pxamScrolledEventArgs.ScrollY > 0)))
                {
                    // Changes are limited to one per 300 ms; an event inside that window is
                    // dropped, not deferred.
                    if ((DateTime.Now - mdatXxamSystemFormMainScrollView).TotalMilliseconds > 300)
                    {
                        mdatXxamSystemFormMainScrollView = System.DateTime.Now;

                        // Example: with the toolbar visible, ScrollY 40 sets it hidden; scrolling
                        // back to 0 more than 300 ms later shows it again.
                        this.WorkflowToolbarContentStackLayoutIsVisible = pxamScrolledEventArgs.ScrollY <= 0.0;
                    }
                }
            }
        }

        private void OnXxamSystemFormMainScrollView_SwipeLeft(object sender, EventArgs pEventArgs)
        {
            // handle left swipe
            if (GetTableFormFieldView(this.mxamVisibleFormTabViewV10) == null || DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
            {
                // The swipe moves to the history page unless the visible tab has a table view and
                // the device is in landscape, in which case no message is sent.
                MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE", pEventArgs);
            }

        }

        private void OnXxamSystemFormMainScrollView_SwipeRight(object sender, EventArgs pEventArgs)
        {
            // handle right swipe
            if (GetTableFormFieldView(this.mxamVisibleFormTabViewV10) == null || DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
            {
                // The same condition applies as for left swipe, but the message makes the menu
                // page current.
                MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE", pEventArgs);

            }
        }
    }

}
