/*
 * Collects the machine's active network adapters, leaving out loopback and tunnel types, and
 * converts each one into a NetworkAdapterInfo with its hardware address and unicast IP addresses.
 * A failure on one adapter, or on the whole listing, is traced as a warning and skipped, so the
 * list can be partial or empty but no exception escapes. GetFirstAdapter and
 * GetNetworkInterfaceInfo build on GetAllAdapters and read the system again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GalvoMex;

namespace ELROVAN.OperatingSystem.Networking
{
    /// <summary>
    /// Reads the network adapters of this machine (System.Net.NetworkInformation, so also on Unix). Does not throw.
    /// </summary>
    public static class NetworkInterfaceDetector
    {
        /// <summary>
        /// Gets the adapters that are up, loopback and tunnel adapters left out.
        /// </summary>
        public static List<NetworkAdapterInfo> GetAllAdapters()
        {
            var adapters = new List<NetworkAdapterInfo>();
            try
            {
                // Adapters are kept in the order the system returns them, which GetFirstAdapter
                // relies on for its choice.
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up
                        || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback
                        || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    // The inner try means a failing adapter is skipped while the rest are still
                    // read.
                    try
                    {
                        adapters.Add(ReadAdapter(networkInterface));
                    }
                    catch (Exception e)
                    {
                        ELROVANDiagnostics.TraceWarning("Failed to read network adapter {0}: {1}", networkInterface.Name, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Adapters already added before the failure are still returned.
                ELROVANDiagnostics.TraceWarning("Failed to read the network adapters: {0}", e.Message);
            }

            return adapters;
        }

        /// <summary>
        /// Gets the first adapter with an IPv4 address (else the first adapter; an empty one if there is none).
        /// </summary>
        public static NetworkAdapterInfo GetFirstAdapter()
        {
            var adapters = GetAllAdapters();
            // With adapters [A: IPv6 only, B: IPv4] B is returned; with [A: IPv6 only] A is
            // returned; with none, an empty adapter is returned whose IP list is empty and whose
            // MAC is invalid.
            return adapters.FirstOrDefault(adapter => adapter.IPAddresses.Any(ip => ip.IPAddress.AddressFamily == AddressFamily.InterNetwork))
                ?? adapters.FirstOrDefault()
                ?? new NetworkAdapterInfo();
        }

        /// <summary>
        /// Returns a new snapshot each time; later changes to the system do not update it.
        /// </summary>
        public static NetworkInterfaceInfo GetNetworkInterfaceInfo()
        {
            var info = new NetworkInterfaceInfo();
            info.Adapters.AddRange(GetAllAdapters());
            return info;
        }

        private static NetworkAdapterInfo ReadAdapter(NetworkInterface networkInterface)
        {
            var adapter = new NetworkAdapterInfo
            {
                Name = networkInterface.Name,
                Description = networkInterface.Description,
                MACAddress = new MACAddress(networkInterface.GetPhysicalAddress().GetAddressBytes()),
            };

            foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
            {
                // Stays null for IPv6 addresses and where the runtime has no mask; IPInfo then
                // reports the limited broadcast address.
                System.Net.IPAddress mask = null;
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    try
                    {
                        mask = unicast.IPv4Mask;
                    }
                    catch (NotImplementedException)
                    {
                        // Some runtimes do not provide the mask.
                    }
                }

                adapter.IPAddresses.Add(new IPInfo(unicast.Address, mask));
            }

            return adapter;
        }
    }
}
