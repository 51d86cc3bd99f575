using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ELROVAN.OperatingSystem.Networking
{
    /// <summary>
    /// An IP address of a network adapter with its subnet mask (IPv4).
    /// </summary>
    public class IPInfo
    {
        public IPInfo(IPAddress ipAddress, IPAddress subnetMask)
        {
            IPAddress = ipAddress;
            SubnetMask = subnetMask;
        }

        public IPAddress IPAddress { get; }

        /// <summary>
        /// Gets the subnet mask; null when not known (IPv6).
        /// </summary>
        public IPAddress SubnetMask { get; }

        /// <summary>
        /// Gets the directed broadcast address of the subnet (IPv4); the limited broadcast address when the mask is not known.
        /// </summary>
        public string CalculateBroadcastAddress()
        {
            if (IPAddress == null || SubnetMask == null || IPAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                return IPAddress.Broadcast.ToString();
            }

            var address = IPAddress.GetAddressBytes();
            var mask = SubnetMask.GetAddressBytes();
            var broadcast = new byte[address.Length];
            for (var i = 0; i < address.Length; i++)
            {
                broadcast[i] = (byte)(address[i] | ~mask[i]);
            }

            return new IPAddress(broadcast).ToString();
        }

        public override string ToString()
        {
            return IPAddress == null ? string.Empty : IPAddress.ToString();
        }
    }

    /// <summary>
    /// IP addresses; <see cref="ToString()"/> lists them separated by ';'.
    /// </summary>
    public class IPInfoCollection : List<IPInfo>
    {
        public override string ToString()
        {
            return string.Join(";", this);
        }

        /// <summary>
        /// Lists the addresses separated by ';', as many whole addresses as fit in <paramref name="maxLength"/> characters.
        /// </summary>
        public string ToString(int maxLength)
        {
            var text = ToString();
            if (text.Length <= maxLength)
            {
                return text;
            }

            var cut = text.LastIndexOf(';', maxLength);
            return cut < 0 ? string.Empty : text.Substring(0, cut);
        }
    }
}
