/*
 * Represents a team member known only by a Guid. It is never a team, never licensed, always
 * offline and never has members. Every query succeeds with a record count of 0, whether or not a
 * database client is passed. The display name comes from two fixed ids, or else from the Guid
 * text.
 */
using System;
using ELROVAN.AutomationManager.Common.Helpers;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.Common;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    public class SpecialAgent : ITeamMember
    {
        #region Constructors
        /// <summary>
        /// Two constants get fixed names. Any other id uses the Guid's default string form as its
        /// name, for example 32 hex digits split by hyphens.
        /// </summary>
        public SpecialAgent(Guid id)
        {
            _id = id;

            if (_id.Equals(Constants.AAAGuid))
            {
                _name = "Active Automation Administrator";
            }
            else if (_id.Equals(Constants.ZeroGuid))
            {
                _name = "Active Automation Manager";
            }
            else
            {
                _name = _id.ToString();
            }
        }
        #endregion			

        #region Implementation of ITeamMember

        public Guid MemberID
        {
            get { return _id; }
        }

        public bool IsTeam => false;

        public bool IsLicensed => false;

        public Result TryCheckIsOnline(out bool isOnline)
        {
            isOnline = false;
            // State is not looked up; the member reports offline with a count of 0.
            return new DataOKResult(0);
        }

        public Result TryCheckIsOnline(IDbClient dbClient, out bool isOnline)
        {
            isOnline = false;
            return new DataOKResult(0);
        }

        public Result TryGetState(out ClientStateType state)
        {
            state = ClientStateType.Offline;
            return new DataOKResult(0);
        }

        public Result TryGetState(IDbClient dbClient, out ClientStateType state)
        {
            state = ClientStateType.Offline;
            return new DataOKResult(0);
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public Result TryGetMembers(out MemberList members)
        {
            // A new empty list is created on each call, so the reported count is always 0.
            members = new MemberList();
            return new DataOKResult(members.Count);
        }

        public Result TryGetMembers(IDbClient dbClient, out MemberList members)
        {
            members = new MemberList();
            return new DataOKResult(members.Count);
        }
        #endregion

        #region Variables & Properties

        private readonly string _name = string.Empty;
        private readonly Guid _id;
        #endregion
    }
}
