/*
 * Builds a user's effective permissions from security roles and answers access questions about
 * whole nodes and individual objects. Each constructor either grants everything or starts from a
 * fully denied baseline. In the second case it merges every role's rule, object and folder XML
 * into a dictionary holding one AccessNode per node type, and then CalculateAccess derives the
 * summary flags. Every public TryGet...Access method delegates to TryGetObjectAccessInternal. That
 * method checks an object's explicit access, then climbs to its parent folder (or an agent's
 * primary team) through data access and cached folder trees, and finally falls back to node-level
 * access. The node state is built during construction, and the flags have private setters, so
 * callers only read the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.ObjectModel.Containers;
using ELROVAN.AutomationManager.ObjectModel.Items;
using ELROVAN.AutomationManager.Cache;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using AccessNodeType = ELROVAN.AutomationManager.Enums.AccessNodeType;
using AccessType = ELROVAN.AutomationManager.Enums.AccessType;
using SecurityRoleEntities = ELROVAN.AutomationManager.Entities.Security.SecurityRoleEntities;
using SecurityRoleEntity = ELROVAN.AutomationManager.Entities.Security.SecurityRoleEntity;

namespace ELROVAN.AutomationManager.Workflows.Security
{
   public partial class AccessInfo : Entities.Security.IAccessInfo
   {
      #region Properties

      /// <summary>
      /// Set directly by InitProperties, or for role-based instances computed last in
      /// CalculateAccess from FullObjectAccess and the LimitTaskDetails, AllowRemoteConsole and
      /// AllowOverrideLaunchWindowOnSchedule flags.
      /// </summary>
      public bool FullAccess { get; private set; }

      /// <summary>
      /// When true, TryGetObjectAccessInternal returns Write for every object without consulting
      /// any node or folder.
      /// </summary>
      public bool FullObjectAccess { get; private set; }

      /// <summary>
      /// For role-based instances this comes from ShowNode on the Security node; Security has no
      /// parent node type, so no ancestor is consulted.
      /// </summary>
      public bool ShowSecurity { get; private set; }

      public bool AllowImportBuildingBlock { get; private set; }

      public bool AllowAuditTrail { get; private set; }

      public bool AllowScheduling { get; private set; }

      /// <summary>
      /// The only flag that restricts rather than grants: InitProperties leaves it false even for
      /// full access, and any role's Modules rule can switch it on.
      /// </summary>
      public bool LimitTaskDetails { get; private set; }

      public bool AllowAddOns { get; private set; }

      /// <summary>
      /// When true, agents inherit access from their primary team, because
      /// TryGetParentAccessNodeType then reports Teams as the parent of Agents.
      /// </summary>
      public bool InheritPrimaryTeamAccess { get; private set; }

      public bool AllowRemoteConsole { get; private set; }

      public bool AllowOverrideLaunchWindowOnSchedule { get; private set; }

      #endregion

      #region  Private fields

      /// <summary>
      /// Holds one AccessNode per AccessNodeType except Unknown, added by CreateNodes; a lookup for
      /// a type not in the map reports failure instead of throwing.
      /// </summary>
      private readonly Dictionary<AccessNodeType, AccessNode> _accessNodes = new Dictionary<AccessNodeType, AccessNode>();

      #endregion

      #region  Constructor

      /// <summary>
      /// Runs once for the type before first use and ties this class to the Accesses diagnostics
      /// category, so the trace calls below are filed under it.
      /// </summary>
      static AccessInfo()
      {
         ELROVANDiagnostics.AddCategoryAssociation(typeof(AccessInfo), ItemId.Accesses);
      }

      /// <summary>
      /// Without roles the instance grants everything: every flag is true except LimitTaskDetails,
      /// and every node is set to Write.
      /// </summary>
      public AccessInfo()
      {
         InitProperties(true);
      }

      /// <summary>
      /// Wraps the single role in a SecurityRoleEntities collection so it takes the same merge path
      /// as the multi-role constructor.
      /// </summary>
      public AccessInfo(SecurityRoleEntity securityRole)
      {
         if (securityRole == null)
            throw new ArgumentNullException(nameof(securityRole));
         var securityRoleEntities = new SecurityRoleEntities(securityRole);
         ApplySecurityRoles(securityRoleEntities);
      }

      public AccessInfo(SecurityRoleEntities securityRoleEntities)
      {
         if (securityRoleEntities == null)
            throw new ArgumentNullException(nameof(securityRoleEntities));
         ApplySecurityRoles(securityRoleEntities);
      }

      #endregion

      #region  Public methods

      /// <summary>
      /// Returns the node-level access only, ignoring object and folder entries; a type with no
      /// node, such as Unknown, gives Unset.
      /// </summary>
      public AccessType GetNodeAccess(AccessNodeType accessNodeType)
      {
         return TryGetAccessNode(accessNodeType, out AccessNode accessNode) ? accessNode.Access : AccessType.Unset;
      }

      /// <summary>
      /// Without a folder id the object's folder is looked up through the data access layer; the
      /// overload taking a folder id skips that lookup and uses the caller's value.
      /// </summary>
      public Result TryGetResourceAccess(Guid resourceId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Resources, resourceId, null, false, out access);
      }

      public Result TryGetResourceAccess(Guid resourceId, Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Resources, resourceId, folderId, false, out access);
      }

      /// <summary>
      /// For folders the parent comes from the cached folder tree, and the search keeps climbing
      /// until some folder has explicit access or the top of the tree is reached.
      /// </summary>
      public Result TryGetResourceFolderAccess(Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ResourceFolders, folderId, null, false, out access);
      }

      public Result TryGetResourceFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ResourceFolders, folderId, parentFolderId, false, out access);
      }

      public Result TryGetModuleAccess(Guid moduleId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Modules, moduleId, null, false, out access);
      }

      public Result TryGetModuleAccess(Guid moduleId, Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Modules, moduleId, folderId, false, out access);
      }

      public Result TryGetModuleFolderAccess(Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ModuleFolders, folderId, null, false, out access);
      }

      public Result TryGetModuleFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ModuleFolders, folderId, parentFolderId, false, out access);
      }

      public Result TryGetProjectAccess(Guid projectId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Projects, projectId, null, false, out access);
      }

      public Result TryGetProjectAccess(Guid projectId, Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Projects, projectId, folderId, false, out access);
      }

      public Result TryGetProjectFolderAccess(Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ProjectFolders, folderId, null, false, out access);
      }

      public Result TryGetProjectFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.ProjectFolders, folderId, parentFolderId, false, out access);
      }

      public Result TryGetRunbookAccess(Guid runbookId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Runbooks, runbookId, null, false, out access);
      }

      public Result TryGetRunbookAccess(Guid runbookId, Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Runbooks, runbookId, folderId, false, out access);
      }

      public Result TryGetRunbookFolderAccess(Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.RunbookFolders, folderId, null, false, out access);
      }

      public Result TryGetRunbookFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.RunbookFolders, folderId, parentFolderId, false, out access);
      }

      public Result TryGetTeamAccess(Guid teamId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Teams, teamId, null, false, out access);
      }

      public Result TryGetTeamAccess(Guid teamId, Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Teams, teamId, folderId, false, out access);
      }

      public Result TryGetTeamFolderAccess(Guid folderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.TeamFolders, folderId, null, false, out access);
      }

      public Result TryGetTeamFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.TeamFolders, folderId, parentFolderId, false, out access);
      }

      public Result TryGetAgentAccess(Guid agentId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Agents, agentId, null, false, out access);
      }

      /// <summary>
      /// The primary team id is only used when InheritPrimaryTeamAccess is set; otherwise Agents
      /// has no parent node type and the agent's explicit access or the Agents node access applies.
      /// </summary>
      public Result TryGetAgentAccess(Guid agentId, Guid primaryTeamId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Agents, agentId, primaryTeamId, false, out access);
      }

      /// <summary>
      /// Dispatchers and consoles have no parent node type, so the Guid.Empty parent is never used;
      /// the answer is the explicit object access or else the node access.
      /// </summary>
      public Result TryGetDispatcherAccess(Guid dispatcherId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Dispatchers, dispatcherId, Guid.Empty, false, out access);
      }

      public Result TryGetConsoleAccess(Guid consoleId, out AccessType access)
      {
         return TryGetObjectAccessInternal(AccessNodeType.Consoles, consoleId, Guid.Empty, false, out access);
      }

      #endregion

      #region  Private methods

      /// <summary>
      /// Must run once per instance: CreateNodes uses Dictionary.Add, which throws on a key already
      /// present, so a second call would fail. Passing false sets every node to Deny and clears
      /// object entries, giving role merging a fully denied baseline.
      /// </summary>
      private void InitProperties(bool fullAccess)
      {
         CreateNodes();
         FullAccess = fullAccess;
         FullObjectAccess = fullAccess;
         ShowSecurity = fullAccess;
         AllowImportBuildingBlock = fullAccess;
         AllowAuditTrail = fullAccess;
         AllowScheduling = fullAccess;
         LimitTaskDetails = false;
         AllowAddOns = fullAccess;
         InheritPrimaryTeamAccess = fullAccess;
         AllowRemoteConsole = fullAccess;
         AllowOverrideLaunchWindowOnSchedule = fullAccess;
         SetAllNodesAccess(fullAccess ? AccessType.Write : AccessType.Deny);
      }

      /// <summary>
      /// The order is required: the baseline must exist before roles are merged, and
      /// CalculateAccess must run after every role, since the summary flags and the folder node
      /// copies depend on the merged node values.
      /// </summary>
      private void ApplySecurityRoles(SecurityRoleEntities securityRoleEntities)
      {
         // a full access role needs no further evaluation
         var fullAccess = securityRoleEntities.ContainsFullAccessRole;
         // A full access role short-circuits the merge, so the other roles in the collection are
         // not read at all.
         if (fullAccess)
         {
            InitProperties(true);
            return;
         }
         // first init the properties to false.
         InitProperties(false);
         // get the rights from the roles (a user can belong to more than 1 group!)
         foreach (var securityRole in securityRoleEntities)
            ApplySecurityRole(securityRole);
         // calculate the user's access based on the calculated node access.
         CalculateAccess();
      }

      /// <summary>
      /// Merges one role into the nodes in three passes: node-level rights from Rights, then
      /// explicit per-object entries from ObjectSecurity, then per-folder entries from
      /// FolderSecurity.
      /// </summary>
      private void ApplySecurityRole(SecurityRoleEntity role)
      {
         // A role without a rights section is ignored entirely, including its object and folder
         // sections, because this returns from the whole method.
         if (role.Rights == null) return;
         foreach (XmlNode ruleNode in role.Rights)
         {
            // Element names are trimmed and upper-cased before mapping; elements that match no
            // node type, or whose type has no node, are skipped.
            var nodeType = GetAccessNodeTypeByNodeName(ruleNode.Name.Trim().ToUpper());
            if (nodeType == AccessNodeType.Unknown)
               continue;
            if (!TryGetAccessNode(nodeType, out AccessNode node))
               continue;
            var currentAccess = node.Access;
            // The element's text is the right; unrecognised text becomes Deny.
            var access = GetRight(ruleNode.InnerText);
            bool applyAccess;
            // An Unset node always takes the role's value. When neither side is None, the role
            // only wins if its value is higher in AccessType order, so with several roles the most
            // privileged right is kept. Example: Read already set, a role gives Write, so the node
            // becomes Write; a later role giving Read leaves Write.
            if (currentAccess == AccessType.Unset)
               applyAccess = true;
            else if (access != AccessType.None && currentAccess != AccessType.None)
               // only allow a security role to have a more privileged access on a node than the user already has
               applyAccess = access > currentAccess;
            else
            {
               // When one side is None the outcome depends on the node. For these top-level nodes,
               // a None from any role wins. For all others, None is only replaced, never written
               // over a concrete right. Example: Settings at Read plus a None rule gives None,
               // while Modules at Read plus a None rule stays Read.
               switch (nodeType)
               {
                  case AccessNodeType.Root:
                  case AccessNodeType.GetReady:
                  case AccessNodeType.Datastore:
                  case AccessNodeType.Settings:
                  case AccessNodeType.Setup:
                  case AccessNodeType.Set:
                  case AccessNodeType.Go:
                     applyAccess = access == AccessType.None;
                     break;
                  default:
                     applyAccess = currentAccess == AccessType.None;
                     break;
               }
            }
            if (applyAccess)
               node.Access = access;
            // These flags are read from attributes on the rule element whether or not the access
            // above was applied, and once any role sets one to true no later role clears it.
            // AllowRemoteConsole and AllowOverrideLaunchWindowOnSchedule default to true when the
            // attribute is missing, but they stay false unless some role has an Agents or
            // Scheduling rule.
            switch (nodeType)
            {
               case AccessNodeType.Modules:
                  if (!LimitTaskDetails)
                     LimitTaskDetails = XmlOperations.GetBoolAttributeValue(ruleNode, ItemProperty.LimitTaskDetails, false);
                  break;
               case AccessNodeType.Agents:
                  if (!InheritPrimaryTeamAccess)
                     InheritPrimaryTeamAccess = XmlOperations.GetBoolAttributeValue(ruleNode, ItemProperty.InheritPrimaryTeamAccess, false);
                  if (!AllowRemoteConsole)
                     AllowRemoteConsole = XmlOperations.GetBoolAttributeValue(ruleNode, ItemProperty.AllowRemoteConsole, true);
                  break;
               case AccessNodeType.Scheduling:
                  if (!AllowOverrideLaunchWindowOnSchedule)
                     AllowOverrideLaunchWindowOnSchedule = XmlOperations.GetBoolAttributeValue(ruleNode, ItemProperty.AllowOverrideLaunchWindowOnSchedule, true);
                  break;
            }
         }
         // xml security information may be null for backwards compatibility
         if (role.ObjectSecurity != null)
         {
            // first set the object level access
            foreach (XmlNode securityNode in role.ObjectSecurity)
            {
               // Object sections use the same element names as the rule section, so an object
               // entry under the Modules section is stored on the Modules node.
               var accessNodeType = GetAccessNodeTypeByNodeName(securityNode.Name.Trim().ToUpper());
               if (accessNodeType != AccessNodeType.Unknown)
               {
                  if (TryGetAccessNode(accessNodeType, out AccessNode accessNode))
                  {
                     // Each child element is named with an underscore followed by the object GUID;
                     // the first character is dropped before parsing, and a name that does not
                     // parse as a GUID throws FormatException out of the constructor.
                     foreach (XmlNode objectNode in securityNode.ChildNodes)
                     {
                        // object guid is prepended with an underscore as it cannot start with a number - derr...
                        var objectId = new Guid(objectNode.Name.Substring(1));
                        // The right comes from the element's Access attribute and goes through the
                        // same text mapping as node rights.
                        var access = GetRight(XmlOperations.GetAttributeValue(objectNode, ItemProperty.Access));
                        var currentAccess = accessNode.GetExplicitObjectAccess(objectId);
                        // Object entries only ever rise: an entry is written when it is higher
                        // than what an earlier role set, and None is never recorded, so it cannot
                        // lower a right. Example: role A gives Read, role B gives Write, giving
                        // Write; a later Deny leaves Write.
                        if (access > currentAccess && access != AccessType.None)
                           accessNode.SetObjectAccess(objectId, access);
                     }
                  }
               }
            }
         }

         // xml folder security information can be null
         if (role.FolderSecurity != null)
         {
            foreach (XmlNode folderSecurityNode in role.FolderSecurity)
            {
               // Folder sections reuse the item section names but map to the folder node types, so
               // an element named like the Resources section fills the ResourceFolders node.
               var folderAccessNodeType = GetFolderAccessNodeTypeByNodeName(folderSecurityNode.Name.Trim().ToUpper());
               if (folderAccessNodeType != AccessNodeType.Unknown)
               {
                  if (TryGetAccessNode(folderAccessNodeType, out AccessNode folderAccessNode))
                  {
                     foreach (XmlNode folderNode in folderSecurityNode.ChildNodes)
                     {
                        // like item guid, folder guid is prepended with an underscore as it cannot start with a number - derr...
                        var folderId = new Guid(folderNode.Name.Substring(1));
                        var access = GetRight(XmlOperations.GetAttributeValue(folderNode, ItemProperty.Access));
                        var currentAccess = folderAccessNode.GetExplicitObjectAccess(folderId);
                        // The same raise-only rule as for object entries: the most privileged
                        // right across roles wins and None is never stored.
                        if (access > currentAccess && access != AccessType.None)
                           folderAccessNode.SetObjectAccess(folderId, access);
                     }
                  }
               }
            }
         }
      }

      private bool TryGetAccessNode(AccessNodeType accessNodeType, out AccessNode accessNode)
      {
         return _accessNodes.TryGetValue(accessNodeType, out accessNode);
      }

      private static AccessType GetRight(string value)
      {
         // Matching ignores surrounding whitespace and case; any text that is not one of the four
         // known rights maps to Deny, so an unrecognised value denies rather than grants.
         var right = value.Trim().ToLower();
         switch (right)
         {
            case rightDeny:
               return AccessType.Deny;
            case rightRead:
               return AccessType.Read;
            case rightWrite:
               return AccessType.Write;
            case rightNone:
               return AccessType.None;
            default: // anything we don't expect falls back on deny
               return AccessType.Deny;
         }
      }

      /// <summary>
      /// Walks up the parent chain until some node reports ShowNode. Example: with
      /// InheritPrimaryTeamAccess set, Agents is checked, then Teams, then TeamFolders, which is
      /// its own parent and ends the walk.
      /// </summary>
      private bool ShowNode(AccessNodeType accessNodeType)
      {
         // node is visible if either the specified node or one of its ancestors is shown
         bool showNode = false;
         while (!showNode && TryGetAccessNode(accessNodeType, out AccessNode accessNode))
         {
            showNode = accessNode.ShowNode;
            if (!showNode && TryGetParentAccessNodeType(accessNodeType, out AccessNodeType parentNodeType))
            {
               // Folder node types map to themselves as parent, so this break stops the walk at
               // the top of a chain instead of looping forever.
               if (accessNodeType == parentNodeType)
                  break;
               accessNodeType = parentNodeType;
            }
            else
               break;
         }
         return showNode;
      }

      /// <summary>
      /// Resolves access for one object by checking its explicit entry first, then recursing into
      /// its parent folder type, then falling back to node access. Example: runbook R in folder F2
      /// under F1, where only F1 has an explicit Read. R is Unset and F2 is Unset, so F1 gives
      /// Read, which is returned up to R. If nothing is explicit, the topmost folder resolves to
      /// the RunbookFolders node access, which CalculateAccess copied from Runbooks.
      /// </summary>
      private Result TryGetObjectAccessInternal(AccessNodeType accessNodeType, Guid objectId, Guid? parentId, bool explicitAccessOnly, out AccessType access)
      {
         Result result = Result.OKResult;
         access = AccessType.Unset;
         try
         {
            ELROVANDiagnostics.TraceInfo("Checking access for node {0} and for object {1}...", new object[] { accessNodeType, objectId });
            if (FullObjectAccess)
            {
               // because all individual nodes are set to full access too
               access = AccessType.Write;
               ELROVANDiagnostics.TraceInfo("Full object access, access for node {0} and {1} resolved to {2}", new object[] { accessNodeType, objectId, access });
            }
            else
            {
               // A type with no node leaves access Unset while the result stays OK.
               if (TryGetAccessNode(accessNodeType, out AccessNode accessNode))
               {
                  // first see if there is an access type defined for the object itself
                  access = accessNode.GetExplicitObjectAccess(objectId);
                  // When explicitAccessOnly is set, an Unset explicit entry is returned as is
                  // instead of climbing to parents or falling back to node access.
                  if (access == AccessType.Unset && !explicitAccessOnly)
                  {
                     ELROVANDiagnostics.TraceInfo("Access for node {0} and for object {1} unset, inheriting from parent folder", new object[] { accessNodeType, objectId });
                     // otherwise have to resolve the access for this object
                     if (TryGetParentAccessNodeType(accessNodeType, out AccessNodeType parentAccessNodeType))
                     {
                        // get the object's parent folder id
                        Guid objectParentId;
                        // A parent id supplied by the caller avoids a data access or cache lookup;
                        // otherwise TryGetParentId fetches it, and a failed lookup returns that
                        // failure with access still Unset.
                        if (parentId.HasValue)
                        {
                           objectParentId = parentId.Value;
                           result = Result.OKResult;
                        }
                        else
                           result = TryGetParentId(accessNodeType, objectId, out objectParentId);

                        if (result)
                        {
                           // An id rejected by IsValid means the object has no parent folder, so
                           // the node-level access is used instead of recursing.
                           if (objectParentId.IsValid())
                           {
                              // now get the access for the folder (recursively)
                              ELROVANDiagnostics.TraceInfo("Checking access for folder {2} on object {0} ({1})...", new object[] { accessNodeType, objectId, access, parentAccessNodeType, objectParentId });
                              // The recursion passes a null parent, so each level looks up its own
                              // parent, climbing the tree until some folder has an explicit entry.
                              // For an agent, explicitAccessOnly is true, so only an explicit
                              // entry on the primary team counts; the team's folders are not
                              // searched, and an Unset answer makes the agent fall back to the
                              // Agents node access.
                              result = TryGetObjectAccessInternal(parentAccessNodeType, objectParentId, null, accessNodeType == AccessNodeType.Agents, out access);
                              if (result)
                              {
                                 if (access == AccessType.Unset)
                                    //If no folder access set, then use node access. This is for scenarios where the folder is under a top level one, e.g. teams
                                    access = accessNode.Access;
                              }
                              ELROVANDiagnostics.TraceInfo("Access for node {0} and {1} resolved to {2}", new object[] { accessNodeType, objectId, access });
                           }
                           else
                           {
                              // object does not belong to a folder, the node itself is in fact a folder
                              access = accessNode.Access;
                              ELROVANDiagnostics.TraceInfo("Access for node {0} and {1} resolved to {2}", new object[] { accessNodeType, objectId, access });
                           }
                        }
                     }
                     else
                     {
                        // parent node type could not be retrieved so we must return the access type defined at node level
                        access = accessNode.Access;
                        ELROVANDiagnostics.TraceInfo("Access for node {0} and {1} resolved to {2}", new object[] { accessNodeType, objectId, access });
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // Exceptions from lookups or from the recursion are reported through ExceptionHandler
            // and returned as a failed result rather than thrown to the caller.
            result = new FailedResult(ex);
            ExceptionHandler.HandleException(ex);
         }
         return result;
      }

      /// <summary>
      /// Items map to their folder type, and folder types map to themselves; agents map to Teams
      /// only when InheritPrimaryTeamAccess is set. Every other type returns false, which callers
      /// treat as "use the node access".
      /// </summary>
      private bool TryGetParentAccessNodeType(AccessNodeType accessNodeType, out AccessNodeType parentAccessNodeType)
      {
         parentAccessNodeType = AccessNodeType.Unknown;
         switch (accessNodeType)
         {
            case AccessNodeType.Resources:
            case AccessNodeType.ResourceFolders:
               parentAccessNodeType = AccessNodeType.ResourceFolders;
               break;
            case AccessNodeType.Modules:
            case AccessNodeType.ModuleFolders:
               parentAccessNodeType = AccessNodeType.ModuleFolders;
               break;
            case AccessNodeType.Projects:
            case AccessNodeType.ProjectFolders:
               parentAccessNodeType = AccessNodeType.ProjectFolders;
               break;
            case AccessNodeType.Runbooks:
            case AccessNodeType.RunbookFolders:
               parentAccessNodeType = AccessNodeType.RunbookFolders;
               break;
            case AccessNodeType.Teams:
            case AccessNodeType.TeamFolders:
               parentAccessNodeType = AccessNodeType.TeamFolders;
               break;
            case AccessNodeType.Agents:
               if (InheritPrimaryTeamAccess)
                  parentAccessNodeType = AccessNodeType.Teams;
               else
                  return false;
               break;
            default:
               return false;
         }
         return true;
      }

      /// <summary>
      /// Items get their folder id from data access, folders get their parent from the cached
      /// folder tree, and agents get their primary team id. For folder types the result reflects
      /// whether the cached tree could be obtained. Types without a case return OK with Guid.Empty.
      /// </summary>
      private static Result TryGetParentId(AccessNodeType accessNodeType, Guid itemId, out Guid parentId)
      {
         parentId = Guid.Empty;
         Result result;
         switch (accessNodeType)
         {
            case AccessNodeType.Resources:
               result = ResourceDataAccess.TryGetFolderId(itemId, out parentId);
               break;
            case AccessNodeType.ResourceFolders:
               result = Singleton<CachedDataProvider>.Instance.ResourceFolderTree.TryGet(out ResourceFolderTree resourceFolderTree);
               if (result)
                  resourceFolderTree.TryGetParentFolderId(itemId, out parentId);
               break;
            case AccessNodeType.Modules:
               result = ModuleDataAccess.TryGetFolderId(itemId, out parentId);
               break;
            case AccessNodeType.ModuleFolders:
               result = Singleton<CachedDataProvider>.Instance.ModuleFolderTree.TryGet(out ModuleFolderTree moduleFolderTree);
               if (result)
                  moduleFolderTree.TryGetParentFolderId(itemId, out parentId);
               break;
            case AccessNodeType.Projects:
               result = ProjectDataAccess.TryGetFolderId(itemId, out parentId);
               break;
            case AccessNodeType.ProjectFolders:
               result = Singleton<CachedDataProvider>.Instance.ProjectFolderTree.TryGet(out ProjectFolderTree projectFolderTree);
               if (result)
                  projectFolderTree.TryGetParentFolderId(itemId, out parentId);
               break;
            case AccessNodeType.Runbooks:
               result = RunbookDataAccess.TryGetFolderId(itemId, out parentId);
               break;
            case AccessNodeType.RunbookFolders:
               result = Singleton<CachedDataProvider>.Instance.RunbookFolderTree.TryGet(out RunbookFolderTree runbookFolderTree);
               if (result)
                  runbookFolderTree.TryGetParentFolderId(itemId, out parentId);
               break;
            case AccessNodeType.Agents:
               result = AgentDataAccess.TryGetPrimaryTeamId(itemId, out parentId);
               break;
            case AccessNodeType.Teams:
               result = TeamDataAccess.TryGetFolderId(itemId, out parentId);
               break;
            case AccessNodeType.TeamFolders:
               result = Singleton<CachedDataProvider>.Instance.TeamFolderTree.TryGet(out TeamFolderTree teamFolderTree);
               if (result)
                  teamFolderTree.TryGetParentFolderId(itemId, out parentId);
               break;
            default:
               result = Result.OKResult;
               break;
         }
         return result;
      }

      /// <summary>
      /// Creates a fresh node for each value of AccessNodeType except Unknown, so a new value added
      /// to the enum gets a node without further changes here.
      /// </summary>
      private void CreateNodes()
      {
         AccessNode accessNode; // reuse the var for optimization

         // create the nodes
         foreach (AccessNodeType accessNodeType in Enum.GetValues(typeof(AccessNodeType)))
         {
            if (accessNodeType == AccessNodeType.Unknown)
               continue;
            accessNode = new AccessNode(accessNodeType);
            _accessNodes.Add(accessNodeType, accessNode);
         }
      }

      /// <summary>
      /// Sets the node-level access on every node and removes its object entries, so no earlier
      /// explicit right survives a reset.
      /// </summary>
      private void SetAllNodesAccess(AccessType right)
      {
         foreach (AccessNode accessNode in _accessNodes.Values)
         {
            accessNode.Access = right;
            accessNode.ClearObjectAccess();
         }
      }

      /// <summary>
      /// True only when every node in the dictionary reports full access; one restricted node makes
      /// FullObjectAccess false.
      /// </summary>
      private bool HasObjectFullAccess()
      {
         return _accessNodes.Values
            .All(accessNode => accessNode.FullAccess);
      }

      /// <summary>
      /// Does nothing when either type has no node.
      /// </summary>
      private void CopyNodeAccess(AccessNodeType fromAccessNodeType, AccessNodeType toAccessNodeType)
      {
         if (TryGetAccessNode(fromAccessNodeType, out AccessNode fromAccessNode))
         {
            if (TryGetAccessNode(toAccessNodeType, out AccessNode toAccessNode))
               toAccessNode.Access = fromAccessNode.Access;
         }
      }

      /// <summary>
      /// Derives the summary flags from the merged nodes. Each flag below is only switched on,
      /// never off, so it keeps the false baseline unless its condition holds.
      /// </summary>
      private void CalculateAccess()
      {
         // these nodes will always have the same access type as their folder (parent) nodes
         CopyNodeAccess(AccessNodeType.Resources, AccessNodeType.ResourceFolders);
         // Copying item node access onto folder nodes makes a folder with no explicit entry
         // resolve to the same node access as the items it holds.
         CopyNodeAccess(AccessNodeType.Modules, AccessNodeType.ModuleFolders);
         CopyNodeAccess(AccessNodeType.Projects, AccessNodeType.ProjectFolders);
         CopyNodeAccess(AccessNodeType.Runbooks, AccessNodeType.RunbookFolders);
         CopyNodeAccess(AccessNodeType.Teams, AccessNodeType.TeamFolders);
         // Any access that HasAccess accepts on the AuditTrail node enables the audit trail; it
         // does not need Write.
         if (GetNodeAccess(AccessNodeType.AuditTrail).HasAccess())
            AllowAuditTrail = true;
         // determine security
         ShowSecurity = ShowNode(AccessNodeType.Security);
         // can only schedule tasks as a human if one has write access to scheduling
         if (GetNodeAccess(AccessNodeType.Scheduling) == AccessType.Write)
         {
            // Scheduling needs Write on Scheduling plus something to run. If agents or teams are
            // visible, modules, projects or runbooks must also be visible; if neither is visible,
            // visible runbooks alone are enough. Example: Write on Scheduling with Agents shown
            // but none of the three shown leaves AllowScheduling false.
            if (ShowNode(AccessNodeType.Agents) | ShowNode(AccessNodeType.Teams))
            {
               if (ShowNode(AccessNodeType.Modules) | ShowNode(AccessNodeType.Projects) | ShowNode(AccessNodeType.Runbooks))
                  AllowScheduling = true;
            }
            else if (ShowNode(AccessNodeType.Runbooks))
               AllowScheduling = true;
         }
         // Importing building blocks needs Write on at least one of resources, projects, modules
         // or runbooks; Read on all four is not enough.
         if (GetNodeAccess(AccessNodeType.Resources) == AccessType.Write | GetNodeAccess(AccessNodeType.Projects) == AccessType.Write | GetNodeAccess(AccessNodeType.Modules) == AccessType.Write | GetNodeAccess(AccessNodeType.Runbooks) == AccessType.Write)
            AllowImportBuildingBlock = true;

         // add-ons can be added if write access was defined
         if (GetNodeAccess(AccessNodeType.AddOns) == AccessType.Write)
            AllowAddOns = true;
         // Evaluated after the folder copies above, so folder nodes count with the access copied
         // from their item nodes.
         FullObjectAccess = HasObjectFullAccess();
         // finally determine whether there is full access
         FullAccess = FullObjectAccess && !LimitTaskDetails && AllowRemoteConsole && AllowOverrideLaunchWindowOnSchedule;
      }

      #endregion

      #region Class methods

      /// <summary>
      /// Only the five sections that have folder trees are recognised; any other name gives
      /// Unknown, and that folder section is skipped.
      /// </summary>
      private static AccessNodeType GetFolderAccessNodeTypeByNodeName(string nodeName)
      {
         if (nodeName == nodeResources)
            return AccessNodeType.ResourceFolders;
         else if (nodeName == nodeModules)
            return AccessNodeType.ModuleFolders;
         else if (nodeName == nodeProjects)
            return AccessNodeType.ProjectFolders;
         else if (nodeName == nodeRunbooks)
            return AccessNodeType.RunbookFolders;
         else if (nodeName == nodeTeams)
            return AccessNodeType.TeamFolders;
         else
            return AccessNodeType.Unknown;
      }

      /// <summary>
      /// The caller passes the element name already trimmed and upper-cased; unknown names give
      /// Unknown, and that element is skipped. Some names map to differently named types, for
      /// example nodeCommands gives Configuration and nodeShowSecurity gives Security.
      /// </summary>
      private static AccessNodeType GetAccessNodeTypeByNodeName(string nodeName)
      {
         switch (nodeName)
         {
            case nodeRoot:
               return AccessNodeType.Root;
            case nodeGetReady:
               return AccessNodeType.GetReady;
            case nodeDataStore:
               return AccessNodeType.Datastore;
            case nodeShowSecurity:
               return AccessNodeType.Security;
            case nodeSettings:
               return AccessNodeType.Settings;
            case nodeGlobalSettings:
               return AccessNodeType.GlobalSettings;
            case nodeCustomProperties:
               return AccessNodeType.CustomProperties;
            case nodeAudit:
               return AccessNodeType.AuditTrail;
            case nodeSetup:
               return AccessNodeType.Setup;
            case nodeCommands:
               return AccessNodeType.Configuration;
            case nodeInformation:
               return AccessNodeType.Information;
            case nodeComponents:
               return AccessNodeType.Components;
            case nodeLicensing:
               return AccessNodeType.Licensing;
            case nodeConnectors:
               return AccessNodeType.Connectors;
            case nodeConsoles:
               return AccessNodeType.Consoles;
            case nodeDispatchers:
               return AccessNodeType.Dispatchers;
            case nodeAgents:
               return AccessNodeType.Agents;
            case nodeTeams:
               return AccessNodeType.Teams;
            case nodeSet:
               return AccessNodeType.Set;
            case nodeModules:
               return AccessNodeType.Modules;
            case nodeResources:
               return AccessNodeType.Resources;
            case nodeProjects:
               return AccessNodeType.Projects;
            case nodeGo:
               return AccessNodeType.Go;
            case nodeRunbooks:
               return AccessNodeType.Runbooks;
            case nodeScheduling:
               return AccessNodeType.Scheduling;
            case nodeActivity:
               return AccessNodeType.Activity;
            case nodeHistory:
               return AccessNodeType.History;
            case nodeLogins:
               return AccessNodeType.Logins;
            case nodeRoles:
               return AccessNodeType.Roles;
            case nodeAddOns:
               return AccessNodeType.AddOns;
            default:
               return AccessNodeType.Unknown;
         }
      }
      #endregion

   }
}
