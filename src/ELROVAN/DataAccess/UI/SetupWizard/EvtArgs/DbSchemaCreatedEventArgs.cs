/*
 * Event arguments that pass a database client, fixed at construction, to event handlers.
 */
using System;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.DataAccess.UI.SetupWizard.EvtArgs
{
    public class DbSchemaCreatedEventArgs : EventArgs
    {
        public IDbClient DbClient
        {
            get
            {
                return _dbClient;
            }
        }

        public DbSchemaCreatedEventArgs(IDbClient dbClient)
        {
            this._dbClient = dbClient;
        }

        /// <summary>
        /// Set only by the constructor; a null client is stored and returned unchanged.
        /// </summary>
        private readonly IDbClient _dbClient;
    }
}
