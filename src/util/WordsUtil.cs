/*
 * Counts UTF-16 chars that are not whitespace: each Chinese character counts one, and spaces, tabs
 * and newlines count none.
 */
namespace elteNia.util
{
    class WordsUtil
    {
        /// <summary>
        /// 字数，不计空白
        /// </summary>
        public static int GetLength(string text)
        {
            int length = 0;
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    length++;
                }
            }
            return length;
        }
    }
}
