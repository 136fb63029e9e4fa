using System.Data.Common;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Timers;
using Xamarin.Essentials;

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
            // Builds the element tree declared in the XAML, so the named labels such as
            // xxamAppVersionLabel stay null until this call returns; any code that fills them must
            // run after it. Because the XAML is compiled, every Tapped handler it names
            // (OnXxamURLLabel_GestureTap, OnXxamPhoneNumberLabel_GestureTap,
            // OnXxamEmailLabel_GestureTap) must exist on this partial class, or the build fails.
            // The tapped value travels in each recognizer's CommandParameter, not in the label
            // text.
            InitializeComponent();
        }
    }
}
