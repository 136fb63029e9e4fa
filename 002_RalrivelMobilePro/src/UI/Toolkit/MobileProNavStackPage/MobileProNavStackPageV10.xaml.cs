/*
 * Abstract base for pages pushed on a navigation stack; each subclass must implement Initialize,
 * which receives a CenterPageConfigV10 and returns a bool, and declares no XAML of its own.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

namespace Ralrivel.MobilePro.UI.Toolkit.MobileProNavStackPage
{
    // This Type Does Not Generate Xaml
    public abstract class MobileProNavStackPageV10 : MobileProBasePageV10
    {
        public MobileProNavStackPageV10()
        {
        }

        /// LifeCycle
        public abstract bool Initialize(CenterPageConfigV10 pfptCenterPageConfigV1);
    }
}
