/*
 * Extends the audit log page by adding one extra entry, "Deleted Records (Blue)", to the drop-down
 * menu the base page builds, and inherits everything else.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Timers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Constants;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
    public class AuditLogPageV23 : AuditLogPageV10
    {
        public AuditLogPageV23() : base()
        {
        }

        protected override List<string> GetDropDownMenu()
        {
            List<string> dropdownMenu = base.GetDropDownMenu();
            // Appended after the base entries, so it appears last in the menu.
            dropdownMenu.Add("Deleted Records (Blue)");
            return dropdownMenu;
        }
    }
}
