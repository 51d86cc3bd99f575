/*
 * Holds the settings of one team, built on ClientProperties and linked to the global properties
 * passed to the base constructor. An instance is created either empty, with an empty team id, or
 * from a loaded PropertiesEntity whose OwnerID becomes the team id. TryLoad queries the team data
 * access layer and builds an instance only when the query reports affected records. Otherwise the
 * out value stays null, and the caller must check it or the returned Result.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class TeamProperties : ClientProperties
    {
        private Guid TeamID
        {
            get;
            set;
        }

        public override PropertyOriginType SettingOrigin
        {
            get
            {
                // The read strategies use this origin, so values read through this object are
                // tagged as team-level.
                return PropertyOriginType.TEAM_SETTING;
            }
        }

        public TeamProperties(GlobalProperties globalProperties)
            : base(globalProperties)
        {
            TeamID = Guid.Empty;
        }

        public TeamProperties(GlobalProperties globalProperties, Entities.Components.PropertiesEntity data)
            : base(globalProperties)
        {
            TeamID = data.OwnerID;
            Load(data);
        }

        public static Result TryLoad(IDbClient dbClient, Guid teamID, GlobalProperties globalProperties,
            out TeamProperties teamProperties)
        {
            teamProperties = null;
            Entities.Components.PropertiesEntity entitySettings;
            Result databaseResult = TeamDataAccess.TryGetTeamProperties(dbClient, teamID, out entitySettings);

            // If no records are affected, no instance is built even when the query itself
            // succeeded.
            if (databaseResult.HasRecordsAffected)
            {
                teamProperties = new TeamProperties(globalProperties, entitySettings);
            }

            return databaseResult;
        }
    }
}
