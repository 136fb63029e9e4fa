/*
 * Splits a string into tokens on a separator while honouring an escape character, and supplies a
 * StringBuilder helper that returns the text and empties the builder so it can be reused.
 */
using System.Collections.Generic;
using System.Text;

namespace Ralrivel.MobilePro
{
    public static class StringExtensions
    {
        /// <summary>
        /// Yields tokens lazily. The escape character is dropped and the character after it is
        /// copied literally, so with ',' and '\' the input "a\,b,c" yields "a,b" and "c".
        /// </summary>
        public static IEnumerable<string> Tokenize(this string input, char separator, char escape)
        {
            if (input == null)
                yield break;

            var buffer = new StringBuilder();
            bool escaping = false;

            foreach (var c in input)
            {
                if (escaping)
                {
                    buffer.Append(c);
                    escaping = false;
                }
                else if (c == escape)
                {
                    escaping = true;
                }
                else if (c == separator)
                {
                    yield return buffer.Flush();
                }
                else
                {
                    buffer.Append(c);
                }
            }

            // This emits the final token. The separator check keeps an empty trailing token, so
            // "a," yields "a" and "", while empty input yields nothing.
            if (buffer.Length > 0 || (input.Length > 0 && input[input.Length - 1] == separator))
                yield return buffer.Flush();
        }

        public static string Flush(this StringBuilder stringBuilder)
        {
            var result = stringBuilder.ToString();
            stringBuilder.Clear();
            return result;
        }
    }
}
