using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using SydaRel.API.Tools;

namespace SydaRel.API.CustomerFeedback
{
	/// <summary>
	/// Collects a short report of a program run and posts it to the feedback address on
	/// Shutdown. The environment variable SYDAREL_FEEDBACK_URL, when set, replaces the address.
	/// </summary>
	public static class SimpleFeedback
	{
		static readonly object syncRoot = new object();
		static string address;
		static string applicationId;
		static StringBuilder report = new StringBuilder();

		public static void Init(string address, string applicationId)
		{
			lock(syncRoot)
			{
				string overrideAddress = Environment.GetEnvironmentVariable("SYDAREL_FEEDBACK_URL");
				SimpleFeedback.address = String.IsNullOrEmpty(overrideAddress) ? address : overrideAddress;
				SimpleFeedback.applicationId = applicationId;
			}
		}

		static void Add(string line)
		{
			lock(syncRoot)
			{
				report.AppendLine(line);
			}
		}

		public static void Startup()
		{
			Add("Startup: " + SydaRelConvert.ToSortableTime(DateTime.Now));
		}

		public static void AddEnvironmentInfo()
		{
			Add("OS: " + Environment.OSVersion);
			Add("Runtime: " + Environment.Version + (Library.RuntimeIsMono ? " (Mono)" : ""));
			Add("Assemblies:\r\n" + SydaRelApplication.DescribeLoadedAssemblies(false));
		}

		/// <summary>
		/// Posts the report once; nothing is sent when Init was never called. A failure is only
		/// logged.
		/// </summary>
		public static void Shutdown()
		{
			string url, body;
			lock(syncRoot)
			{
				if(address == null)
					return;
				url = address;
				body = "id=" + HttpUtility.UrlEncode(applicationId) + "&report=" + HttpUtility.UrlEncode(report.ToString());
				address = null;
				report.Length = 0;
			}
			try
			{
				HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				req.Timeout = 10000;
				byte[] data = Encoding.UTF8.GetBytes(body);
				using(Stream s = req.GetRequestStream())
					s.Write(data, 0, data.Length);
				req.GetResponse().Close();
				Debugger.Info("Feedback sent to {0}", url);
			}
			catch(Exception e)
			{
				Debugger.Warning("Feedback not sent to {0}: {1}", url, e.Message);
			}
		}
	}
}
