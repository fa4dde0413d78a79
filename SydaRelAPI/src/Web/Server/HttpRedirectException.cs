using System;

namespace SydaRel.API.Web.Server
{
	/// <summary>
	/// Used by the http server.
	/// </summary>
	internal class HttpRedirectException : ApplicationException
	{
		/// <summary>
		/// Holds the target passed to the constructor, unchanged.
		/// </summary>
		public readonly string Target;

		public HttpRedirectException( string target )
		{
			Target = target;
		}
	}
}
