/*
 * Extends the V10 select field view so that quick-add on its select list is offered only when the
 * V25 field model enables it, security allows it and a new-record form is named.
 */
using Ralrivel.MobilePro.Data.System.FormField;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class SelectFormFieldViewV25 : SelectFormFieldViewV10
	{
		/// <summary>
		/// A null base model gives null here, but a base model of any other type throws
		/// InvalidCastException.
		/// </summary>
		private FormFieldModelV25 msqlFormFieldModelV25 => (FormFieldModelV25)msqlFormFieldModelV10;

		protected override bool SelectListQuickAddEnabled()
		{
			// The null test comes first so the later checks never dereference a missing model.
			return msqlFormFieldModelV25 != null && msqlFormFieldModelV25.mblnEnableSelectListQuickAdd && msqlFormFieldModelV25.mblnSecurityAllowQuickAdd && !string.IsNullOrWhiteSpace(msqlFormFieldModelV25.mstrNewRecordForm);
		}
	}
}
