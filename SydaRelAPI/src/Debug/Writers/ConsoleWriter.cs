/*
 * Writes each event batch to the console as one block, one line per event, and prints a closing
 * marker when closed.
 */
using System;
using System.Text;

namespace SydaRel.API.Debug.Writers
{
	public class ConsoleWriter : EventWriterBase
	{
		public ConsoleWriter()
		{
		}

		protected override void WriteEventsInternal(Event[] evts)
		{
			StringBuilder sb = new StringBuilder();
			foreach(Event evt in evts)
			{
				sb.AppendFormat("{0}\n", evt);
			}

			Console.Write(sb.ToString());
		}
		
		public override void Close()
		{
			Console.WriteLine("=== CONSOLE WRITER CLOSED ===");
		}
	}
}
