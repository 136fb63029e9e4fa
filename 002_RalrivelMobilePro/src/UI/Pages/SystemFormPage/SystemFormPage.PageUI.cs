/*
 * Builds and resets the system form page's on-screen layout and decides whether the loaded form
 * opens editable or read-only. LoadPageUI turns the already-loaded tab, section and field models
 * into tab buttons, tab views and a header summary grid, and wires field value-change events to
 * the page. ApplyFormEditMode combines the requested mode with schema, form security, the form's
 * update expression and workflow-action security, then sets IsReadOnly from the resulting mode.
 * ResetUI returns the page to its first tab with scroll positions, validation and overlay cleared,
 * and the LoadPageData overload records the tapped table row before delegating to the full loader.
 */
namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using Ralrivel.MobilePro.Data.System.Form;
    using Ralrivel.MobilePro.Data.System.FormField;
    using Ralrivel.MobilePro.Data.System.FormSection;
    using Ralrivel.MobilePro.Data.System.FormTab;
    using Ralrivel.MobilePro.Data.System.MobileDBSchema;
    using Ralrivel.MobilePro.Data.System.WorkflowAction;
    using Ralrivel.MobilePro.UI.Pages.CenterPage;
    using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
    using Ralrivel.MobilePro.UI.Toolkit.CustomScrollView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.HeaderFormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabButton;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
    using Ralrivel.MobilePro.Utilities;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class SystemFormPage : CenterPageV10
    {
        #region Methods

        /// <summary>
        /// Expects mlstFormTabModelV10s, mlstFormSectionModelV10s, mlstFormFieldModelV10s and
        /// mdicFormFieldViewV10s to be filled already, because tabs, headers and event wiring are
        /// all derived from them here.
        /// </summary>
        protected virtual void LoadPageUI()
        {
            // attach header summary fields events
            xxamHeaderFieldsStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.OnHeaderFieldsStackLayoutTapped();
                })
            });

            // attach sync error message stack layer events
            xxamHeaderSyncErrorMessageStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.OnHeaderSyncErrorMessageStackLayoutTapped();
                })
            });

            // The floating close button is shown on iOS only and stays hidden on every other
            // platform.
            xxamFloatingCloseButtonFrame.IsVisible = Device.RuntimePlatform == Device.iOS;

            // clear form tab buttons and views
            xxamFormTabButtonsStackLayout.Children.Clear();
            // Both layouts are cleared together so the button list and the tab view list stay
            // index-aligned while they are rebuilt below.
            this.xxamFormTabsStackLayout.Children.Clear();

            // create form tab buttons and views, and put the buttons in the form tab button stack layout, then
            // organize in the specified order
            // organize in the specified order
            // also, only show the form tab button and view if there are fields associated with it
            foreach (FormTabModelV10 lsqlFormTabModelV10 in this.mlstFormTabModelV10s)
            {
                // Counts every field in every section that belongs to this tab; a tab with
                // sections but no fields still counts 0 and gets no button or view.
                int liNumOfFormFieldsWithSchemaTableNames = 0;

                // how many form fields are on the respective form tab ?
                foreach (FormSectionModelV10 lsqlFormSectionModelV10 in this.mlstFormSectionModelV10s.FindAll(lsqlFormSectionModelV10 => lsqlFormSectionModelV10.mguidFormTabID == lsqlFormTabModelV10.mguidID))
                {
                    liNumOfFormFieldsWithSchemaTableNames +=
                        this.mlstFormFieldModelV10s.Count(lsqlFormFieldModelV10 =>
                            lsqlFormFieldModelV10.mguidRelativeFormSectionID == lsqlFormSectionModelV10.mguidID);
                }

                // Tabs are added in the order of mlstFormTabModelV10s, so that list's order
                // decides the button order.
                if (liNumOfFormFieldsWithSchemaTableNames > 0)
                {
                    FormTabViewV10 lxamFormTabViewV10 = MobileProVersionFactory.CreateVersionedObject<FormTabViewV10>();
                    // The tab's ID is stored as StyleId and used as the dictionary key, which lets
                    // the view be found again from the tab model's ID.
                    lxamFormTabViewV10.StyleId = lsqlFormTabModelV10.mguidID.ToString();

                    // put the form tab in the form tab view
                    lxamFormTabViewV10.msqlFormTabModelV10 = lsqlFormTabModelV10;

                    // create the button for the tab view and put it in ther proper order
                    FormTabButtonV10 lxamFormTabButtonV10 = MobileProVersionFactory.CreateVersionedObject<FormTabButtonV10>();
                    // The page is passed in so the button can call back into it when tapped.
                    lxamFormTabButtonV10.Initialize(lsqlFormTabModelV10, this);
                    this.xxamFormTabButtonsStackLayout.Children.Add(lxamFormTabButtonV10);

                    // make sure the views match the button order, this way the gui will be correct if we were to nav
                    // using code
                    this.xxamFormTabsStackLayout.Children.Add(lxamFormTabViewV10);

                    // add form tab to dictionary
                    this.mdicFormTabViews.Add(lsqlFormTabModelV10.mguidID.ToString(), lxamFormTabViewV10);

                    // set initial form tab - just in case something goes wrong
                    if (this.mxamVisibleFormTabViewV10 == null)
                    {
                        // Runs only while mxamVisibleFormTabViewV10 is still null; once that is
                        // set, later tabs skip this block. The view saved here is the one ResetUI
                        // returns to.
                        this.mxamInitialFormTabViewV10 = lxamFormTabViewV10;

                        // Initializing here, inside the loop, means a starting tab exists even if
                        // a later tab fails to build.
                        this.InitializeFormTabViewAndMakeItVisible(lxamFormTabViewV10);
                    }
                }
            }

            // bottom tab controls are not visible if there is one form tab
            this.xxamSystemFormMainGrid.RowDefinitions[3].Height = mdicFormTabViews.Count <= 1 ? 0 : 56;

            // attach form field value changed handler
            foreach (FormFieldViewV10 lxamFormFieldViewV10 in this.mdicFormFieldViewV10s.Values)
            {
                // Subscribes with +=, so a second call to LoadPageUI on the same field views would
                // subscribe the handler again.
                lxamFormFieldViewV10.FormFieldValueChangedEvent += this.OnFormFieldValueChanged;
            }

            // create the header frame fields
            List<FormFieldModelV10> llstFormFieldMetaDataModelV10s = this.mlstFormFieldModelV10s.FindAll(lsqlFormFieldModelV10 => lsqlFormFieldModelV10.menmRelativeDisplayRegion != RelativeDisplayRegion.BODY);
            // Sorting by row and then column adds the cells top to bottom, so the row-growing loop
            // below only ever extends the grid forward.
            llstFormFieldMetaDataModelV10s = llstFormFieldMetaDataModelV10s.OrderBy(lsqlFormFieldModelV10 => lsqlFormFieldModelV10.mintRelativeHeaderRow).ThenBy(lsqlFormFieldModelV10 => lsqlFormFieldModelV10.mintRelativeHeaderColumn).ToList();

            // first clear controls in header frame
            this.xxamHeaderSummaryFieldsGrid.Children.Clear();
            // Clearing the row definitions too lets the loop below rebuild exactly as many rows as
            // the highest header row needs.
            this.xxamHeaderSummaryFieldsGrid.RowDefinitions.Clear();

            foreach (FormFieldModelV10 lsqlFormFieldModelV10 in llstFormFieldMetaDataModelV10s)
            {
                // create the header form field view
                HeaderFormFieldViewV10 lxamHeaderFormFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<HeaderFormFieldViewV10>();
                // A separate header view is made for each field, alongside its body view.
                lxamHeaderFormFieldViewV10.Initialize(lsqlFormFieldModelV10);

                // also set form fields regular view header form field so we can track changes
                this.GetFormFieldView(lsqlFormFieldModelV10.mstrFieldName).mxamHeaderFormFieldViewV10 = lxamHeaderFormFieldViewV10;

                #region attempt to set col and row count

                // set col and row position
                this.xxamHeaderSummaryFieldsGrid.Children.Add(lxamHeaderFormFieldViewV10, lsqlFormFieldModelV10.mintRelativeHeaderColumn, lsqlFormFieldModelV10.mintRelativeHeaderRow);

                // set the span for the number of columns it should fill in
                Grid.SetColumnSpan(lxamHeaderFormFieldViewV10, lsqlFormFieldModelV10.mintRelativeHeaderColumnSpan + 1);

                // add rows as needed
                int liMaxHeaderRows = lsqlFormFieldModelV10.mintRelativeHeaderRow;
                // Adds Auto-height rows until the field's row index exists. For example, a field
                // at row 2 in a grid with 0 rows adds rows 0, 1 and 2. A field at row 1 after that
                // adds nothing.
                while (liMaxHeaderRows >= this.xxamHeaderSummaryFieldsGrid.RowDefinitions.Count)
                {
                    // Auto height lets each header row size itself to its tallest field.
                    this.xxamHeaderSummaryFieldsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }

                #endregion
            }

            // If there are no header fields, don't show the header component
            this.xxamHeaderFieldsStackLayout.IsVisible = llstFormFieldMetaDataModelV10s.Count > 0;
        }

        /// <summary>
        /// Only the MODIFY, DEFAULT, INQUIRE, TRANSITION and add branches can change the mode; any
        /// other mode is left as is. IsReadOnly is still set from it. With no page config nothing
        /// changes, including IsReadOnly.
        /// </summary>
        private void ApplyFormEditMode()
        {
            // updateExpression will be true if the form should be read-only.
            bool lblnUpdateExpressionEvalToTrue = false;

            // The config is required because both the mode and the record ID are read from it.
            if (this.mfptCenterPageConfigV10 != null)
            {
                // INQUIRE is rechecked only when the page did not start in INQUIRE, so a page
                // opened for viewing stays read-only. The rules below may then turn DEFAULT, or a
                // later INQUIRE, into MODIFY.
                if (this.mfptCenterPageConfigV10.Mode == MODE.MODIFY
                    || this.mfptCenterPageConfigV10.Mode == MODE.DEFAULT
                    || (this.mfptCenterPageConfigV10.Mode == MODE.INQUIRE && this.menumOrignalMode != MODE.INQUIRE))
                {
                    // A true result from the update expression makes the form read-only.
                    try
                    {
                        // The expression is evaluated against the current page through
                        // EvalExpression.
                        lblnUpdateExpressionEvalToTrue = this.EvalExpression(this.msqlFormModelV10.mstrUpdateExpression);
                    }
                    catch (Exception lexException)
                    {
                        // Wraps any evaluation failure with the expression text and form name,
                        // keeping the original exception as the inner exception.
                        throw new MobileProException(
                            "Error processing UpdateExpression expression '" +
                            this.msqlFormModelV10.mstrUpdateExpression + "' on the '" + this.msqlFormModelV10.mstrFormName +
                            "' form", lexException, StatusMessageType.Generic,
                            MobileProExceptionDisplayType.DEFAULT);
                    }

                    // Any single failing condition gives INQUIRE: a missing ID, a non-editable
                    // table, form security or form setting forbidding modify, a true update
                    // expression, or workflow security forbidding modify. Only when all of them
                    // pass does the mode become MODIFY.
                    this.mfptCenterPageConfigV10.Mode =
                        string.IsNullOrEmpty(this.mfptCenterPageConfigV10.ID)
                            || !this.msqlMobileDBSchemaModelV10.mblnIsEditableTable
                            || !this.msqlFormModelV10.mblnSecurityAllowModify
                            || !this.msqlFormModelV10.mblnAllowModify
                            || lblnUpdateExpressionEvalToTrue
                            || !this.CalculateCurrentWorkflowActionModifyIsAllowed()
                            ? this.mfptCenterPageConfigV10.Mode =
                        MODE.INQUIRE
                            : this.mfptCenterPageConfigV10.Mode =
                        MODE.MODIFY;
                }
                else if (this.mfptCenterPageConfigV10.Mode == MODE.TRANSITION)
                {
                    // Same evaluation and error wrapping as the modify branch, for the TRANSITION
                    // mode.
                    try
                    {
                        // A true result here also forces INQUIRE.
                        lblnUpdateExpressionEvalToTrue = this.EvalExpression(this.msqlFormModelV10.mstrUpdateExpression);
                    }
                    catch (Exception lexException)
                    {
                        throw new MobileProException(
                            "Error processing UpdateExpression expression '" +
                            this.msqlFormModelV10.mstrUpdateExpression + "' on the '" + this.msqlFormModelV10.mstrFormName +
                            "' form", lexException, StatusMessageType.Generic,
                            MobileProExceptionDisplayType.DEFAULT);
                    }

                    // Uses the same conditions as the modify branch except the workflow-action
                    // check, and keeps TRANSITION rather than switching to MODIFY when all pass.
                    this.mfptCenterPageConfigV10.Mode =
                        string.IsNullOrEmpty(this.mfptCenterPageConfigV10.ID)
                            || !this.msqlMobileDBSchemaModelV10.mblnIsEditableTable
                            || !this.msqlFormModelV10.mblnSecurityAllowModify
                            || !this.msqlFormModelV10.mblnAllowModify
                            || lblnUpdateExpressionEvalToTrue
                            ? this.mfptCenterPageConfigV10.Mode =
                        MODE.INQUIRE
                            : this.mfptCenterPageConfigV10.Mode =
                        MODE.TRANSITION;
                }
                else if (this.mfptCenterPageConfigV10.IsAddMode)
                {
                    // Add mode does not need an ID and does not look at the update expression. It
                    // only falls back to INQUIRE when the table is not editable or form security
                    // or form settings forbid adding.
                    this.mfptCenterPageConfigV10.Mode =
                        !this.msqlMobileDBSchemaModelV10.mblnIsEditableTable
                            || !this.msqlFormModelV10.mblnSecurityAllowAdd
                            || !this.msqlFormModelV10.mblnAllowAdd
                            ? MODE.INQUIRE
                            : this.mfptCenterPageConfigV10.Mode;
                }

                // IsReadOnly follows only from the final mode, so every branch above feeds into
                // this one flag.
                this.IsReadOnly = this.mfptCenterPageConfigV10.Mode == MODE.INQUIRE;
            }
        }

        /// <summary>
        /// Used by ApplyFormEditMode as the workflow-security gate for MODIFY.
        /// </summary>
        private bool CalculateCurrentWorkflowActionModifyIsAllowed()
        {
            return this.CalculateCurrentWorkflowActionIsAllowed(false);
        }

        /// <summary>
        /// Delete variant of the same check; it lets an update expression override a missing delete
        /// permission.
        /// </summary>
        private bool CalculateCurrentWorkflowActionDeleteIsAllowed()
        {
            return this.CalculateCurrentWorkflowActionIsAllowed(true);
        }

        /// <summary>
        /// Starts as allowed and can only be switched to denied, so if several workflow actions
        /// share the current status, any one denial decides the result.
        /// </summary>
        private bool CalculateCurrentWorkflowActionIsAllowed(bool pblnIsForDelete)
        {
            bool lblnCurrentWorkflowActionIsAllowed = true;
            // A fresh versioned page object is created only to call
            // EvalWorkflowActionUpdateExpression; the current page is passed in as its argument.
            var lobjSystemFormPageV10 = MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>();
            try
            {
                // With no workflow actions or no current status there is nothing to check, and the
                // result stays true.
                if (this.mlstWorkflowActionModelV10s != null && this.mstrCurrentWorkflowActionStatus != null)
                {
                    foreach (WorkflowActionModelV10 lsqlWorkflowActionModelV10 in this.mlstWorkflowActionModelV10s)
                    {
                        // The status is matched case-insensitively, so "Open" and "OPEN" select
                        // the same action.
                        if (this.mstrCurrentWorkflowActionStatus.Equals(lsqlWorkflowActionModelV10.mstrStatusCode, StringComparison.OrdinalIgnoreCase))
                        {
                            // For modify, only the action's modify permission counts.
                            if ((pblnIsForDelete == false && lsqlWorkflowActionModelV10.mblnSecurityAllowModify == false))
                            {
                                lblnCurrentWorkflowActionIsAllowed = false;
                            }
                            else if (pblnIsForDelete == true && lsqlWorkflowActionModelV10.mblnSecurityAllowDelete == false)
                            {
                                /*
                                 * For some screens apply a security update expression upon delete.
                                 * Do not pay attention to update expressions during modify.
                                 */
                                bool lblnUpdateExpressionEvaluatedToTrue = lobjSystemFormPageV10.EvalWorkflowActionUpdateExpression(this, lsqlWorkflowActionModelV10);
                                // For delete, a missing delete permission is overridden when the
                                // action's update expression evaluates to true. Only a false
                                // result denies the delete.
                                if (lblnUpdateExpressionEvaluatedToTrue == false)
                                {
                                    lblnCurrentWorkflowActionIsAllowed = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from expression evaluation, is rethrown as a generic
                // MobileProException with the original as the inner exception.
                throw new MobileProException("Error occurred while calculating workflow user security.", 
                    ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }            
            // Returns true when no matching action denied the operation.
            return lblnCurrentWorkflowActionIsAllowed;
        }

        public override void ResetUI()
        {
            // Base reset runs first, then the form-specific state is restored on top of it.
            base.ResetUI();

            // reset form tabs and form tab buttons
            this.InitializeFormTabViewAndMakeItVisible(this.mxamInitialFormTabViewV10);

            // Clears validation state so errors from the previous record are not shown.
            this.ResetPageDataValidation();

            // The overlay is toggled off only if it is showing, so a hidden overlay is not toggled
            // again.
            if (this.mblnOverlayIsVisible)
            {
                // Passing false hides the overlay.
                this.ToggleOverlayVisibility(false);
            }

            // scroll form tab buttons to top
            this.xxamFormTabButtonsScrollView.ScrollToAsync(0d, 0d, false);

            // scroll form to top
            this.xxamSystemFormMainScrollView.ScrollToAsync(0d, 0d, false);

            // reset any loaded table form fields (in the workspace, these are filters)
            foreach (TableFormFieldViewV10 lxamTableFormFieldViewV10 in this.mlstLoadedTableFormFieldViewV10s)
            {
                // Each loaded table field resets its inner table view; in the workspace these
                // tables are the filters.
                lxamTableFormFieldViewV10.mxamMProTableView.ResetUI();
            }
        }
      
        /// <summary>
        /// Overload used when the page is opened from a table row; it keeps the row view for later
        /// use.
        /// </summary>
        public virtual async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, TableRowViewV10 pxamTableRowViewV10)
        {   
            // The row view is stored before loading so it is already set while the load runs.
            this.mxamTableRowViewV10 = pxamTableRowViewV10;
            // Delegates to the full loader with "*", two true flags and no transaction, and awaits
            // it so callers can wait for the whole load.
            await this.LoadPageData(pfptCenterPageConfigV10, "*", true, true, (MobileProSqliteTransactionV10)null);
        }

        #endregion

    }
}
