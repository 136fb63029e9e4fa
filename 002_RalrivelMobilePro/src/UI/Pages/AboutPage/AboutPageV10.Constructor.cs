/*
 * Builds the Xamarin.Forms about page through a parameterless constructor; the page derives from
 * the app's MobileProBasePageV10 base page and is marked for compiled XAML, so errors in its
 * markup are reported at build time rather than when the page is first created.
 */
using System.Data.Common;

using Ralrivel.MobilePro.Misc;
using Ralrivel.MobilePro.UI.Pages.LoginPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFunctions;
using Ralrivel.MobilePro.UI.Pages.ArchivedContractPage;
using Ralrivel.MobilePro.UI.Pages.UnarchivedContractPage;
using Ralrivel.MobilePro.UI.Pages.SettingsPage;
using Ralrivel.MobilePro.UI.Pages.SettingsAdminPage;
using Ralrivel.MobilePro.UI.Pages.RequestPage;
using Ralrivel.MobilePro.UI.Pages.RequestServerPage;
using Ralrivel.MobilePro.UI.Pages.InspectionsPage;
using Ralrivel.MobilePro.UI.Pages.ArchivedInspectionsPage;
using Ralrivel.MobilePro.UI.Pages.NotificationsPage;
using Ralrivel.MobilePro.UI.Pages.NotificationJobInfoPage;
using Ralrivel.MobilePro.UI.Pages.JobInformationPage;
using Ralrivel.MobilePro.UI.Pages.AcknowledgementsPage;
using Ralrivel.MobilePro.UI.Pages.InformationPage;
using Ralrivel.MobilePro.UI.Pages.ContractPage;
using Ralrivel.MobilePro.UI.Pages.TendersPage;
using Ralrivel.MobilePro.UI.Toolkit.Values;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Timers;
using Xamarin.Essentials;
using Ralrivel.MobilePro.UI.Toolkit.CurrentActivityFunctions;
using Ralrivel.MobilePro.UI.Toolkit.CustomAlert;
using Ralrivel.MobilePro.UI.Toolkit.ApiCommunications;
using Ralrivel.MobilePro.UI.Toolkit.ClientSqliteCommunication;
using Ralrivel.MobilePro.UI.Pages.MyStatusPage;
using Ralrivel.MobilePro.Model.Database;
using Ralrivel.DataTransferServiceShared.NetStandard2;

namespace Ralrivel.MobilePro.UI.Pages.AboutPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPageV10 : Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage.MobileProBasePageV10
    {
        /// <summary>
        /// Initializes a new empty instance of the <see cref="AboutPageV10"/>
        /// class.
        /// </summary>
        public AboutPageV10( )
        {
            // InitializeComponent builds the page's visual tree from its XAML markup and assigns
            // the fields for named elements, which stay null until this call returns, so it must
            // run before any of them is used; C# has already run the base page's constructor by
            // this point.
            InitializeComponent();
        }
    }
}
