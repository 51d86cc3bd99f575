/*
 * Constant names used by the access information and the security checks: the node names of the
 * security role rights, the four right values, the attribute names of role rights and object
 * security nodes, and the diagnostics category of the access checks. The node names are written in
 * upper case and the rights in lower case, so a value added here has to follow the casing of its
 * group to match.
 */
namespace ELROVAN.AutomationManager.Workflows.Security
{
   public partial class AccessInfo
   {
      #region Node names of the security role rights (compared in upper case)

      private const string nodeRoot = "ROOT";
      private const string nodeGetReady = "GETREADY";
      private const string nodeDataStore = "DATASTORE";
      /// <summary>
      /// The constant's name and value differ: the show-security node is spelled SECURITY.
      /// </summary>
      private const string nodeShowSecurity = "SECURITY";
      private const string nodeSettings = "SETTINGS";
      private const string nodeGlobalSettings = "GLOBALSETTINGS";
      private const string nodeCustomProperties = "CUSTOMPROPERTIES";
      private const string nodeAudit = "AUDITTRAIL";
      private const string nodeSetup = "SETUP";
      /// <summary>
      /// nodeCommands stands for the CONFIGURATION node, not for a node named after commands.
      /// </summary>
      private const string nodeCommands = "CONFIGURATION";
      private const string nodeInformation = "INFORMATION";
      private const string nodeComponents = "COMPONENTS";
      private const string nodeLicensing = "LICENSING";
      private const string nodeConnectors = "CONNECTORS";
      private const string nodeConsoles = "CONSOLES";
      private const string nodeDispatchers = "DISPATCHERS";
      private const string nodeAgents = "AGENTS";
      private const string nodeTeams = "TEAMS";
      private const string nodeSet = "SET";
      private const string nodeModules = "MODULES";
      private const string nodeResources = "RESOURCES";
      private const string nodeProjects = "PROJECTS";
      private const string nodeGo = "GO";
      private const string nodeRunbooks = "RUNBOOKS";
      private const string nodeScheduling = "SCHEDULING";
      private const string nodeActivity = "ACTIVITY";
      private const string nodeHistory = "HISTORY";
      private const string nodeLogins = "LOGINS";
      private const string nodeRoles = "ROLES";
      private const string nodeAddOns = "ADDONS";

      #endregion

      #region Rights (compared in lower case)

      /// <summary>
      /// A right is one of these four values; none and deny are distinct values.
      /// </summary>
      private const string rightNone = "none";
      private const string rightDeny = "deny";
      private const string rightRead = "read";
      private const string rightWrite = "write";

      #endregion
   }

   /// <summary>
   /// Attributes of the security role rights and object security nodes.
   /// </summary>
   internal static class ItemProperty
   {
      /// <summary>
      /// The attribute names keep their mixed casing exactly as written here.
      /// </summary>
      public const string Access = "access";
      public const string LimitTaskDetails = "limitTaskDetails";
      public const string InheritPrimaryTeamAccess = "inheritPrimaryTeamAccess";
      public const string AllowRemoteConsole = "allowRemoteConsole";
      public const string AllowOverrideLaunchWindowOnSchedule = "allowOverrideLaunchWindowOnSchedule";
   }

   /// <summary>
   /// Its one constant is a diagnostics category name, not an item id.
   /// </summary>
   internal static class ItemId
   {
      /// <summary>Diagnostics category of the access checks.</summary>
      public const string Accesses = "Accesses";
   }
}
