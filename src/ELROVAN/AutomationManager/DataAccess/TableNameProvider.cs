/*
 * Supplies one fixed list of database table names through the ITableNameProvider interface. The
 * constructor fills the list once, and the TableNames property hands back that same list for the
 * life of the instance. Elsewhere in this document the form passes
 * DatabaseClientFactory.TableNameProvider to Datastore.Initialize, which is where such a list of
 * names is consumed.
 */
using System.Collections.Generic;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess
{
	public class TableNameProvider : ITableNameProvider
	{
		#region Fields

		/// <summary>
		/// Holds the names in the order they are added. Nothing sorts them or removes duplicates,
		/// so lookups or iteration by a caller see exactly this order.
		/// </summary>
		private readonly List<string> _tableNames = new List<string>();

		#endregion

		#region Constructors

		/// <summary>
		/// Fills the list with every known table name. Each new instance builds its own separate
		/// copy. To make a table known to callers, add its exact name here, since names are
		/// compared as stored strings and no other source feeds this list. The later entries (Nps,
		/// RemedyForce) sit outside the alphabetical run, so a new name can go anywhere unless a
		/// caller depends on order.
		/// </summary>
		public TableNameProvider()
		{
			_tableNames.Add("Accounts");
			_tableNames.Add("AccountsAzureAD");
			_tableNames.Add("AccountsCrm");
			_tableNames.Add("AccountsEzone");
			_tableNames.Add("AccountsLdap");
			_tableNames.Add("AccountsLdapAttributes");
			_tableNames.Add("AccountsLdapAttributeValues");
			_tableNames.Add("AccountsLdapObjectClasses");
			_tableNames.Add("AccountsRemedyForce");
			_tableNames.Add("AccountsRsa");
			_tableNames.Add("AccountsXml");
			_tableNames.Add("Agent");
			_tableNames.Add("Agent2Agent");
			_tableNames.Add("AgentMemberOf");
			_tableNames.Add("AgentPropertiesExtended");
			_tableNames.Add("CloneHistory");
			_tableNames.Add("CrmHistory");
			_tableNames.Add("CrmHistoryData");
			_tableNames.Add("CrmRules");
			_tableNames.Add("DBScriptsInfo");
			_tableNames.Add("EzoneCategories");
			_tableNames.Add("EzoneProviders");
			_tableNames.Add("EzoneServices");
			_tableNames.Add("Errors");
			_tableNames.Add("EventHistory");
			_tableNames.Add("ExportFileFormat");
			_tableNames.Add("GroupMemberOf");
			_tableNames.Add("GroupMembers");
			_tableNames.Add("Groups");
			_tableNames.Add("History");
			_tableNames.Add("LeaseHistory");
			_tableNames.Add("LeaseHistoryData");
			_tableNames.Add("LeaseRules");
			_tableNames.Add("Leases");
			_tableNames.Add("MsGraphGroupHistory");
			_tableNames.Add("MsGraphGroupRules");
			_tableNames.Add("MsGraphHistory");
			_tableNames.Add("MsGraphHistoryData");
			_tableNames.Add("MsGraphSearchHistory");
			_tableNames.Add("MsGraphSearchRules");
			_tableNames.Add("PropertyDefinitions");
			_tableNames.Add("PropertyDefinitions_AgentProperties");
			_tableNames.Add("PropertyDefinitions_AzureAD");
			_tableNames.Add("PropertyDefinitions_Crm");
			_tableNames.Add("PropertyDefinitions_Daos");
			_tableNames.Add("PropertyDefinitions_Ldap");
			_tableNames.Add("PropertyDefinitions_NPS");
			_tableNames.Add("PropertyDefinitions_Remedy");
			_tableNames.Add("PropertyDefinitions_Rsa");
			_tableNames.Add("PropertyDefinitions_Snmp");
			_tableNames.Add("PropertyDefinitions_SqlServer");
			_tableNames.Add("PropertyDefinitions_Xml");
			_tableNames.Add("PropertyDefinitions_Xsts");
			_tableNames.Add("PropertyTables");
			_tableNames.Add("Queues");
			_tableNames.Add("RsaHistory");
			_tableNames.Add("RsaHistoryData");
			_tableNames.Add("RsaRules");
			_tableNames.Add("ScheduleItemRuleRef");
			_tableNames.Add("Schedules");
			_tableNames.Add("ScriptObjects");
			_tableNames.Add("SerializationObjectAttributes");
			_tableNames.Add("SerializationObjectAttributeTypes");
			_tableNames.Add("SerializationObjectAttributeValues");
			_tableNames.Add("SerializationObjects");
			_tableNames.Add("SerializationObjectTypes");
			_tableNames.Add("SppHistory");
			_tableNames.Add("SppHistoryData");
			_tableNames.Add("SppRules");
			_tableNames.Add("SqlServerRules");
			_tableNames.Add("Status");
			_tableNames.Add("UnsortedAgents");
			_tableNames.Add("UnsortedDatabaseAgents");
			_tableNames.Add("UnsortedGroupMemberOf");
			_tableNames.Add("UnsortedGroupMembers");
			_tableNames.Add("UnsortedGroups");
			_tableNames.Add("UnsortedHistory");
			_tableNames.Add("UnsortedPropertySets");
			_tableNames.Add("UserAgents");
			_tableNames.Add("Variables");
			_tableNames.Add("XmlHistory");
			_tableNames.Add("XmlHistoryData");
			_tableNames.Add("XmlRules");
			_tableNames.Add("XstsHistory");
			_tableNames.Add("XstsHistoryData");
			_tableNames.Add("XstsRules");
			_tableNames.Add("NpsHistory");
			_tableNames.Add("NpsRules");
			_tableNames.Add("NpsHistoryData");
			_tableNames.Add("RemedyForceHistory");
			_tableNames.Add("RemedyForceHistoryData");
			_tableNames.Add("RemedyForceRules");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Exposes the internal list itself rather than a copy. Any Add or Remove a caller makes
		/// through this property therefore changes what every later reader of the same instance
		/// sees.
		/// </summary>
		public List<string> TableNames
		{
			get { return _tableNames; }
		}
		#endregion
	}
}
