using System.Text;
using System.Net;

namespace SydaRel.API.Tools
{
    /// <summary>
    /// Функции, связанные с протоколом HTTP
    /// </summary>
    public class SydaRelHttp
    {
        private SydaRelHttp() { }
        /// <summary>
        /// Отпрасить строку с куки в коллекцию куки
        /// </summary>
        public static void ParseCookies(string stringToParse, CookieCollection collectionToFill)
        {
            // Each match is one name=value pair; spaces around '=' are skipped and ';' or spaces
            // end a value, which may itself hold '='. Names hold no spaces, ';' or '='.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"([^=;\s]+)(?:[\s]*)=(?:[\s]*)([^;\s]*)(?:[;\s]*)");
            System.Text.RegularExpressions.MatchCollection matches = regex.Matches(stringToParse);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                Cookie c = new Cookie();
                c.Name = m.Groups[1].Value;
                c.Value = m.Groups[2].Value;
                collectionToFill.Add(c);
            }
        }

        public static string CookiesString(CookieCollection cookies)
        {
            // Returns null, not an empty string, when there are no cookies.
            if (cookies.Count == 0) return null;
            StringBuilder sb = new StringBuilder(4096);
            foreach (Cookie c in cookies)
                sb.AppendFormat("{0}={1}; ", c.Name, c.Value);
            // Drops the trailing "; " left after the last pair.
            sb.Length -= 2;
            return sb.ToString();
        }
    }
}
