/*
 * A numeric checklist entry field that checks each new value as a formatted number and puts back
 * the previous value if the check fails, before passing the change event on to the base view.
 */
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NumberChecklistItemFieldView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NumberChecklistItemFieldViewV10
	{
		public NumberChecklistItemFieldViewV10()
		{
			InitializeComponent();
		}

		protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
		{
			base.OnXxamEntryField_Focused(sender, e);
		}

		public override void OnValueChanged(ChecklistItemPropertyChangedEvent e)
		{
			// Make sure that only valid numbers may be entered.
			if (!SysUtilsV10.IsValidFormattedValue((string)e.NewValue, FieldDataType.Number))
			{
				// Overwriting the event's new value in place means the base handler on the
				// following line receives the old value instead of the rejected text.
				e.NewValue = e.OldValue;
			}

			base.OnValueChanged(e);
		}
	}
}
