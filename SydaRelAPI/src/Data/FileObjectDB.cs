/*
 * Stores objects as one file per key in a folder, written with SerializationTools' binary
 * formatter and read back the same way. The key's ToString, with characters that would break a
 * path replaced, becomes the file name, so every lookup goes through KeyToString and Path.Combine.
 * Set refuses a key that already exists, while Update overwrites; both end in SetImpl.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using SydaRel.API.Data.Serialization;
namespace SydaRel.API.Data {
	public class FileObjectDB: IObjectDB {
		string folder;

		public FileObjectDB(string folder) {
			this.folder = folder;
			if(!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
		}
		/// <summary>
		/// Keys that differ only in ':', '\', '/', '*' or '?' share a file, e.g. "a:b" and "a/b"
		/// both become "a_b" and overwrite each other.
		/// </summary>
		private string KeyToString(object key) {
			string s = key.ToString();
			s = s.Replace(':', '_');
			s = s.Replace('\\', '_');
			s = s.Replace('/', '_');
			s = s.Replace('*', '_');
			s = s.Replace('?', '_');
			return s;
		}

		/// <summary>
		/// Deletes only files directly inside the folder; subfolders stay.
		/// </summary>
		public void Clear() {
			string[] files= Directory.GetFiles(folder);
			foreach(string file in files) {
				File.Delete(file);
			}
		}
		private void SetImpl(object key, object obj) {
			// Serialized before the file is opened, so an object that fails to serialize leaves the
			// stored value as it was.
			MemoryStream buffer= new MemoryStream();
			SerializationTools.Serialize(obj, null, buffer, SerializationTools.FormatterType.Binary);
			Stream stream= File.Open(Path.Combine(folder, KeyToString(key)), FileMode.Create, FileAccess.Write, FileShare.Read);
			try {
				buffer.WriteTo(stream);
			} finally {
				stream.Close();
			}
		}
		/// <summary>
		/// Returns whether the key was stored before this write, not whether the write succeeded.
		/// </summary>
		public bool Update(object key, object obj) {
			bool contained= Contains(key);
			SetImpl(key, obj);
			return contained;
		}
		public void Set(object key, object obj) {
			if(Contains(key)) throw new ApplicationException("Key already present.");
			SetImpl(key, obj);
		}
		public object Get(object key) {
			if(!Contains(key)) throw new ApplicationException("Key not found.");
			Stream stream= File.Open(Path.Combine(folder, KeyToString(key)), FileMode.Open, FileAccess.Read, FileShare.Read);
			try {
				return SerializationTools.Deserialize(stream, null, SerializationTools.FormatterType.Binary);
			} finally {
				stream.Close();
			}
		}
		public void Remove(object key) {
			if(!Contains(key)) throw new ApplicationException("Key not found.");
			File.Delete(Path.Combine(folder, KeyToString(key)));
		}
		public bool Contains(object key) {
			return File.Exists(Path.Combine(folder, KeyToString(key)));
		}
	}
}
