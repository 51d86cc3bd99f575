using GalvoMex;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Connection info related to a component.
    /// </summary>
    public class ConnectionInfo : XmlSerializableEntity
    {
        /// <summary>Max. connections element: maxconnections</summary>
        public const string ELEMENT_MAXCONNECTIONS = "maxconnections";

        /// <summary>Max. connections delta time element: maxconnectionsdtm</summary>
        public const string ELEMENT_MAXCONNECTIONSDTM = "maxconnectionsdtm";

        /// <summary>current connections element: curconnections</summary>
        public const string ELEMENT_CURCONNECTIONS = "curconnections";

        /// <summary>available connections element: availconnections</summary>
        public const string ELEMENT_AVAILCONNECTIONS = "availconnections";

        /// <summary>Max. outgoing connections element: maxpushconnections</summary>
        public const string ELEMENT_MAXCONNECTIONS_PUSH = "maxpushconnections";

        /// <summary>Max. outgoing connections delta time element: maxpushconnectionsdtm</summary>
        public const string ELEMENT_MAXCONNECTIONSDTM_PUSH = "maxpushconnectionsdtm";

        /// <summary>Connections out element: curpushconnections</summary>
        public const string ELEMENT_CURCONNECTIONS_PUSH = "curpushconnections";           

        /// <summary>
        /// Gets or sets the maximum connections.
        /// </summary>
        /// <value>
        /// The max connections.
        /// </value>
        public uint MaxConnections { get; set; }

        /// <summary>
        /// Gets or sets the delta time for maximum connections.
        /// </summary>
        /// <value>
        /// The maximum connections DTM.
        /// </value>
        public DateTime? MaxConnectionsDTM { get; set; }

        /// <summary>
        /// Gets or sets the current connections.
        /// </summary>
        /// <value>
        /// The current connections.
        /// </value>
        public int CurrentConnections { get; set; }

        /// <summary>
        /// Gets or sets the available connections.
        /// </summary>
        /// <value>
        /// The available connections.
        /// </value>
        public int AvailableConnections { get; set; }

        /// <summary>
        /// Gets or sets the maximum push connections.
        /// </summary>
        /// <value>
        /// The maximum push connections.
        /// </value>
        public uint MaxPushConnections { get; set; }

        /// <summary>
        /// Gets or sets the delta time for maximum push connections.
        /// </summary>
        /// <value>
        /// The maximum push connections DTM.
        /// </value>
        public DateTime? MaxPushConnectionsDTM { get; set; }

        /// <summary>
        /// Gets or sets the current push connections.
        /// </summary>
        /// <value>
        /// The current push connections.
        /// </value>
        public int CurrentPushConnections { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionInfo"/> class.
        /// </summary>
        /// <param name="maxConnections">The maximum connections.</param>
        public ConnectionInfo(int maxConnections)
        {
            //all available by default
            AvailableConnections = maxConnections;
        }

        /// <summary>
        /// Gets the name of the root node.
        /// </summary>
        /// <value>
        /// The name of the root node.
        /// </value>
        public override string RootNodeName => "connectioninfo";

        /// <summary>
        /// Reads the properties info from an XmlNode.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        /// <returns>True if succesfull false if unsuccesfull.</returns>
        public override bool FromXml(XmlNode rootNode)
        {
            if (rootNode == null || !rootNode.Name.Equals(RootNodeName))
            {
                return false;
            }

            MaxConnections = (uint)Math.Max(0, XmlOperations.GetIntNodeValue(rootNode, ELEMENT_MAXCONNECTIONS));
            MaxConnectionsDTM = ReadDateTime(rootNode, ELEMENT_MAXCONNECTIONSDTM);
            CurrentConnections = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_CURCONNECTIONS);
            AvailableConnections = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_AVAILCONNECTIONS);
            MaxPushConnections = (uint)Math.Max(0, XmlOperations.GetIntNodeValue(rootNode, ELEMENT_MAXCONNECTIONS_PUSH));
            MaxPushConnectionsDTM = ReadDateTime(rootNode, ELEMENT_MAXCONNECTIONSDTM_PUSH);
            CurrentPushConnections = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_CURCONNECTIONS_PUSH);
            return true;
        }

        private static DateTime? ReadDateTime(XmlNode rootNode, string name)
        {
            DateTime value;
            if (DateTime.TryParseExact(XmlOperations.GetNodeValue(rootNode, name), "s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Writes the properties info into an XmlNode.
        /// </summary>
        /// <param name="rootNode"></param>
        protected override void ToXml(XmlNode rootNode)
        {
            //these nodes are created by default with a value of 0
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_MAXCONNECTIONS, Convert.ToInt32(MaxConnections));
            if (MaxConnectionsDTM != null)
                XmlOperations.SetNodeValue(rootNode, ELEMENT_MAXCONNECTIONSDTM, MaxConnectionsDTM.Value.ToString("s"));
            else
                XmlOperations.SetNodeValue(rootNode, ELEMENT_MAXCONNECTIONSDTM, string.Empty);

            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_CURCONNECTIONS, CurrentConnections);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_AVAILCONNECTIONS, AvailableConnections);
            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_MAXCONNECTIONS_PUSH, Convert.ToInt32(MaxPushConnections));
            if (MaxPushConnectionsDTM != null)
                XmlOperations.SetNodeValue(rootNode, ELEMENT_MAXCONNECTIONSDTM_PUSH, MaxPushConnectionsDTM.Value.ToString("s"));
            else
                XmlOperations.SetNodeValue(rootNode, ELEMENT_MAXCONNECTIONSDTM_PUSH, string.Empty);

            XmlOperations.SetIntNodeValue(rootNode, ELEMENT_CURCONNECTIONS_PUSH, CurrentPushConnections);
        }
    }
}
