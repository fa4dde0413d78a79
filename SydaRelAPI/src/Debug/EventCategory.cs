namespace SydaRel.API.Debug
{
	/// <summary>
	/// Category of event
	/// </summary>
	public enum EventCategory
	{
		/// <summary>
		/// Separates system-level events from application events.
		/// </summary>
		System,
		Application
	}
}
