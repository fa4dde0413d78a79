namespace SydaRel.API
{
	/// <summary>
	/// State of the library: Invalid before Init, Online after it, Closing and Closed during and
	/// after Close.
	/// </summary>
	public enum LibraryStatus
	{
		Invalid,
		Online,
		Closing,
		Closed
	}
}
