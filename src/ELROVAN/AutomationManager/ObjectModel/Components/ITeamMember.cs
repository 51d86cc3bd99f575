/*
 * A team member, possibly a team itself as IsTeam reports, exposing name, description and license
 * flag. Online and state checks need a database client and return a Result; member lists can be
 * fetched with or without one.
 */
using System;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public interface ITeamMember
    {
        Guid MemberID { get; }

        string Name { get;}
        
        string Description { get;}

        bool IsTeam { get;}

        bool IsLicensed { get;}
        
        Result TryCheckIsOnline(IDbClient dbClient, out bool isOnline);
        
        Result TryGetState(IDbClient dbClient, out ClientStateType state);

        Result TryGetMembers(out MemberList members);
        Result TryGetMembers(IDbClient dbClient, out MemberList members);
    }
}
