/*
 * Sends a Wake-on-LAN packet to a UDP listener on the loopback address and checks that the payload
 * is six 0xFF bytes followed by the MAC address sixteen times, 102 bytes in all.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ELROVAN.AutomationManager.ObjectModel.Networking;
using ELROVAN.OperatingSystem.Networking;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class WakeOnLanTests
    {
        [Fact]
        public void MagicPacketIsSentForTheMacAddress()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndPoint.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With this timeout, Receive throws after 20 seconds if nothing arrives instead of
                // waiting forever.
                listener.Client.ReceiveTimeout = 20000;
                WOLManager.WakeOnLan(new MACAddress("00-1A-2b-3C-4d-5E"), "127.0.0.1", ((IPEndPoint)listener.Client.LocalEndPoint).Port);

                IPEndPoint from = null;
                byte[] packet = listener.Receive(ref from);

                var mac = new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)), packet);
            }
        }
    }
}
