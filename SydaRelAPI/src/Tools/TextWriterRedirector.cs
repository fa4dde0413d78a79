using System;
using System.Collections;
using System.Text;

namespace SydaRel.API.Tools
{
	/// <summary>
	/// Passes everything written to each writer in TextWriters, flushing each one, so console
	/// text reaches every attached writer at once.
	/// </summary>
	public class TextWriterRedirector : System.IO.TextWriter
	{
		public readonly ArrayList TextWriters = ArrayList.Synchronized(new ArrayList());

		public override Encoding Encoding
		{
			get { return Encoding.Default; }
		}

		public override void Write(char value)
		{
			Write(value.ToString());
		}

		public override void Write(char[] buffer, int index, int count)
		{
			Write(new string(buffer, index, count));
		}

		public override void Write(string value)
		{
			foreach (System.IO.TextWriter w in TextWriters.ToArray())
			{
				w.Write(value);
				w.Flush();
			}
		}
	}
}
