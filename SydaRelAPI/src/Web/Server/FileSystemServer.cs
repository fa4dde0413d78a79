/*
 * Serves files from a local folder over a binding registered with RemotingWebServer. Requests
 * whose path ends in one of the configured names go to a supplied handler, and folder contents can
 * be listed as HTML. ProcessRequest is the registered entry: it rejects addresses in
 * NetworkDenyList with 403 and delegates the rest to ProcessRequestInternal. When LogFolder is
 * set, it then appends one space-separated line per request to a per-day log file. The public
 * fields are read on every request, so changes apply to the next one.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using SydaRel.API.Tools;
using SydaRel.API.Collections;
using SydaRel.API.Net;
using SydaRel.API.Web;
using SydaRel.API.IO;
using System.Web;


namespace SydaRel.API.Web.Server
{
	public class FileSystemServer
	{
		object logAccessSyncRoot = new object();
		/// <summary>
		/// Extension-to-content-type map filled once by the static constructor. Keys are lowercase
		/// without the dot, and unlisted extensions are served as application/octet-stream.
		/// </summary>
		private static Hashtable mimeTypes;
		private string folder;
		private string[] dynamicRequestFiles;
		private ProcessRequestHandler dynamicRequestHandler;

		public bool EnableFolderBrowsing;

		public string DefaultDocument;

		public string LogFolder;

		public IP4NetworkList NetworkDenyList;

		public FileSystemServer (
			WebBinding binding,
			string folder, 
			string[] dynamicRequestFiles,
			ProcessRequestHandler dynamicRequestHandler)
		{
			this.folder = folder;
			this.dynamicRequestFiles = dynamicRequestFiles;
			this.dynamicRequestHandler = dynamicRequestHandler;

			// Registration happens in the constructor, so requests can arrive before the caller
			// sets the public fields.
			RemotingWebServer.RegisterApplication (binding, ProcessRequest);
		}

		static FileSystemServer ()
		{
			mimeTypes = new Hashtable ();
			mimeTypes ["html"] = "text/html";
			mimeTypes ["htm"] = "text/html";
			mimeTypes ["txt"] = "text/plain";
			mimeTypes ["css"] = "text/css";
			mimeTypes ["xml"] = "text/xml";
			mimeTypes ["gif"] = "image/gif";
			mimeTypes ["jpeg"] = "image/jpeg";
			mimeTypes ["jpg"] = "image/jpeg";
			mimeTypes ["png"] = "image/png";
			mimeTypes ["tiff"] = "image/tiff";
		}

		public string Folder {
			get {
				return this.folder;
			}

			set {
				this.folder = value; 
			}
		}

		static string LogLineEncode (string source)
		{
			// Fields are separated by single spaces, so spaces and newlines inside a value become
			// '+' to keep each entry on one line with a fixed field count.
			return source.Replace ('\n', '+').Replace(' ', '+');
		}

		static bool IsInsideFolder (string folder, string path)
		{
			try
			{
				// The trailing separator on both sides stops a sibling such as C:\site2 from
				// matching root C:\site\. GetFullPath also collapses "..", so C:\site\..\x becomes
				// C:\x\ and fails the check. Any exception from an invalid path counts as outside.
				string root = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return (Path.GetFullPath (path) + Path.DirectorySeparatorChar).StartsWith (root, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		ProcessingStatus ProcessRequest (IHttpRequest request, IHttpResponse response)
		{
			var status = ProcessingStatus.Unknown;

			var beginDate = DateTime.Now;

			// The client address comes from the __IPAddress header, with "-" when absent.
			string ip = request.Headers ["__IPAddress"] != null ? request.Headers ["__IPAddress"].ToString () : "-";

			bool allow = true;
			if (NetworkDenyList != null && NetworkDenyList.ContainsIP (ip))
			{
				response.HttpResponseCode = 403;
				status = ProcessingStatus.Complete;

				allow = false;
			}

			if (allow)
				status = ProcessRequestInternal (request, response);

			// The measured time covers the deny check and all request processing but not the
			// logging itself.
			var endDate = DateTime.Now;

			if (LogFolder != null)
			{
				string reqHost = request.URI.Host;
				string reqPort = request.URI.Port.ToString ();
				string reqPathAndQuery = request.URI.PathAndQuery;
				string reqReferer = request.Headers ["Referer"] != null ? request.Headers ["Referer"].ToString () : "-";
				string reqUserAgent = request.Headers ["User-Agent"] != null ? request.Headers ["User-Agent"].ToString () : "-";
				string reqVerb = request.Headers ["__RequestVerb"] != null ? request.Headers ["__RequestVerb"].ToString () : "UNKNOWN_METHOD";

				var time = endDate - beginDate;
				string responseCode = response.HttpResponseCode.ToString ();

				string responseSize;
				try
				{
					// Size is known only for HttpRemotingResponse; other responses, or a stream
					// whose Length throws, log "-".
					if (response is HttpRemotingResponse)
					{
						long len = (response as HttpRemotingResponse).stream.Length;
						responseSize = len.ToString ();
					}

					else
						responseSize = "-";
				}
				catch
				{
					responseSize = "-";
				}

				string strLogLine = string.Join (" ", new string[] { 
					beginDate.ToSortableTime (), 
					ip, 
					LogLineEncode (reqVerb),
					LogLineEncode (reqHost), 
					reqPort, 
					LogLineEncode (reqPathAndQuery), 
					LogLineEncode (reqReferer), 
					LogLineEncode (reqUserAgent), 
					responseCode, 
					responseSize, 
					((int) time.TotalMilliseconds).ToString () 
				});

				if (!Directory.Exists (LogFolder))
					Directory.CreateDirectory (LogFolder);

				string strLogFilePath = Path.Combine (LogFolder, beginDate.ToSortableDate () + ".log");
				// The lock serializes appends from concurrent requests within this instance.
				// FileShare.ReadWrite lets others open the file meanwhile.
				lock (logAccessSyncRoot)
				{
					using (FileStream fs = 
						File.Open (strLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
					{
						using (StreamWriter sw = new StreamWriter (fs, Encoding.Default))
						{
							// Append mode positions at the end, so Length is zero only for a new
							// or empty file, which is when the header line is written.
							if (fs.Length == 0)
								sw.WriteLine ("# time ip method host port path-and-query referer userAgent http-code request-size time-taken");

							sw.WriteLine (strLogLine);
						}
					}
				}
			}

			return status;
		}

		ProcessingStatus ProcessRequestInternal (IHttpRequest request, IHttpResponse response)
		{
			string localPath = request.URI.LocalPath;

			if (DefaultDocument != null)
			{
				if (localPath == "/" || localPath == "")
				{
					response.Redirect (new Uri (request.URI, DefaultDocument).ToString ());
					return ProcessingStatus.Complete;
				}
			}

			// The suffix match runs before any folder check, so dynamic names work even with no
			// folder configured; /app/run.aspx matches an entry run.aspx.
			foreach (string requestFile in dynamicRequestFiles)
			{
				if (localPath.EndsWith (requestFile))
					return dynamicRequestHandler (request, response);
			}

			if (folder == null || folder.Trim () == "")
			{
				response.HttpResponseCode = 404;
				return ProcessingStatus.Complete;
			}

			// LocalPath is already unescaped, so escapes like %2e%2e arrive as ".." and the
			// containment check on the next step is needed.
			string path = Path.Combine (folder, localPath.TrimStart ('/'));

			if (!IsInsideFolder (folder, path))
			{
				response.HttpResponseCode = 404;
				return ProcessingStatus.Complete;
			}

			// Listing needs a trailing slash in the URL; without it, a directory path falls
			// through to the file check and ends in 404.
			if (EnableFolderBrowsing && localPath.EndsWith ("/") && Directory.Exists (path))
			{
				int i;
				string n;

				response.ContentType = "text/html";
				response.Charset = "utf-8";

				response.Write ("<html><head></head><body><table border=0 cellpadding=3>");

				foreach (string dir in Directory.GetDirectories (path))
				{
					// Trimming first makes LastIndexOfAny find the separator before the last name,
					// leaving just the folder name for the link.
					n = dir.TrimEnd (new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

					i = n.LastIndexOfAny (new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
					if (i >= 0)
						n = n.Substring (i + 1);

					response.Write (
						"<tr><td><a href='{0}/'>{0}</a><td>{1}<td>{2}", 
						n.MaskHtmlSpecialChars (),
						Directory.GetLastWriteTime (dir),
						"&lt;dir&gt;"
					);
				}

				foreach (string file in Directory.GetFiles (path))
				{
					// Stays "access denied" when reading the size throws.
					n = "access denied";
					try
					{
						n = file.GetFileSize () + " bytes";
					}
					catch
					{
					}

					response.Write (
						"<tr><td><a href='{0}'>{0}</a><td>{1}<td>{2}", 
						Path.GetFileName (file).MaskHtmlSpecialChars (),
						File.GetLastWriteTime (file),
						n
					);
				}

				response.Write ("</table></body></html>");

				return ProcessingStatus.Complete;
			}

			if (File.Exists (path))
			{
				// The open stream is handed to the response as the body. FileShare.ReadWrite lets
				// the file be served while another process writes it.
				FileStream fs = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				response.OutputStream = fs;

				response.ContentType = "application/octet-stream";
				foreach (DictionaryEntry entry in mimeTypes)
				{
					// Matching includes the dot and lowercases the path, so /a/PIC.JPG gets
					// image/jpeg.
					if (request.URI.LocalPath.ToLower().EndsWith ("." + entry.Key.ToString ()))
					{
						response.ContentType = entry.Value.ToString ();
						break;
					}
				}

				// "r" is the RFC 1123 date format used by HTTP headers.
				response.Headers ["Last-Modified"] = File.GetLastWriteTimeUtc (path).ToString ("r");

				return ProcessingStatus.Complete;
			}

			response.HttpResponseCode = 404;
			return ProcessingStatus.Complete;
		}
	}
}
