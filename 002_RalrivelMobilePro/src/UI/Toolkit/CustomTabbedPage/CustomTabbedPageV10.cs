/*
 * TabbedPage subclass that adds nothing beyond an empty constructor.
 */
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomTabbedPage
{
	public class CustomTabbedPageV10 : TabbedPage
	{
		#region Constructors

		public CustomTabbedPageV10()
		{
		}

		#endregion
	}
}
