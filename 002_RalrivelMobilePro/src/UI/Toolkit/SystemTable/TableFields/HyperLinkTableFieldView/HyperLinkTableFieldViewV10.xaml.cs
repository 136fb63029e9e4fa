/*
 * Shows a table field's value as a tappable link that asks the main detail page to open it as a
 * web page. A tap starts a UI event, sends a load-page message with the label text as URL and the
 * column heading as title, and marks a page load as pending. The page-loaded subscription later
 * ends that UI event on the main thread, or the tap handler ends it at once if sending failed. The
 * pending flag is the state shared between the tap handler and the subscription.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.HyperLinkTableFieldView
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using TableFields.TableLabelView;
    using Pages;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HyperLinkTableFieldViewV10 : TableFieldView.TableFieldViewV10
    {
        public HyperLinkTableFieldViewV10()
        {
            this.InitializeComponent();
            this.RegisterMessageCenterSubscriptions();
        }

        ~HyperLinkTableFieldViewV10()
        {
            this.UnRegisterMessageCenterSubscriptions();
        }

        private bool mblnLoadingPage = false;

        private void RegisterMessageCenterSubscriptions()
        {
            // The app instance's timestamp is captured at registration, so later messages can tell
            // whether the app has been re-instantiated since.
            var datMessageCenterRegistrationTimeStamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;

            MessagingCenter.Subscribe<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED", (sender, pfptCenterPageConfigV1) =>
            {
                // A different timestamp means this subscription belongs to an earlier app
                // instance, so it removes itself instead of acting.
                if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Page loads that this view did not start leave the UI event alone.
                        if (this.mblnLoadingPage)
                        {
                            MobileProApp.Instance.EndUIEvent();
                            this.mblnLoadingPage = false;
                        }
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
                }
            });
        }

        #region Messenger Interface



        public void UnRegisterMessageCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
        }
        #endregion


        #region Table Field View Members

        /// <summary>
        /// Null is reported only when the model value is null and the label is empty; assigning
        /// null shows an empty label.
        /// </summary>
        protected override String DisplayValueString
        {
            get { return this.IsValueNull() && String.IsNullOrEmpty(xxamHyperLinkTableFieldViewValueLabel.Text) ? null : xxamHyperLinkTableFieldViewValueLabel.Text; }
            set { xxamHyperLinkTableFieldViewValueLabel.Text = value == null ? String.Empty : value; }
        }

       

 

        #endregion

        public void OnXxamHyperLinkTableFieldViewValueLabel_GestureTap(object sender, EventArgs e)
        {
            // When StartUIEvent returns false the tap is dropped and nothing is sent.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    var pfptConfig = new CenterPageConfigV10()
                    {
                        URL = this.xxamHyperLinkTableFieldViewValueLabel.Text,
                        Title = this.msqlTableFieldModelV10.mstrColumnHeading,
                        Type = CenterPageType.WEBPAGE
                    };

                    MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", pfptConfig);

                    //the page loaded subscription will call MobileProApp.Instance.EndUIEvent();
                    mblnLoadingPage = true;
                }
                finally
                {
                    // The flag is still false only if building or sending the message threw, so
                    // the UI event is ended here instead of waiting for a page-loaded message.
                    if (!mblnLoadingPage)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }
    }
}
