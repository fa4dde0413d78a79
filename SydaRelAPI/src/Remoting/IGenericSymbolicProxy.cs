namespace SydaRel.API.Remoting
{
	/// <summary>
	/// Generic proxy interface, implemented in GenericProxy class. It gives opportunity
	/// to have symbolic-level access to the proxy object.
	/// </summary>
	public interface IGenericSymbolicProxy
	{
		/// <summary>
		/// Calls method.
		/// </summary>
		/// <param name="method"></param>
		/// <returns></returns>
		object Invoke(string method);
		
		/// <summary>
		/// Calls method.
		/// </summary>
		/// <param name="method"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		object Invoke(string method, params object[] args);

		/// <summary>
		/// Gets property value.
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		object Get(string property);

		/// <summary>
		/// Sets property value.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="val"></param>
		void Set(string property, object val);
	}
}
