using System.Net;
using System.Net.Sockets;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public partial class IPAddressExpression
    {
        // Wildcards of a LIKE pattern per address part and their regular expression: '?' one character, '*' any digits,
        // '#' one digit, ',' separates alternatives.
        private const string anyreplacement = "?";
        private const string anyreplacement1 = "*";
        private const string symbolAsterisk = "[0-9]*";
        private const string rangeSeparator = ",";
        private const string rangeSeparatorBetween = "|";
        private const string nonNumberString = "#";
        private const string somenumberswithpattern = "[0-9]";

        /// <summary>
        /// Gets the IP version of an address (IPv6 when it parses as an IPv6 address, IPv4 otherwise).
        /// </summary>
        private static IPVersionType GetIPVersion(string ipAddress)
        {
            IPAddress address;
            if (IPAddress.TryParse(ipAddress, out address) && address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return IPVersionType.IPv6;
            }

            return IPVersionType.IPv4;
        }

        /// <summary>
        /// Gets the network address of an address under a subnet mask (both of the same family).
        /// </summary>
        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            if (address == null)
            {
                return IPAddress.None;
            }

            if (subnetMask == null)
            {
                return address;
            }

            byte[] addressBytes = address.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();
            if (addressBytes.Length != maskBytes.Length)
            {
                return address;
            }

            byte[] networkBytes = new byte[addressBytes.Length];
            for (int i = 0; i < networkBytes.Length; i++)
            {
                networkBytes[i] = (byte)(addressBytes[i] & maskBytes[i]);
            }

            return new IPAddress(networkBytes);
        }
    }
}
