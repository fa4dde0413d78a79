namespace SydaRel.API.Remoting
{
	/// <summary>
	/// Marks the proxies that GenericProxy.Create builds.
	/// </summary>
	public interface IGenericProxy
	{
	}
}
