/*
 * Collects an HTTP response for the remoting server: status code, content type, charset, cookies
 * and body, all written into the transport headers. The body comes either from a caller-supplied
 * OutputStream or from buffered Write calls into an internal MemoryStream. The two modes exclude
 * each other until Clear resets them. FinalizeResponse adds status, Content-Type and Set-Cookie
 * headers, then logs every header.
 */
using System; 
using System.Collections;
using System.Net;
using System.IO;
using System.Web.SessionState;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Proxies;
namespace SydaRel.API.Web.Server {
	class HttpRemotingResponse: IHttpResponse {
		internal ITransportHeaders headers;
		internal Stream stream;

		internal int httpResponseCode;
		private string contentType;
		private string charset;

		private System.Text.Encoding encoding;

		internal HttpRemotingResponse(ITransportHeaders headers) {
			this.headers= headers;
			stream= null;
			httpResponseCode= 200;
		}

		public ITransportHeaders Headers {
			get {
				return headers;
			}
		}
		private CookieCollection cookieCollection= null;
		public CookieCollection Cookies {
			get {
				if(cookieCollection== null)
					cookieCollection= new CookieCollection();
				return cookieCollection;
			}
		}
		public string ContentType {
			get {
				return contentType;
			}
			set {
				contentType= value;
			}
		}
		public string Charset {
			get {
				return charset;
			}
			set {
				// Encoding.GetEncoding throws for an unknown or null name, and then neither field
				// changes.
				encoding= System.Text.Encoding.GetEncoding(value);
				charset= value;
			}
		}
		public int HttpResponseCode {
			get {
				return httpResponseCode;
			}
			set {
				httpResponseCode= value;
			}
		}
		private bool standardHeadersAdded= false;
		/// <summary>
		/// Runs at most once until Clear. With ContentType "text/html" and Charset "utf-8" it sets
		/// Content-Type to "text/html; charset=utf-8". A blank ContentType adds no header.
		/// </summary>
		private void AddStandardHeaders() {
			if(standardHeadersAdded) return;
			if(contentType!= null && contentType.Trim().Length> 0) {
				if(charset!= null && charset.Trim().Length> 0) {
					headers["Content-Type"]= string.Format("{0}; charset={1}", contentType, charset);
				} else {
					headers["Content-Type"]= contentType;
				}
			}
			standardHeadersAdded= true;
		}

		/// <summary>
		/// Headers already written, the status, the content type, the charset and the cookies all
		/// stay as they are.
		/// </summary>
		public void Clear() {
			standardHeadersAdded= false;
			stream= null;
			memoryStream= null;
		}
		private MemoryStream memoryStream= null;
		public void Write(string what) {
			if(contentType== null) throw new InvalidOperationException("You should set ContentType property for buffered text output.");
			if(charset== null) throw new InvalidOperationException("You should set Charset property for buffered text output.");
			if(memoryStream== null) {
				if(stream!= null)
					throw new InvalidOperationException("Cannot enter buffered text output mode after setting Stream.");
				AddStandardHeaders();
				memoryStream= new MemoryStream();
				stream= memoryStream;
			}
			// Each call appends at the end and then rewinds, so the stream is always readable from
			// its start however many writes came before.
			byte[] buf= encoding.GetBytes(what);
			memoryStream.Seek(0, SeekOrigin.End);
			memoryStream.Write(buf, 0, buf.Length);
			memoryStream.Seek(0, SeekOrigin.Begin);
		}
		public void Write(string what, params object[] args) {
			Write(string.Format(what, args));
		}
		public void Redirect(string URI) {
			throw new HttpRedirectException(URI);
		}
		public Stream OutputStream {
			set {
				if(memoryStream== null)
					stream= value;
				else
					throw new InvalidOperationException("Cannot set stream after buffered text output (Write) was initiated.");
			}
		}

		internal void FinalizeResponse() {
			if(httpResponseCode!= 200)
				headers["__HttpStatusCode"]= httpResponseCode;
			AddStandardHeaders();
			if(cookieCollection!= null && cookieCollection.Count> 0) {
				string cookieString= Tools.SydaRelHttp.CookiesString(cookieCollection);
				headers["Set-Cookie"]= cookieString;
				Debugger.Event("Set-Cookie: {0} cookie(s)", cookieCollection.Count);
			} else {
				Debugger.Event("No output cookies");
			}
			DumpHeaders();
		}

		private void DumpHeaders() {
			foreach(DictionaryEntry entry in headers) {
				// Cookie values show as "(hidden)" in the log; every other header is logged as is.
				object value= "Set-Cookie".Equals(entry.Key)? "(hidden)": entry.Value;
				Debugger.Event("OUTPUT_HEADER {0} = {1}", entry.Key, value);
			}
		}
	}
}
