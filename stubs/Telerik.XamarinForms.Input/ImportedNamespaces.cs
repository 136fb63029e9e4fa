// Stand-in for the Telerik UI for Xamarin namespaces Telerik.XamarinForms.Input.TimePicker,
// .AutoComplete and .RadioButton (package not served here). The files only import them, so each holds one
// internal type.
namespace Telerik.XamarinForms.Input.TimePicker
{
    internal static class NamespaceHolder
    {
    }
}

namespace Telerik.XamarinForms.Input.AutoComplete
{
    internal static class NamespaceHolder
    {
    }
}

namespace Telerik.XamarinForms.Input.RadioButton
{
    internal static class NamespaceHolder
    {
    }
}
