/*
 * Holds the GUIDs that identify an agent's properties, schedule, team and communication settings,
 * together with image-preparation and tunnel flags, a version and a crypto type, and compares two
 * instances by value. The four GUIDs and the crypto type are fixed at construction; only the
 * communication GUID, crypto type and version can be replaced afterwards, through the update
 * methods. Prepare4Image, Tunnel, IsChanged and Version have public setters. IsChanged is left out
 * of both the equality check and the text form.
 */
using System;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class AgentChangeInfo
    {
        public Guid CommunicationGUID { get; private set; }
        public Guid PropertiesGUID { get; private set; }
        public Guid ScheduleGUID { get; private set; }
        public Guid TeamID { get; private set; }
        public bool Prepare4Image { get; set; }
        public bool Tunnel { get; set; }

        public bool IsChanged { get; set; }

        public Version Version { get; set; }

        public CryptoType Crypto { get; private set; }

        public AgentChangeInfo(Guid propertiesGuid, Guid scheduleGuid, Guid teamGuid, Guid communicationGuid)
        {
            PropertiesGUID = propertiesGuid;
            ScheduleGUID = scheduleGuid;
            TeamID = teamGuid;
            CommunicationGUID = communicationGuid;
            Version = new Version(0, 0, 0, 0);
            Crypto = CryptoType.Wisdom;
        }

        public AgentChangeInfo(Guid propertiesGuid, Guid scheduleGuid, Guid teamGuid, Guid communicationGuid, CryptoType crypto)
        {
            PropertiesGUID = propertiesGuid;
            ScheduleGUID = scheduleGuid;
            TeamID = teamGuid;
            CommunicationGUID = communicationGuid;
            Version = new Version(0, 0, 0, 0);
            Crypto = crypto;
        }

        public void UpdateCommunicationGuid(Guid communicationGUID)
        {
            CommunicationGUID = communicationGUID;
        }

        public void UpdateCryptoType(CryptoType cryptoType)
        {
            this.Crypto = cryptoType;
        }

        public void UpdateAgentVersion(Version version)
        {
            this.Version = version;
        }

        /// <summary>
        /// Empty returns this one shared instance, whose GUIDs are all Guid.Empty. Because its
        /// flags and version have public setters, a change made through Empty is seen by every
        /// caller that uses it.
        /// </summary>
        private static readonly AgentChangeInfo _empty = new AgentChangeInfo(Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty);
        public static AgentChangeInfo Empty
        {
            get { return _empty; }
        }

        /// <summary>
        /// Two instances are equal when both flags, all four GUIDs, the version and the crypto type
        /// match. IsChanged is not compared, so a changed and an unchanged copy of the same
        /// settings count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
	        if (!(obj is AgentChangeInfo))
	        {
	            return false;
	        }
	
	        AgentChangeInfo other = (obj as AgentChangeInfo);
	        if(other == null)
	        {
                return false;
	        }
	        if (other.Prepare4Image != Prepare4Image)
	        {
                return false;
	        }
	         if (other.Tunnel != Tunnel)
	        {
                return false;
	        }
	        if (other.CommunicationGUID != CommunicationGUID)
	        {
                return false;
	        }
	        if (other.PropertiesGUID != PropertiesGUID)
	        {
                return false;
	        }
	        if (other.TeamID != TeamID)
	        {
                return false;
	        }
	        if (other.ScheduleGUID != ScheduleGUID)
	        {
                return false;
	        }
            return ((other.Version == Version) && (other.Crypto == Crypto));
        }

        public override string ToString()
        {
            return String.Format("Properties:{0}, Schedule:{1}, Team:{2}, Communication:{3}, Crypto:{4}.Prepare4Image:{5}, Tunnel:{6}, Version:{7}",
                PropertiesGUID,ScheduleGUID,TeamID,CommunicationGUID,Crypto,Prepare4Image,Tunnel,Version);
        }
    }
}
