/*
 * Holds an IPv4 network as a 32-bit address and mask parsed from "address/prefix" text, and tests
 * whether an address lies inside it.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace SydaRel.API.Net
{
	public struct IP4NetworkDefinition
	{
		public uint IP;
		public uint Mask;
		
		static uint IPToUint(string ipString)
		{
			if(!BitConverter.IsLittleEndian)
			{
				throw new ApplicationException("BigEndian is not supported.");
			}

			IPAddress ipAddress = IPAddress.Parse(ipString);
			if(ipAddress.IsIPv4MappedToIPv6) ipAddress = ipAddress.MapToIPv4();
			byte[] byteIP = ipAddress.GetAddressBytes();
			
			byte[] byteIP2 = new byte[4];
			byteIP2[0] = byteIP[3];
			byteIP2[1] = byteIP[2];
			byteIP2[2] = byteIP[1];
			byteIP2[3] = byteIP[0];

			return BitConverter.ToUInt32(byteIP2, 0);
		}
		
		public IP4NetworkDefinition(string line)
		{
			// parse string line; an address alone is a network of one
			string[] ipMask = line.Split(new char[] { '/', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			// Parses only to reject malformed address text with a FormatException before
			// conversion.
			IPAddress.Parse(ipMask[0]);
			
			IP = IPToUint(ipMask[0]);
			
			// create mask
			Mask = 0;
			// Sets the low (32 - prefix) bits and then inverts them. For /24 that sets 8 bits,
			// 0x000000FF, giving 0xFFFFFF00. No prefix or /32 gives 0xFFFFFFFF, and /0 gives 0,
			// which matches every address.
			for(int i = 0; i < 32 - (ipMask.Length > 1 ? int.Parse(ipMask[1]) : 32); i++)
			{
				Mask = Mask | (((uint)1) << i);
			}
			Mask = ~Mask;
		}
		
		public override string ToString()
		{
			string res = "";
			
			// Prints address and mask as two 32-digit binary strings, most significant bit first.
			for(int i = 31; i >= 0; i--)
			{
				res += ((IP & (1 << i)) > 0) ? "1" : "0";
			}
			
			res += " / ";
			
			for(int i = 31; i >= 0; i--)
			{
				res += ((Mask & (1 << i)) > 0) ? "1" : "0";
			}

			return res;
		}
		
		public bool ContainsIP(uint t)
		{
			return (t & Mask) == (IP & Mask);
		}
		
		public bool ContainsIP(string t)
		{
			// an IPv6 address, other than a mapped IPv4 one, lies in no IPv4 network
			IPAddress address = IPAddress.Parse(t);
			if(address.AddressFamily != AddressFamily.InterNetwork && !address.IsIPv4MappedToIPv6) return false;
			uint ip = IPToUint(t);
			return ContainsIP(ip);
		}
	}
}
