/*
 * Extension that escapes the five HTML special characters in a string; null becomes an empty
 * string.
 */
using System;
namespace SydaRel.API.Tools
{
	public static class SydaRelHtml
	{
		public static string MaskHtmlSpecialChars(this string source)
		{
			if(source == null) return string.Empty;
			System.Text.StringBuilder builder = new System.Text.StringBuilder(source);
			// The & is replaced first so the ampersands of the later entities are not escaped
			// again.
			return builder.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&#39;").Replace("<", "&lt;").Replace(">", "&gt;").ToString();
		}
	}
}
