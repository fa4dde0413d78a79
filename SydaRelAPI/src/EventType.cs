namespace SydaRel.API
{
	/// <summary>
	/// Type of debugger event, from the least to the most severe.
	/// </summary>
	public enum EventType
	{
		Debug,
		Info,
		Warning,
		Critical
	}
}
