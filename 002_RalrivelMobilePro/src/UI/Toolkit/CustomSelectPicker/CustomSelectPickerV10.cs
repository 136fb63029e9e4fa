/*
 * Picker subclass that adds nothing beyond an empty constructor.
 */
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomSelectPicker
{
	public class CustomSelectPickerV10 : Picker
	{
		#region Constructors

		public CustomSelectPickerV10()
		{
		}

		#endregion
	}
}
