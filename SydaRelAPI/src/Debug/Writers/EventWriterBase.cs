/*
 * Base for event writers: public WriteEvents passes each batch straight to the subclass's
 * WriteEventsInternal.
 */
using SydaRel.API.Debug;

namespace SydaRel.API.Debug.Writers
{
	public abstract class EventWriterBase : IEventWriter
	{
		protected abstract void WriteEventsInternal(Event[] events);
		
		public void WriteEvents(Event[] events)
		{
			WriteEventsInternal(events);
		}
		
		public abstract void Close();
	}
}
