/*
 * Transliterates text letter by letter in two ways. ToEnglishInternal uses a built-in Cyrillic
 * table filled in the static constructor. ToEnglish instead looks each letter up in an optional
 * toEnglish.xml, loaded once from the current working directory, and throws NotSupportedException
 * without it. Non-letters, and letters with no entry, pass through unchanged.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;

namespace SydaRel.API.Tools {
	public static class SydaRelLanguage {
		private static Dictionary<char, string> toEnglishTable;
		private static XPathDocument toEnglishTableExternal;
		static SydaRelLanguage() {
			toEnglishTable= new Dictionary<char, string>();
			toEnglishTableExternal= null;
			toEnglishTable.Add('а', "a");
			toEnglishTable.Add('б', "b");
			toEnglishTable.Add('в', "v");
			toEnglishTable.Add('г', "g");
			toEnglishTable.Add('д', "d");
			toEnglishTable.Add('е', "e");
			toEnglishTable.Add('ё', "e");
			toEnglishTable.Add('ж', "j");
			toEnglishTable.Add('з', "z");
			toEnglishTable.Add('и', "i");
			toEnglishTable.Add('к', "k");
			toEnglishTable.Add('л', "l");
			toEnglishTable.Add('м', "m");
			toEnglishTable.Add('н', "n");
			toEnglishTable.Add('о', "o");
			toEnglishTable.Add('п', "p");
			toEnglishTable.Add('р', "r");
			toEnglishTable.Add('с', "s");
			toEnglishTable.Add('т', "t");
			toEnglishTable.Add('у', "u");
			toEnglishTable.Add('ф', "f");
			toEnglishTable.Add('х', "h");
			toEnglishTable.Add('ц', "c");
			toEnglishTable.Add('ч', "ch");
			toEnglishTable.Add('ш', "sh");
			toEnglishTable.Add('щ', "sh");
			toEnglishTable.Add('ъ', "");
			toEnglishTable.Add('ы', "i");
			toEnglishTable.Add('ь', "");
			toEnglishTable.Add('э', "e");
			toEnglishTable.Add('ю', "u");
			toEnglishTable.Add('я', "ya");
			toEnglishTable.Add('й', "i");
			// Checked only once, on first use of the class; a file added later has no effect in
			// this process.
			if(File.Exists("toEnglish.xml"))
				toEnglishTableExternal= new XPathDocument("toEnglish.xml");
		}
		private static string ToEnglish(char c) {
			if(toEnglishTableExternal== null) throw new NotSupportedException("No toEnglish.xml present (root/replace[@what/@to]).");
			bool lower= char.IsLower(c);
			bool upper= char.IsUpper(c);
			char c1= char.ToLower(c);
			// Looks for replace elements that are grandchildren of root with a matching lowercased
			// what attribute; only the first match's to value is used.
			XPathNodeIterator ni= toEnglishTableExternal.CreateNavigator().Select(string.Format("root/*/replace[@what='{0}']/@to", c1));
			if(ni.MoveNext()) {
				StringBuilder sb= new StringBuilder(ni.Current.Value);
				if(sb.Length> 0) {
					// Only the first character of the replacement takes the source letter's case,
					// e.g. an uppercase letter mapped to "sh" gives "Sh".
					if(lower) sb[0]= char.ToLower(sb[0]);
					if(upper) sb[0]= char.ToUpper(sb[0]);
				}
				return sb.ToString();
			}
			return c.ToString();
		}
		public static string ToEnglish(string text) {
			StringBuilder sb= new StringBuilder(text.Length);
			for(int i=0;i<text.Length;++i) {
				char c= text[i];
				if(char.IsLetter(c))
					sb.Append(ToEnglish(c));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
		public static string ToEnglishInternal(string text) {
			StringBuilder sb= new StringBuilder(text.Length);
			for(int i=0;i<text.Length;++i) {
				char c= text[i];
				if(char.IsLetter(c)) {
					char c1= char.ToLower(c);
					if(toEnglishTable.ContainsKey(c1)) {
						string r= toEnglishTable[c1];
						// Here the whole replacement is uppercased instead, e.g. 'Ш' becomes "SH"
						// and 'Я' becomes "YA".
						if(char.IsUpper(c)) r= r.ToUpper();
						sb.Append(r);
					} else
						sb.Append(c);
				} else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
