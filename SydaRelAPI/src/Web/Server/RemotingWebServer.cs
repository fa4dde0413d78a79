/*
 * All state is static and guarded by syncRoot. RegisterApplication adds a listener prefix and a
 * binding/handler pair, starting the listener on first use. OnContext keeps one chain of
 * BeginGetContext calls alive, and Process picks a handler and copies its HttpRemotingResponse
 * into the listener's response. Close drops both the listener and the applications, so a later
 * registration starts a fresh listener.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;

namespace SydaRel.API.Web.Server
{
	/// <summary>
	/// Serves registered applications over HTTP. Each request goes to the first application whose
	/// binding matches the address, port and host that the request arrived on.
	/// </summary>
	public class RemotingWebServer
	{
		static readonly object syncRoot = new object();
		static HttpListener listener;
		static ArrayList applications = new ArrayList();

		RemotingWebServer()
		{
		}

		public static void RegisterApplication(WebBinding binding, ProcessRequestHandler handler)
		{
			lock(syncRoot)
			{
				if(listener == null)
					listener = new HttpListener();

				// A binding without host or address listens on every address of its port.
				string host = binding.Host != null ? binding.Host : (binding.IP.Equals(IPAddress.Any) ? "+" : binding.IpAddress);
				listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, binding.Port > 0 ? binding.Port : 80));
				applications.Add(new DictionaryEntry(binding, handler));

				if(!listener.IsListening)
				{
					listener.Start();
					listener.BeginGetContext(OnContext, listener);
				}
				Debugger.Info("Web application registered on {0}", binding);
			}
		}

		/// <summary>
		/// Stops listening and forgets every application.
		/// </summary>
		public static void Close()
		{
			lock(syncRoot)
			{
				if(listener != null)
					listener.Close();
				listener = null;
				applications.Clear();
			}
		}

		static void OnContext(IAsyncResult ar)
		{
			HttpListener l = ar.AsyncState as HttpListener;
			HttpListenerContext context;
			try
			{
				context = l.EndGetContext(ar);
				// The next accept is queued before this request is handled, so requests are served
				// concurrently. After Close, EndGetContext throws and the chain ends.
				l.BeginGetContext(OnContext, l);
			}
			catch(Exception)
			{
				// the listener was closed
				return;
			}
			Process(context);
		}

		static void Process(HttpListenerContext context)
		{
			HttpListenerResponse output = context.Response;
			try
			{
				HttpRequest request = new HttpRequest(context.Request);
				ProcessRequestHandler handler = null;
				// The handler is chosen under the lock but run outside it, so a slow handler holds
				// up neither other requests nor registration.
				lock(syncRoot)
				{
					foreach(DictionaryEntry application in applications)
					{
						if((application.Key as WebBinding).Match(request.AcceptedBinding))
						{
							handler = application.Value as ProcessRequestHandler;
							break;
						}
					}
				}
				if(handler == null)
				{
					output.StatusCode = 404;
					return;
				}

				HttpRemotingResponse response = new HttpRemotingResponse(new TransportHeaders());
				try
				{
					handler(request, response);
				}
				catch(HttpRedirectException e)
				{
					output.Redirect(e.Target);
					return;
				}
				response.FinalizeResponse();

				// The status comes from the internal "__HttpStatusCode" header and defaults to
				// 200. No "__" header is sent to the client, and Content-Type is set through the
				// ContentType property.
				object code = response.headers["__HttpStatusCode"];
				output.StatusCode = code != null ? Convert.ToInt32(code) : 200;
				foreach(DictionaryEntry header in response.headers)
				{
					string name = header.Key.ToString();
					if(name.StartsWith("__"))
						continue;
					if(name == "Content-Type")
						output.ContentType = header.Value.ToString();
					else
						output.AddHeader(name, header.Value.ToString());
				}
				if(response.stream != null)
				{
					using(Stream body = response.stream)
					{
						// The length is set only for seekable streams, counted from the current
						// position; otherwise the response goes out with no preset length.
						if(body.CanSeek)
							output.ContentLength64 = body.Length - body.Position;
						body.CopyTo(output.OutputStream);
					}
				}
			}
			catch(Exception e)
			{
				Debugger.Critical("Request failed: {0}", e);
				// Setting the status throws if headers were already sent when the failure
				// happened; that is swallowed so that Close still runs in finally.
				try
				{
					output.StatusCode = 500;
				}
				catch
				{
				}
			}
			finally
			{
				output.Close();
			}
		}
	}
}
