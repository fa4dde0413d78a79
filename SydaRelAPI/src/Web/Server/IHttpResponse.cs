/*
 * Shapes an HTTP reply through headers, cookies, charset, content type and status code, plus
 * writing text, clearing and redirecting.
 */
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;

namespace SydaRel.API.Web.Server
{
	public interface IHttpResponse
	{
		ITransportHeaders Headers
		{
			get;
		}
		CookieCollection Cookies
		{
			get;
		}

		string Charset
		{
			get;
			set;
		}

		string ContentType
		{
			get;
			set;
		}

		int HttpResponseCode
		{
			get;
			set;
		}

		void Clear();

		void Write(string what);
		void Write(string what, params object[] args);
		void Redirect(string URI);
		/// <summary>
		/// This is write-only, so callers can assign the target stream but cannot read it back.
		/// </summary>
		Stream OutputStream
		{
			set;
		}
	}
}
