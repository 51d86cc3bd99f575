/*
 * Holds a machine's network adapters in memory and converts them to and from the datastore XML.
 * NetworkAdapterInfo starts with non-null values, so code can read any member without null checks.
 * FromXml replaces the adapter list from Adapter elements. ToXmlDocument writes the same shape,
 * and ToBytes encodes it as UTF-16. A round trip keeps names and dash-separated MACs; a missing
 * mask comes back as null, and an IP entry without a parsable address is dropped on reading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace ELROVAN.OperatingSystem.Networking
{
    /// <summary>
    /// A network adapter: name, hardware address and IP addresses.
    /// </summary>
    public class NetworkAdapterInfo
    {
        /// <summary>
        /// Every member starts non-null; the empty MAC is invalid and prints as an empty string.
        /// </summary>
        public NetworkAdapterInfo()
        {
            Name = string.Empty;
            Description = string.Empty;
            MACAddress = new MACAddress(new byte[0]);
            IPAddresses = new IPInfoCollection();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public MACAddress MACAddress { get; set; }

        /// <summary>
        /// The setter is private, so callers add to this collection instead of replacing it.
        /// </summary>
        public IPInfoCollection IPAddresses { get; private set; }
    }

    /// <summary>
    /// The network adapters of a machine, stored as XML in the datastore:
    /// &lt;NetworkInfo&gt;&lt;Adapter Name="" Description="" MACAddress=""&gt;&lt;IP Address="" SubnetMask=""/&gt;&lt;/Adapter&gt;&lt;/NetworkInfo&gt;.
    /// </summary>
    public class NetworkInterfaceInfo
    {
        /// <summary>
        /// Element and attribute names shared by FromXml and ToXmlDocument; renaming one would stop
        /// stored XML from being read back.
        /// </summary>
        private const string ROOT_NODE = "NetworkInfo";
        private const string ADAPTER_NODE = "Adapter";
        private const string IP_NODE = "IP";
        private const string NAME_ATTR = "Name";
        private const string DESCRIPTION_ATTR = "Description";
        private const string MAC_ATTR = "MACAddress";
        private const string ADDRESS_ATTR = "Address";
        private const string MASK_ATTR = "SubnetMask";

        public NetworkInterfaceInfo()
        {
            Adapters = new List<NetworkAdapterInfo>();
        }

        public List<NetworkAdapterInfo> Adapters { get; private set; }

        /// <summary>
        /// Gets the IP addresses of all adapters.
        /// </summary>
        public IPInfoCollection IPAddresses
        {
            // A new collection is built on every read, so adding to it does not change any
            // adapter.
            get
            {
                var addresses = new IPInfoCollection();
                addresses.AddRange(Adapters.SelectMany(adapter => adapter.IPAddresses));
                return addresses;
            }
        }

        /// <summary>
        /// Gets the valid hardware addresses of all adapters, separated by ';'.
        /// </summary>
        public string MACAddresses
        {
            // Empty and all-zero addresses are left out, so two adapters where one is
            // 00-00-00-00-00-00 yield a single entry.
            get { return string.Join(";", Adapters.Where(adapter => adapter.MACAddress.IsValid()).Select(adapter => adapter.MACAddress.ToString())); }
        }

        /// <summary>
        /// Reads the adapters from the Adapter child nodes of <paramref name="node"/> (other children are ignored).
        /// </summary>
        /// <returns><c>true</c> if the node could be read.</returns>
        public bool FromXml(XmlNode node)
        {
            // With a null node the current adapters are kept unchanged.
            if (node == null)
            {
                return false;
            }

            // The list is cleared first, so a node with no Adapter children leaves it empty and
            // still returns true.
            Adapters.Clear();
            // Matches only direct children named Adapter, so the NetworkInfo element itself must
            // be passed. Given the XmlDocument, its only child is NetworkInfo, so nothing matches.
            foreach (XmlElement adapterNode in node.SelectNodes(ADAPTER_NODE))
            {
                var adapter = new NetworkAdapterInfo
                {
                    Name = adapterNode.GetAttribute(NAME_ATTR),
                    Description = adapterNode.GetAttribute(DESCRIPTION_ATTR),
                    MACAddress = new MACAddress(adapterNode.GetAttribute(MAC_ATTR)),
                };

                foreach (XmlElement ipNode in adapterNode.SelectNodes(IP_NODE))
                {
                    // IP entries whose Address does not parse are skipped, along with their mask.
                    if (IPAddress.TryParse(ipNode.GetAttribute(ADDRESS_ATTR), out var address))
                    {
                        // When the mask attribute is absent or unparsable, TryParse leaves mask
                        // null, matching what ToXmlDocument writes for an unknown mask.
                        IPAddress.TryParse(ipNode.GetAttribute(MASK_ATTR), out var mask);
                        adapter.IPAddresses.Add(new IPInfo(address, mask));
                    }
                }

                Adapters.Add(adapter);
            }

            return true;
        }

        public XmlDocument ToXmlDocument()
        {
            var document = new XmlDocument();
            var root = document.CreateElement(ROOT_NODE);
            document.AppendChild(root);

            foreach (var adapter in Adapters)
            {
                var adapterNode = document.CreateElement(ADAPTER_NODE);
                adapterNode.SetAttribute(NAME_ATTR, adapter.Name);
                adapterNode.SetAttribute(DESCRIPTION_ATTR, adapter.Description);
                // Written as dash-separated hex, which the string constructor of MACAddress reads
                // back; an invalid MAC is written as "".
                adapterNode.SetAttribute(MAC_ATTR, adapter.MACAddress.ToString());
                foreach (var ip in adapter.IPAddresses)
                {
                    var ipNode = document.CreateElement(IP_NODE);
                    // An IPInfo with a null address is written as "", which FromXml then drops.
                    ipNode.SetAttribute(ADDRESS_ATTR, ip.ToString());
                    // The attribute is omitted when the mask is unknown, so reading it back yields
                    // null.
                    if (ip.SubnetMask != null)
                    {
                        ipNode.SetAttribute(MASK_ATTR, ip.SubnetMask.ToString());
                    }

                    adapterNode.AppendChild(ipNode);
                }

                root.AppendChild(adapterNode);
            }

            return document;
        }

        /// <summary>
        /// Gets the XML as UTF-16 bytes, the form the datastore keeps.
        /// </summary>
        public byte[] ToBytes()
        {
            // OuterXml contains only the root element, with no XML declaration, and
            // Encoding.Unicode.GetBytes writes little-endian UTF-16 without a byte-order mark.
            return Encoding.Unicode.GetBytes(ToXmlDocument().DocumentElement.OuterXml);
        }
    }
}
