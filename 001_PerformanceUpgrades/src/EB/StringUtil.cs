using System.Text;

namespace EB
{
    public static class StringUtil
    {
        /// <summary>
        /// The text made fit to be one segment of a Dot path: every character other than a letter,
        /// digit or '_' becomes '_'.
        /// </summary>
        public static string SafeKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(key.Length);
            foreach (char c in key)
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return sb.ToString();
        }
    }
}
