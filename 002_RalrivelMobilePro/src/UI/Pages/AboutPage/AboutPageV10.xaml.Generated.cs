/*
 * Builds the about page's view from its XAML and binds three named labels to fields: the app
 * version, the compatibility version and the website version number.
 */
namespace Ralrivel.MobilePro.UI.Pages.AboutPage
{
    public partial class AboutPageV10 : global::Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage.MobileProBasePageV10
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __InitComponentRuntime()
        {
            // Loading comes first because the named labels exist in this page's name scope only
            // after the XAML has been loaded into it.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Ralrivel.MobilePro.UI.Pages.AboutPage.AboutPageV10));
            xxamAppVersionLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "xxamAppVersionLabel");
            xxamCompatVersionLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "xxamCompatVersionLabel");
            xxamWebsiteVersionNumberLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "xxamWebsiteVersionNumberLabel");
        }
    }
}
