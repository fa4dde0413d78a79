/*
 * Holds IPv4 network definitions, added one by one or read from a text file, and reports whether
 * an address falls in any of them.
 */
namespace SydaRel.API.Net
{
	using System;
	using System.IO;
	using System.Collections.Generic;

	public class IP4NetworkList
	{
		List<IP4NetworkDefinition> nets = new List<IP4NetworkDefinition>();
		public void Add(IP4NetworkDefinition network)
		{
			nets.Add(network);
		}
		public void Add(string network)
		{
			nets.Add(new IP4NetworkDefinition(network));
		}
		public void Clear()
		{
			nets.Clear();
		}
		public void LoadFromFile(string fileName)
		{
			string[] lines = File.ReadAllLines(fileName);
			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				// Blank lines and lines starting with # are skipped; every other line is parsed as
				// one network.
				if(line.Length == 0 || line.StartsWith("#")) continue;
				Add(line);
			}
		}
		
		public bool ContainsIP(string ip)
		{
			foreach (var net in nets)
			{
				if (net.ContainsIP(ip)) return true;
			}
			return false;
		}
    }
}
