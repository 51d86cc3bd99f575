/*
 * Sends Wake-on-LAN magic packets over UDP and builds the list of wake-up tasks read from the
 * database. Tasks are loaded through MasterJobDataAccess into a new WOLTaskList, carrying over the
 * Done flag from the previous list so that handled tasks are not repeated. Performing a task reads
 * the agent XML documents for its master job, parses their network adapters and sends a packet to
 * each valid MAC address. It sends either to the global broadcast address or to each IPv4 subnet
 * broadcast address of the adapter. The overloads without a database client borrow one from the
 * client pool and return it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Xml;

using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.OperatingSystem.Networking;

namespace ELROVAN.AutomationManager.ObjectModel.Networking
{
    public static partial class WOLManager
    {
        /// <summary>
        /// Limited broadcast address, used when the caller gives none or when the method is not
        /// subnet broadcast.
        /// </summary>
        private const string DEFAULT_BROADCAST_ADDRESS = "255.255.255.255";

        /// <summary>
        /// The three shorter overloads fill in the global broadcast address and port 3163 where
        /// they are omitted, then delegate to the full overload.
        /// </summary>
        public static void WakeOnLan(MACAddress macAdress)
        {
            WakeOnLan(macAdress, DEFAULT_BROADCAST_ADDRESS, 3163);
        }

        public static void WakeOnLan(MACAddress macAdress, string broadcastAddress)
        {
            WakeOnLan(macAdress, broadcastAddress, 3163);
        }

        public static void WakeOnLan(MACAddress macAdress, int remotePort)
        {
            WakeOnLan(macAdress, DEFAULT_BROADCAST_ADDRESS, remotePort);
        }

        /// <summary>
        /// Failures never reach the caller: bad input and socket errors are handed to
        /// ExceptionHandler. A MAC that does not reduce to 12 characters sends nothing at all.
        /// </summary>
        public static void WakeOnLan(MACAddress macAdress, string broadcastAddress, int remotePort)
        {
            ELROVANDiagnostics.Trace(string.Format("Performing WakeOnLan for MAC-address: {0}, broadcast-address {1} and port: {2}", macAdress, broadcastAddress, remotePort));
            try
            {
                // Dashes, colons and spaces are stripped, so '00-1A-2B-3C-4D-5E' becomes
                // '001A2B3C4D5E', which passes the length check.
                string mac = macAdress.ToString().Replace("-", "");
                mac = mac.Replace(":", "");
                mac = mac.Replace(" ", "");
                if (mac.Length == 12)
                {
                    int index = 0;
                    byte[] macBytes = new byte[1024];
                    int offset = 0;
                    // Each pair of hex digits becomes one byte: '001A2B3C4D5E' yields 0x00, 0x1A,
                    // 0x2B, 0x3C, 0x4D and 0x5E in the first six slots.
                    for (int count = 0; count < 6; count++)
                    {
                        macBytes[index++] = byte.Parse(mac.Substring(offset, 2), NumberStyles.HexNumber);
                        offset += 2;
                    }

                    // IPAddress.Parse throws on malformed text, which lands in the catch block.
                    IPAddress newIpAddress = IPAddress.Parse(broadcastAddress);
                    if (newIpAddress != null)
                    {
                        using (UdpClient client = new UdpClient())
                        {
                        // Connecting a UDP client only fixes the default destination for Send; no
                        // handshake takes place.
                        client.Connect(newIpAddress, remotePort);
                        // The magic packet is 102 bytes: six 0xFF bytes followed by sixteen copies
                        // of the six-byte MAC.
                        byte[] buffer2 = new byte[102];
                        for (int count = 0; count < 6; count++)
                        {
                            buffer2[count] = 0xff;
                        }
                        // Copy n starts at offset n*6, so copy 1 fills bytes 6 to 11 and copy 16
                        // fills bytes 96 to 101, the last index of the buffer.
                        for (int srvCount = 1; srvCount <= 16; srvCount++)
                        {
                            for (int count = 0; count < 6; count++)
                            {
                                buffer2[(srvCount * 6) + count] = macBytes[count];
                            }
                        }
                        client.Send(buffer2, buffer2.Length);
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Borrows a pooled client for the load. The client is handed back in finally even when
        /// TryGetClient failed or the load threw.
        /// </summary>
        public static Result TryLoadWakeOnLanTasks(WOLTaskList currentTasks, out WOLTaskList newTasks)
        {
            newTasks = null;
            Result result;
            IDbClient client = null;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out client);
                if (result)
                {
                    result = TryLoadWakeOnLanTasks(client, currentTasks, out newTasks);
                }
            }
            catch (System.Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref client);
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh list from the database instead of updating currentTasks. newTasks stays
        /// null when the lookup fails.
        /// </summary>
        public static Result TryLoadWakeOnLanTasks(IDbClient dbClient, WOLTaskList currentTasks, out WOLTaskList newTasks)
        {
            newTasks = null;
            try
            {
                int utcOffset;
                List<WOLTask> wakeOnLanTasks;
                Result result = MasterJobDataAccess.TryGetWakeOnLanTasks(dbClient, out utcOffset, out wakeOnLanTasks);
                if (result)
                {
                    newTasks = new WOLTaskList {
                        UTCOffset = utcOffset
                    };
                    foreach (WOLTask task in wakeOnLanTasks)
                    {
                        // Done is carried over by master job id, so a task already woken in the
                        // current list is not woken again after a reload. Tasks that are new to
                        // the list start as not done.
                        task.Done = currentTasks.IsTaskDone(task.MasterJobID);
                        newTasks.Add(task);
                    }
                    // Reload is cleared to mark the list as freshly loaded; a new WOLTaskList
                    // starts with Reload true.
                    newTasks.Reload = false;
                    // The success result reports the number of loaded tasks.
                    result = new DataOKResult(newTasks.Count);
                }
                return result;
            }
            catch (System.Exception exception)
            {
                Result result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
                return result;
            }
        }

        /// <summary>
        /// Same pooling pattern as TryLoadWakeOnLanTasks, delegating to the overload that takes a
        /// client.
        /// </summary>
        public static Result TryPerformWakeOnLanTasks(int port, WakeOnLanMethodType method)
        {
            Result result;
            IDbClient client = null;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out client);
                if (result)
                {
                    result = TryPerformWakeOnLanTasks(client, port, method);
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                result = new FailedResult(exception);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref client);
            }
            return result;
        }

        private static IPVersionType GetIpVersion(IPAddress ipAddress)
        {
            // Any family other than InterNetwork counts as IPv6, not only InterNetworkV6, so only
            // IPv4 addresses pass the subnet broadcast filter.
            return ((ipAddress.AddressFamily != AddressFamily.InterNetwork) ? IPVersionType.IPv6 : IPVersionType.IPv4);
        }

        /// <summary>
        /// The task is marked done whenever the agent lookup returned records, even if no packet
        /// went out because no document parsed or no MAC was valid. With no records, Done is left
        /// as it was and the lookup result is returned.
        /// </summary>
        public static Result TryPerformWakeOnLanTask(IDbClient dbClient, WOLTask wolTask, int port, WakeOnLanMethodType method)
        {
            try
            {
                List<XmlDocument> agentsInfo;
                Result result = AgentDataAccess.TryGetAgentsInfoForJob(dbClient, wolTask.MasterJobID, out agentsInfo);
                if (result.HasRecordsAffected)
                {
                    foreach (XmlDocument document in agentsInfo)
                    {
                        NetworkInterfaceInfo networkInterfaceInfo = new NetworkInterfaceInfo();
                        // Null documents and documents whose XML fails to parse are skipped
                        // without affecting the other agents.
                        if (document != null)
                        {
                            if (networkInterfaceInfo.FromXml(document.DocumentElement))
                            {
                                foreach (NetworkAdapterInfo info in networkInterfaceInfo.Adapters)
                                {
                                    if (info.MACAddress.IsValid())
                                    {
                                        // Subnet broadcast sends one packet per distinct IPv4
                                        // broadcast address of the adapter; any other method sends
                                        // a single packet to the global broadcast address.
                                        if (method == WakeOnLanMethodType.SUBNETBROADCAST)
                                        {
                                            List<string> source = new List<string>();
                                            foreach (IPInfo info3 in info.IPAddresses)
                                            {
                                                if (GetIpVersion(info3.IPAddress) == IPVersionType.IPv4)
                                                {
                                                    string item = info3.CalculateBroadcastAddress();
                                                    if (!source.Contains(item))
                                                    {
                                                        source.Add(item);
                                                        WakeOnLan(info.MACAddress, item, port);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            WakeOnLan(info.MACAddress, port);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    wolTask.Done = true;
                }
                return result;
            }
            catch (System.Exception exception)
            {
                Result result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
                return result;
            }
        }
    }
}
