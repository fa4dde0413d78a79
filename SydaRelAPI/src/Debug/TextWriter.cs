/*
 * Buffers written characters up to each '\n', drops one trailing '\r', and sends the line to
 * Debugger.Info. A '\n' with nothing buffered sends nothing.
 */
using System.IO;
using System.Text;
namespace SydaRel.API.Debug {
	public class TextWriter : System.IO.TextWriter {
		private object syncRoot= new object();

		public override Encoding Encoding {
			get {
				return Encoding.Default;
			}
		}
		private StringBuilder r= new StringBuilder();

		public override void Write(char value) {
			lock(syncRoot) {
				if(value== '\n') {
					if(r.Length> 0) {
						if(r[r.Length-1]== '\r') r.Length--;
						Debugger.Info(r.ToString());
						r.Length= 0;
					}
				} else
					r.Append(value);
			}
		}
	}
}
