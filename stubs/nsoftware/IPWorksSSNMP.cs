// Stand-in for the commercial nsoftware IPWorks SNMP agent component (no package registry serves it).
// It offers only the members this project calls: it encodes the added objects as an SNMPv1 Trap-PDU or an
// SNMPv2c SNMPv2-Trap-PDU (BER) and sends it over UDP to the destination the caller names (host, or host:port;
// port 162 by default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace nsoftware.IPWorksSSNMP
{
    /// <summary>
    /// Builds SNMP traps by hand in BER. Each added object becomes an OID and value pair, and these
    /// pairs form the variable bindings. EncodeTrap wraps the bindings in a v1 Trap-PDU or a v2c
    /// trap PDU with a request id that rises per message. For v1, the enterprise and specific code
    /// are split from the trap OID at its last dot, the generic code is 6, and the local IPv4
    /// address and SysUpTime are added. The PDU then goes into a message with version and
    /// community. SendTrap opens the socket just for the send if it was closed and restores the
    /// previous state afterwards.
    /// </summary>
    public enum SnmpagentSNMPVersions
    {
        snmpverV1 = 1,
        snmpverV2c = 2
    }

    public enum SNMPObjectTypes
    {
        otInteger = 2,
        otOctetString = 4,
        otNull = 5,
        otObjectID = 6,
        otIPAddress = 64,
        otCounter32 = 65,
        otGauge32 = 66,
        otTimeTicks = 67
    }

    public class SNMPObject
    {
        public string Oid { get; set; }

        public SNMPObjectTypes ObjectType { get; set; }

        public string Value { get; set; }
    }

    public class Snmpagent : IDisposable
    {
        private const int TRAP_PORT = 162;
        private readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UdpClient _udpClient;
        private int _requestId;

        public Snmpagent()
        {
            Objects = new List<SNMPObject>();
            Reset();
        }

        public List<SNMPObject> Objects { get; private set; }

        public int LocalPort { get; set; }

        /// <summary>Time since start in hundredths of a second, sent as the trap's time stamp.</summary>
        public int SysUpTime { get; set; }

        public SnmpagentSNMPVersions SNMPVersion { get; set; }

        /// <summary>Opens (true) or closes (false) the UDP socket.</summary>
        public bool Active
        {
            get { return _udpClient != null; }
            set
            {
                if (value && _udpClient == null)
                    _udpClient = new UdpClient(LocalPort);
                else if (!value && _udpClient != null)
                {
                    _udpClient.Close();
                    _udpClient = null;
                }
            }
        }

        /// <summary>Sets ("name=value") or reads ("name") a setting, e.g. snmpcommunity.</summary>
        public string Config(string configurationString)
        {
            int pos = configurationString.IndexOf('=');
            if (pos < 0)
            {
                string value;
                return _config.TryGetValue(configurationString.Trim(), out value) ? value : string.Empty;
            }
            _config[configurationString.Substring(0, pos).Trim()] = configurationString.Substring(pos + 1).Trim();
            return string.Empty;
        }

        public void Reset()
        {
            Active = false;
            Objects.Clear();
            _config.Clear();
            _config["snmpcommunity"] = "public";
            LocalPort = 0;
            SysUpTime = 0;
            SNMPVersion = SnmpagentSNMPVersions.snmpverV2c;
        }

        /// <summary>Sends <see cref="Objects"/> as a trap to port 162 of <paramref name="remoteHost"/>.</summary>
        public void SendTrap(string remoteHost, string trapOid)
        {
            byte[] message = EncodeTrap(trapOid);
            int port = TRAP_PORT;
            int colon = remoteHost.LastIndexOf(':');
            if (colon > 0 && colon == remoteHost.IndexOf(':') && int.TryParse(remoteHost.Substring(colon + 1), out int remotePort))
            {
                port = remotePort;
                remoteHost = remoteHost.Substring(0, colon);
            }
            bool wasActive = Active;
            Active = true;
            try
            {
                _udpClient.Send(message, message.Length, remoteHost, port);
            }
            finally
            {
                Active = wasActive;
            }
        }

        /// <summary>The trap is sent synchronously: nothing is left to process.</summary>
        public void DoEvents()
        {
        }

        public void Dispose()
        {
            Active = false;
        }

        private byte[] EncodeTrap(string trapOid)
        {
            byte[] varBinds = Tlv(0x30, Concat(Objects.Select(o => Tlv(0x30, Concat(new[] { Oid(o.Oid), Value(o) })))));
            byte[] pdu;
            if (SNMPVersion == SnmpagentSNMPVersions.snmpverV1)
            {
                int split = trapOid.LastIndexOf('.');
                string enterprise = split > 0 ? trapOid.Substring(0, split) : trapOid;
                long specific = split > 0 ? long.Parse(trapOid.Substring(split + 1), CultureInfo.InvariantCulture) : 0;
                pdu = Tlv(0xA4, Concat(new[] { Oid(enterprise), Tlv(0x40, LocalAddress()), Integer(6), Integer(specific), Tlv(0x43, Unsigned((uint)SysUpTime)), varBinds }));
            }
            else
            {
                pdu = Tlv(0xA7, Concat(new[] { Integer(++_requestId), Integer(0), Integer(0), varBinds }));
            }
            string community = Config("snmpcommunity");
            return Tlv(0x30, Concat(new[] { Integer(SNMPVersion == SnmpagentSNMPVersions.snmpverV1 ? 0 : 1), Tlv(0x04, Encoding.ASCII.GetBytes(community)), pdu }));
        }

        private static byte[] Value(SNMPObject o)
        {
            string value = o.Value ?? string.Empty;
            switch (o.ObjectType)
            {
                case SNMPObjectTypes.otInteger:
                    return Integer(long.Parse(value, CultureInfo.InvariantCulture));
                case SNMPObjectTypes.otNull:
                    return Tlv(0x05, new byte[0]);
                case SNMPObjectTypes.otObjectID:
                    return Oid(value);
                case SNMPObjectTypes.otIPAddress:
                    return Tlv(0x40, IPAddress.Parse(value).GetAddressBytes());
                case SNMPObjectTypes.otCounter32:
                case SNMPObjectTypes.otGauge32:
                case SNMPObjectTypes.otTimeTicks:
                    return Tlv((byte)o.ObjectType, Unsigned(uint.Parse(value, CultureInfo.InvariantCulture)));
                default:
                    return Tlv(0x04, Encoding.UTF8.GetBytes(value));
            }
        }

        private static byte[] LocalAddress()
        {
            IPAddress address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return (address ?? IPAddress.Loopback).GetAddressBytes();
        }

        private static byte[] Integer(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return Tlv(0x02, bytes.ToArray());
        }

        private static byte[] Unsigned(uint value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (value != 0);
            if ((bytes[0] & 0x80) != 0)
                bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        private static byte[] Oid(string oid)
        {
            uint[] parts = oid.Trim('.').Split('.').Select(p => uint.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            List<byte> bytes = new List<byte> { (byte)(parts[0] * 40 + (parts.Length > 1 ? parts[1] : 0)) };
            for (int i = 2; i < parts.Length; i++)
            {
                List<byte> part = new List<byte> { (byte)(parts[i] & 0x7F) };
                for (uint rest = parts[i] >> 7; rest != 0; rest >>= 7)
                    part.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(part);
            }
            return Tlv(0x06, bytes.ToArray());
        }

        private static byte[] Tlv(byte tag, byte[] content)
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                byte[] length = Unsigned((uint)content.Length).SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        private static byte[] Concat(IEnumerable<byte[]> parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
