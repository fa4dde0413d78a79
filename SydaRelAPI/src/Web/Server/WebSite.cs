using System;

namespace SydaRel.API.Web.Server
{
	/// <summary>
	/// Delegate for processing http request and writing data to response.
	/// </summary>
	public delegate ProcessingStatus ProcessRequestHandler(IHttpRequest request, IHttpResponse response);

	/// <summary>
	/// Status of request processing
	/// </summary>
	[Serializable]
	public enum ProcessingStatus
	{
		Unknown,
		/// <summary>
		/// The response is finished later, in this method or on another thread, after the handler
		/// returns.
		/// </summary>
		Async,		// In any kind of asynchrones processing - within the method or in other thread.
		Complete	// Complete initialization in method call, processing should be finish after return from method call.
	}
}
