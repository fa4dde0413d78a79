/*
 * Event records one debug message along with its category, its type, a sequence number that is
 * unique within the process, the local time, a thread identifier and a fixed request id of "na".
 * ToString builds one space-separated line from it. Unless Debugger.Show.PureOutput is set, the
 * Debugger.Show flags pick which fields are added, each padded to a fixed width, and the message
 * always comes last.
 */
using System;
using System.Threading;
using System.Text;
using System.Collections;

namespace SydaRel.API.Debug
{
	/// <summary>
	/// Represents an event in a debug stream.
	/// </summary>
	public class Event
	{
		public readonly EventCategory Category;
		public readonly EventType EventType;

		public readonly string Message;
		public readonly string Source;
		public readonly long EventId; // unique, incremented for each event in this App Domain
		public readonly DateTime Time;
		public readonly string ThreadId;
		public readonly string RequestId;

		static long currentEventId = 0;

		public Event( EventCategory category, EventType eventType, string source, string message )
		{
			this.Message = message;
			this.Source = source;
			this.Category = category;
			this.EventType = eventType;
			// Interlocked.Increment keeps ids unique when events are created on several threads at
			// once, and the first event gets 1.
			this.EventId = Interlocked.Increment( ref currentEventId );
			this.Time = DateTime.Now;
			this.ThreadId = Thread.CurrentThread.GetHashCode().ToString();
			this.RequestId = "na";
		}

		public string CategoryCode 
		{
			get
			{
				switch (Category)
				{
					case EventCategory.Application: return "A";
					case EventCategory.System: return "S";
				}

				// Any other category throws, so ToString fails for such an event when ClassAndType
				// is shown.
				throw new ApplicationException();
			}
		}

		public string TypeCode 
		{
			get
			{
				switch (this.EventType)
				{
					case SydaRel.API.EventType.Debug: return "D";
					case SydaRel.API.EventType.Info: return "I";
					case SydaRel.API.EventType.Warning: return "W";
					case SydaRel.API.EventType.Critical: return "C";
				}

				throw new ApplicationException();
			}
		}

		public override string ToString()
		{
			ArrayList a = new ArrayList();

			if (!Debugger.Show.PureOutput) // pure output has no categorization information
			{
				if (Debugger.Show.ClassAndType)
					a.Add(this.CategoryCode + this.TypeCode);
				if (Debugger.Show.EventId)
					a.Add(String.Format("{0,-6}", this.EventId));
				if (Debugger.Show.DateTime)
					a.Add(String.Format("{0,-12}", this.Time));
				if (Debugger.Show.ThreadId)
					a.Add(String.Format("{0,-6}", this.ThreadId));
				if (Debugger.Show.RequestId)
					a.Add(String.Format("{0,-6}", this.RequestId));
				if (Debugger.Show.Source)
					a.Add(String.Format("{0,-26}", this.Source));
			}
			
			a.Add(this.Message);
			
			StringBuilder b = new StringBuilder();

			foreach (string s in a)
				b.AppendFormat("{0} ", s);

			// This removes the separator space that the loop appended after the last item.
			if (b.Length > 0)
				b.Length--;

			return b.ToString();
		}
	}
}
