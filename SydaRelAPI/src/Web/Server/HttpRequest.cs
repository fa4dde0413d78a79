/*
 * Turns an HttpListenerRequest into the IHttpRequest that handlers receive. The constructor copies
 * the URL, headers and cookies and buffers the whole body into inputStream, then parses that body
 * by content type: URL-encoded bodies fill form, and multipart bodies go through ParseMultipart
 * and HeaderParameter into form and files. Any other body is reachable only through InputStream.
 * All of this happens at construction, so the properties only return fields.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Runtime.Remoting.Channels;
using SydaRel.API.Tools;

namespace SydaRel.API.Web.Server
{
	/// <summary>
	/// A request received by RemotingWebServer. The body is read whole, so InputStream, Form and
	/// Files all see it.
	/// </summary>
	class HttpRequest : IHttpRequest
	{
		readonly Uri uri;
		readonly WebBinding acceptedBinding;
		readonly ITransportHeaders headers = new TransportHeaders();
		readonly NameValueCollection queryString;
		readonly NameValueCollection form = new NameValueCollection();
		readonly Hashtable files = new Hashtable();
		readonly CookieCollection cookies = new CookieCollection();
		readonly MemoryStream inputStream = new MemoryStream();

		internal HttpRequest(HttpListenerRequest request)
		{
			uri = request.Url;
			acceptedBinding = new WebBinding(request.LocalEndPoint.Address, request.LocalEndPoint.Port, uri.Host);
			foreach(string name in request.Headers)
				headers[name] = request.Headers[name];
			// The verb and the caller's address are stored as headers with a double-underscore
			// prefix, the prefix RemotingWebServer also treats as internal.
			headers["__RequestVerb"] = request.HttpMethod;
			headers["__IPAddress"] = request.RemoteEndPoint.Address.ToString();
			queryString = request.QueryString;
			if(request.Headers["Cookie"] != null)
				SydaRelHttp.ParseCookies(request.Headers["Cookie"], cookies);

			if(request.HasEntityBody)
				request.InputStream.CopyTo(inputStream);
			// Rewound so that both the parsing below and handlers reading InputStream start at the
			// first byte.
			inputStream.Position = 0;
			string contentType = request.ContentType == null ? "" : request.ContentType;
			if(contentType.StartsWith("application/x-www-form-urlencoded"))
				form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(inputStream.ToArray()));
			else if(contentType.StartsWith("multipart/form-data"))
				ParseMultipart(contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length).Trim('"'));
		}

		/// <summary>
		/// A part with a file name goes to Files as bytes, any other part to Form as text.
		/// </summary>
		void ParseMultipart(string boundary)
		{
			// Latin-1 maps each byte to one char, so file contents survive the split unchanged.
			Encoding latin1 = Encoding.GetEncoding(28591);
			string body = latin1.GetString(inputStream.ToArray());
			// Example: with boundary b, the body "--b\r\nhead\r\n\r\nvalue\r\n--b--\r\n" splits
			// into an empty preamble, a "--\r\n" tail and one real part. The preamble and tail are
			// skipped because they have no blank line; the real part's content loses its trailing
			// CRLF and becomes "value".
			foreach(string part in body.Split(new string[] { "--" + boundary }, StringSplitOptions.None))
			{
				int split = part.IndexOf("\r\n\r\n");
				if(split < 0)
					continue;
				string head = part.Substring(0, split);
				string content = part.Substring(split + 4);
				if(content.EndsWith("\r\n"))
					content = content.Substring(0, content.Length - 2);
				string name = HeaderParameter(head, "name");
				if(name == null)
					continue;
				if(HeaderParameter(head, "filename") != null)
					files[name] = latin1.GetBytes(content);
				else
					form[name] = Encoding.UTF8.GetString(latin1.GetBytes(content));
			}
		}

		/// <summary>
		/// Only quoted values are found. The required ';' or space before the parameter keeps
		/// "name" from matching inside "filename".
		/// </summary>
		static string HeaderParameter(string head, string parameter)
		{
			Match m = Regex.Match(head, "[; ]" + parameter + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		public Uri URI
		{
			get { return uri; }
		}

		public WebBinding AcceptedBinding
		{
			get { return acceptedBinding; }
		}

		public bool IsFilesAvailable
		{
			get { return files.Count > 0; }
		}

		public ITransportHeaders Headers
		{
			get { return headers; }
		}

		public NameValueCollection QueryString
		{
			get { return queryString; }
		}

		public NameValueCollection Form
		{
			get { return form; }
		}

		public Hashtable Files
		{
			get { return files; }
		}

		public CookieCollection Cookies
		{
			get { return cookies; }
		}

		public Stream InputStream
		{
			get { return inputStream; }
		}
	}
}
