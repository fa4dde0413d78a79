/*
 * Describes an HTTP binding: IP address, port, host name and an Active flag. Match treats
 * IPAddress.Any, a null host and a port of 0 or less as wildcards. Equals and GetHashCode compare
 * the three values exactly and ignore Active. The parameterless constructor yields an inactive
 * wildcard binding.
 */
using System;
using System.Net;
using System.ComponentModel;
namespace SydaRel.API.Web {
	[Serializable]
    public sealed class WebBinding {
        private IPAddress ipAddress;
        private int port;
        private string host;
        private bool active;

		public WebBinding() {
			ipAddress= IPAddress.Any;
			port= 0;
			host= null;
			active= false;
		}
		public WebBinding(IPAddress ipAddress, int port, string host) {
			if(ipAddress== null) throw new ArgumentException();
			this.ipAddress= ipAddress;
			this.host= host;
			this.port= port;
			this.active= true;
		}
		public WebBinding(string ipAddress, int port, string host) {
			if(ipAddress== null) throw new ArgumentException();
			this.ipAddress= IPAddress.Parse(ipAddress);
			this.host= host;
			this.port= port;
			this.active= true;
		}

		[Browsable(false)]
		public IPAddress IP {
			get {
				return ipAddress;
			}
			set {
				ipAddress = value;
			}
		}
		public string IpAddress {
			get {
				return ipAddress.ToString();
			}
			set {
				ipAddress= IPAddress.Parse(value);
			}
		}
		public int Port {
			get {
				return port;
			}
			set {
				port= value;
			}
		}
		public string Host {
			get {
				return host;
			}
			set {
				host = value;
			}
		}
		public bool Active {
			get {
				return active;
			}
			set {
				active = value;
			}
		}
		public bool Match(WebBinding other) {
			if(!active || !other.active) {
				return false;
			}
			if(ipAddress!= null && other.ipAddress!= null && !ipAddress.Equals(IPAddress.Any) && !other.ipAddress.Equals(IPAddress.Any) && !ipAddress.Equals(other.ipAddress)) {
				return false;
			}
			if(host!= null && other.host!= null && host!= other.host) {
				return false;
			}
			if(port> 0 && other.port> 0 && port!= other.port) {
				return false;
			}
			return true;
		}
		public string GetUriPrefix() {
			if(Port> 0 && Port!= 80)
				return string.Format("http://{0}:{1}", Host, Port);
			else
				return string.Format("http://{0}", Host);
		}

		public override string ToString() {
			return string.Format("{0}: {1}:{3} {2}", active? "enabled": "disabled", ipAddress, host, port);
		}

		public override int GetHashCode() {
			string x= IpAddress + port+ host;
			return x.GetHashCode();
		}
		public override bool Equals(object obj) {
			WebBinding wb= obj as WebBinding;
			// Null or a non-WebBinding is not equal. Active is not compared.
			if(wb == null) return false;
			return port== wb.port && host== wb.host && ipAddress.ToString()== wb.ipAddress.ToString();
		}
	}
}
