// Stand-in for ZXing.Result (package ZXing.Net.Mobile, through ZXing.Net; not served here): what a
// scan decoded.
namespace ZXing
{
    public class Result
    {
        public Result(string pstrText) { Text = pstrText; }

        /// <summary>The decoded text of the code.</summary>
        public string Text { get; }
    }
}
