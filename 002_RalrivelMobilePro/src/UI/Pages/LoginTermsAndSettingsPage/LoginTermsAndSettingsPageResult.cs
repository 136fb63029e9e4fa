/*
 * Carries whether the user accepted, together with the terms and conditions text.
 */
namespace Ralrivel.MobilePro.UI.Pages.LoginTermsAndSettingsPage
{
    public struct LoginTermsAndSettingsPageResult
    {
        public bool Accepted;
        public string TermsAndConditions;
    }
}
