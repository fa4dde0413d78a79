using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
namespace SydaRel.API.IO {
	public class TemporaryFolder {
		readonly string path;

		/// <summary>
		/// A GUID name gives each instance its own folder under the system temp path.
		/// </summary>
		public TemporaryFolder() {
			path= System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(path);
		}
		public string Path {
			get {
				return path;
			}
		}
		/// <summary>
		/// The folder is deleted recursively only when the finalizer runs, so its lifetime follows
		/// garbage collection. A folder still in use or already gone is left as it is.
		/// </summary>
		~TemporaryFolder() {
			try {
				Directory.Delete(path, true);
			} catch(IOException) {
			} catch(UnauthorizedAccessException) {
			}
		}
	}
}
