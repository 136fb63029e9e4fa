/*
 * Shows a tappable workflow action as a label with an optional icon, and passes each tap back to
 * the owning form page. InitializeWorkFlowActionButton must run first, because it stores the
 * model, page and optional table row that the tap handler later reads. A tap does anything only
 * when MobileProApp.Instance.StartUIEvent returns true, and that call is always paired with
 * EndUIEvent.
 */
using System;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Workflow.WorkflowActionButtonView
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class WorkflowActionButtonViewV10 : ContentView
    {
        Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage mfptReferenceSystemFormPage = null;
        public Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView.TableRowViewV10 mxamTableRowViewV10 = null;
        public WorkflowActionModelV10 mfptWorkflowActionModelV10 = null;

        public WorkflowActionButtonViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The table row defaults to null, and only the tap handler uses it, when the page is in
        /// TABLEROW mode.
        /// </summary>
        public void InitializeWorkFlowActionButton(
               WorkflowActionModelV10 pfptWorkflowActionModelV10
            , Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage pfptSystemFormPageV10
            , Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView.TableRowViewV10 pxamTableRowViewV10 = null
            )
        {
            ImageSource xamButtonImageSource = null;
            this.xxamWorkflowActionButtonLabel.Text = pfptWorkflowActionModelV10.mstrDisplayText;
            mfptReferenceSystemFormPage = pfptSystemFormPageV10;
            mxamTableRowViewV10 = pxamTableRowViewV10;

            this.mfptWorkflowActionModelV10 = pfptWorkflowActionModelV10;

            // With no image name, the image keeps the visibility set in XAML. Otherwise the image
            // is shown only when the attachment utility returns a source, and hidden when it
            // returns null.
            if (!String.IsNullOrEmpty(pfptWorkflowActionModelV10.mstrImageName))
            {
                xamButtonImageSource = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>().GetIconImageSource( pfptWorkflowActionModelV10.mstrImageName);
                if (xamButtonImageSource != null)
                {
                    this.xxamWorkflowActionButtonImage.Source = xamButtonImageSource;
                    this.xxamWorkflowActionButtonImage.IsVisible = true;
                }
                else
                {
                    this.xxamWorkflowActionButtonImage.IsVisible = false;
                }
            }
        }

        private async void OnXxamWorkflowButtonFrame_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // In TABLEROW mode the row's detail form data is refreshed before the page
                    // handles the tap. This requires that a row was passed to
                    // InitializeWorkFlowActionButton.
                    if (mfptReferenceSystemFormPage.mfptCenterPageConfigV10.Mode == Pages.MODE.TABLEROW)
                    {
                        await mxamTableRowViewV10.RefreshDetailFormData();
                        await mfptReferenceSystemFormPage.OnWorkflowActionButtonTapped(this);
                    }
                    else
                        await mfptReferenceSystemFormPage.OnWorkflowActionButtonTapped(this);
                }
                finally
                {
                    // Runs even when a handler throws, so each successful StartUIEvent is matched
                    // by EndUIEvent.
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
