/*
 * Takes batches of Event records to write, and a Close call.
 */
namespace SydaRel.API.Debug.Writers
{
	public interface IEventWriter
	{
		void WriteEvents(Event[] events);

		void Close();
	}
}
