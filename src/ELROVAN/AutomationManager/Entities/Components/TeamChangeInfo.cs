/*
 * Wraps the settings guid of a team change.
 */
using System;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class TeamChangeInfo
    {
        /// <summary>
        /// Empty is one shared instance whose guid is Guid.Empty, created once when the class is
        /// first used. Its guid cannot be changed afterwards because the setter is private.
        /// </summary>
        private static readonly TeamChangeInfo _empty = new TeamChangeInfo(Guid.Empty);
        public static TeamChangeInfo Empty
        {
            get
            {
                return _empty;
            }
        }

        public Guid SettingsGuid
        {
            get;
            private set;
        }

        public TeamChangeInfo(Guid settingsGuid)
        {
            SettingsGuid = settingsGuid;
        }
    }
}
