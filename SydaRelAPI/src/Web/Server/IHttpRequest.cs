/*
 * Describes a received HTTP request through read-only views of its address, the binding that
 * accepted it, headers, query and form values, uploaded files, cookies and the body stream.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Collections.Specialized;
using System.Runtime.Remoting.Channels;

namespace SydaRel.API.Web.Server
{
	/// <summary>
	/// HTTP request.
	/// </summary>
	public interface IHttpRequest
	{
		Uri URI { get; }

		WebBinding AcceptedBinding { get; }

		bool IsFilesAvailable { get; }

		ITransportHeaders Headers { get; }
		NameValueCollection QueryString { get; }
		NameValueCollection Form { get; }
		Hashtable Files { get; }
		CookieCollection Cookies { get; }
		Stream InputStream { get; }
	}
}
