/*
 * Ways a field is bound: to data, related data, nothing, or user-defined.
 */
namespace Ralrivel.MobilePro.Data.System.Field
{
    public enum FieldBindingType
    {
        Data, Related, Unbound, UserDefined
    }
}
