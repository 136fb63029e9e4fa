/*
 * Holds a field's control type, binding type, data type and alignment as four enum fields.
 */
using Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.Data.System.Field
{
	public class FieldModelV10
	{
		public FieldControlType menmControlType;

		public FieldBindingType menmBindingType;

		public FieldDataType menmDataType;

		public FieldAlignment menmAlignment;
	}
}
