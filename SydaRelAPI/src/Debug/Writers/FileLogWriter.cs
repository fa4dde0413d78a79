/*
 * Appends events to System.log or Application.log by category, under a SydaRel_Logs folder in the
 * application base directory. Every critical event is also copied to Critical.log. The constructor
 * opens all three files in append mode with a start banner. WriteEventsInternal writes a batch and
 * then flushes each writer, and Close closes them.
 */
using System;
using System.IO;
using System.Text;
using SydaRel.API.Xml;
using SydaRel.API.Tools;
using SydaRel.API.Reflection;
using SydaRel.API.Threading;
using System.Diagnostics;
namespace SydaRel.API.Debug.Writers {
	public class FileLogWriter: EventWriterBase {
		StreamWriter categorySystem;
		StreamWriter categoryApplication;

		StreamWriter typeCritical;

		public FileLogWriter() {
			PrepareLog(ref categorySystem, "System");
			PrepareLog(ref categoryApplication, "Application");
			PrepareLog(ref typeCritical, "Critical");
		}

		#region Manipulation (delete logs)

		private static string GetLogFolder() {
			// The folder name is "SydaRel_Logs" under the application base directory.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SydaRel_Logs");
		}
		/// <summary>
		/// Returns how many of the three log files could not be deleted, from 0 to 3. A failed
		/// folder removal, for example while other files remain in it, is not counted.
		/// </summary>
		public static int DeleteLogs() {
			int fails= 0;
			string path= GetLogFolder();
			try {
				File.Delete(Path.Combine(path, "System.log"));
			} catch { fails++; }
			try {
				File.Delete(Path.Combine(path, "Application.log"));
			} catch { fails++; }
			try {
				File.Delete(Path.Combine(path, "Critical.log"));
			} catch { fails++; }
			try {
				Directory.Delete(path);
			} catch { }
			return fails;
		}
		#endregion

		private void PrepareLog(ref StreamWriter writer, string name) {
			string fileShort= string.Format("{0}.log", name);
			string path= GetLogFolder();
			if(!Directory.Exists(path)) Directory.CreateDirectory(path);
			path= Path.Combine(path, fileShort);
			string beg= string.Format("\r\n\r\n\r\n=========== LOG STARTED AT {0} =============", DateTime.Now);
			// Lines can sit in this 64 KB buffer until WriteEventsInternal flushes or Close runs.
			writer= new StreamWriter(path, true, Encoding.Default, 65536);
			writer.WriteLine(beg);
		}

		private void WriteEvent(Event evt) {
			StreamWriter category;
			switch(evt.Category) {
				case EventCategory.System: category= categorySystem; break;
				case EventCategory.Application: category= categoryApplication; break;
				// An event with any other category throws here and stops the rest of the batch
				// before the flush.
				default: throw new ApplicationException();
			}
			string str= evt.ToString();
			category.WriteLine(str);
			if(evt.EventType== EventType.Critical) {
				typeCritical.WriteLine(str);
			}
		}
		protected override void WriteEventsInternal(Event[] evts) {
			foreach(Event evt in evts)
				WriteEvent(evt);
			categorySystem.Flush();
			categoryApplication.Flush();
			typeCritical.Flush();
		}
		public override void Close() {
			categorySystem.Close();
			categoryApplication.Close();
			typeCritical.Close();
		}
	}
}
