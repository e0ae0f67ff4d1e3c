/*
 * Converts MGAddress values to and from IPv4 addresses, choosing the scheme by the prefix of the
 * member name and putting the member's numeric value, sometimes offset, in the last octet.
 */
using System;
using System.Net;

namespace ZalleLor.Global
{
	public class MGAddressHelpers
	{
		const string MC_PREFIX = "MCG";
		const string XP_PREFIX = "XP";
		const string XP_IP_PREFIX = "192.168.1.";
		const string MCG_IP_PREFIX = "239.255.239.";
		const int MCG_IP_START = 192;

		const string IOSERVER_MULTICAST_ADDRESS = "239.255.239.253";
		const string LOCALHOST_ADDRESS = "127.0.0.1";

		public static bool IsOfMulticastType(MGAddress mgAddress)
		{
			return mgAddress.ToString().StartsWith(MC_PREFIX);
		}

		public static bool IsOfXPType(MGAddress mgAddress)
		{
			return mgAddress.ToString().StartsWith(XP_PREFIX);
		}

		public static IPAddress MgAddressToIp(MGAddress address)
		{
			if (address == MGAddress.LOCALHOST)
			{
				return IPAddress.Parse(LOCALHOST_ADDRESS);
			}

			var addressText = address.ToString();

			if (addressText.StartsWith(XP_PREFIX))
			{
				var xpNr = (int)address;
				return IPAddress.Parse($"{XP_IP_PREFIX}{xpNr}");
			}

			if (addressText.StartsWith(MC_PREFIX))
			{
				var grpNr = (int)address;
				return IPAddress.Parse($"{MCG_IP_PREFIX}{grpNr}");
			}

			if (addressText.StartsWith("SERVER") || addressText.StartsWith("CLIENT"))
			{
				var addressNr = 100 + (int)address;
				return IPAddress.Parse($"{XP_IP_PREFIX}{addressNr}");
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Group 1 becomes value 193.
		/// </summary>
		public static MGAddress GetGroupNumberToAddress(int number)
		{
			return (MGAddress)(number + MCG_IP_START);
		}

		public static MGAddress XpNumberToAddress(int xpNumber)
		{
			// 5 is padded to XP05; Enum.Parse throws ArgumentException if no such member exists.
			var addressString = $"{XP_PREFIX}{xpNumber:00}";

			return (MGAddress)Enum.Parse(typeof(MGAddress), addressString);
		}

		public static bool GetXPNumberFromAddress(MGAddress mgAddress, ref int xp)
		{
			xp = (int)mgAddress;
			return true;
		}

		/// <summary>
		/// On 192.168.1.x, an x of 100 or more has 100 subtracted, so .105 and .5 both give value
		/// 5; addresses matching neither range give LOCALHOST.
		/// </summary>
		public static MGAddress IpToMGAddress(IPAddress ipAddress)
		{
			var addressBytes = ipAddress.GetAddressBytes();

			if (addressBytes[0] == 192 && addressBytes[1] == 168 && addressBytes[2] == 1)
			{
				if (addressBytes[3] < 100)
				{
					return (MGAddress)addressBytes[3];
				}

				return (MGAddress)(addressBytes[3] - 100);
			}

			if (addressBytes[0] == 239 && addressBytes[1] == 255 && addressBytes[2] == 239)
			{
				return (MGAddress)addressBytes[3];
			}

			return MGAddress.LOCALHOST;
		}

	}
}
