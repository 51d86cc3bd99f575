/*
 * Answers permission questions for the current user: flags for global features, an AccessType per
 * UI node, and Try methods that return a Result and write the access level through an out
 * parameter. Resources, modules, projects, runbooks and teams each get four lookups, for an item
 * or a folder, with or without the containing folder id; agents, dispatchers and consoles get one
 * lookup each.
 */
using System;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Security
{
    public interface IAccessInfo
    {
        bool ShowSecurity { get; }
        bool AllowImportBuildingBlock { get; }
        bool AllowAuditTrail { get; }
        bool AllowScheduling { get; }
        bool LimitTaskDetails { get; }
        bool AllowRemoteConsole { get; }
        bool AllowOverrideLaunchWindowOnSchedule { get; }

        /// <summary>
        /// Node-level check returns the level directly rather than through a Result.
        /// </summary>
        AccessType GetNodeAccess(AccessNodeType accessNodeType);

        /// <summary>
        /// C# requires every out parameter to be assigned on return, so access always holds a
        /// value; check the Result before relying on it.
        /// </summary>
        Result TryGetResourceAccess(Guid resourceId, out AccessType access);
        Result TryGetResourceAccess(Guid resourceId, Guid folderId, out AccessType access);
        Result TryGetResourceFolderAccess(Guid folderId, out AccessType access);
        Result TryGetResourceFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access);

        Result TryGetModuleAccess(Guid moduleId, out AccessType access);
        Result TryGetModuleAccess(Guid moduleId, Guid folderId, out AccessType access);
        Result TryGetModuleFolderAccess(Guid folderId, out AccessType access);
        Result TryGetModuleFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access);
        
        Result TryGetProjectAccess(Guid projectId, out AccessType access);
        Result TryGetProjectAccess(Guid projectId, Guid folderId, out AccessType access);
        Result TryGetProjectFolderAccess(Guid folderId, out AccessType access);
        Result TryGetProjectFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access);
        
        Result TryGetRunbookAccess(Guid runbookId, out AccessType access);
        Result TryGetRunbookAccess(Guid runbookId, Guid folderId, out AccessType access);
        Result TryGetRunbookFolderAccess(Guid folderId, out AccessType access);
        Result TryGetRunbookFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access);
        
        Result TryGetTeamAccess(Guid teamId, out AccessType access);
        Result TryGetTeamAccess(Guid teamId, Guid folderId, out AccessType access);
        Result TryGetTeamFolderAccess(Guid folderId, out AccessType access);
        Result TryGetTeamFolderAccess(Guid folderId, Guid parentFolderId, out AccessType access);
        
        /// <summary>
        /// Components below have no folder overloads, only a single id lookup.
        /// </summary>
        Result TryGetAgentAccess(Guid agentId, out AccessType access);
        Result TryGetDispatcherAccess(Guid dispatcherId, out AccessType access);
        Result TryGetConsoleAccess(Guid consoleId, out AccessType access);
    }
}
