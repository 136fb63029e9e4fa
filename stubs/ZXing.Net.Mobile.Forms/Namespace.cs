// Stand-in for the namespace ZXing.Net.Mobile.Forms (package ZXing.Net.Mobile.Forms, not served here).
// The app only imports it (using) and calls none of its views, so it holds no public type.
namespace ZXing.Net.Mobile.Forms
{
    internal static class NamespaceMarker
    {
    }
}
