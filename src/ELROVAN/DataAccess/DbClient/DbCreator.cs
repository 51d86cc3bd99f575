using System;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Represents a database schema creator that can be used to create a database for certain database types
    /// </summary>
    public abstract class DbCreator : IDbCreator
    {
        /// <summary>
        /// Creates the database taking into account <paramref name="dbClient"/> information such as <see cref="ELROVAN.DataAccess.DbType"/>
        /// </summary>
        public Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, out IConnectionSettings newConnectionSettings)
        {
            return TryCreateDatabase(dbClient, createDbProperties, (completed, info) => 
                                                {
                                                    return;
                                                     }, out newConnectionSettings);
        }

        /// <summary>
        /// Creates the database taking into account <paramref name="dbClient"/> information such as <see cref="DbType"/>
        /// </summary>
        /// <param name="dbClient">Allows the Database Creator to know the type of database that will be created</param>
        /// <param name="createDbProperties">Contains information of the database that will be created such as neccessary credentials and control members which instructs the DbCreator to create the user and or the database if needed. <see cref="CreateDbProperties"/></param>
        /// <param name="progressCallBack">Allow to notify the caller of the database creation progress</param>
        public Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack, out IConnectionSettings newConnectionSettings)
        {
            newConnectionSettings = null;
            Result elrovan = TryCreateDatabase(dbClient, createDbProperties, progressCallBack);
            if (elrovan)
            {
                newConnectionSettings =  new DbConnectionSettings(dbClient.Server, createDbProperties.DatabaseName,
                                                            createDbProperties.LoginInformation.UserName,
                                                            createDbProperties.LoginInformation.Password,
                                                            dbClient.Type, dbClient.ProtocolEncryption,
                                                            createDbProperties.LoginInformation
                                                                .UseWindowsAuthentication);
            }
            return elrovan;
        }

        /// <summary>
        /// Creates the database taking into account <paramref name="dbClient"/> information such as <see cref="ELROVAN.DataAccess.DbType"/>
        /// </summary>
        /// <param name="dbClient">Allows the Database Creator to know the type of database that will be created</param>
        /// <param name="createDbProperties">Contains information of the database that will be created such as neccessary credentials and control members which instructs the DbCreator to create the user and or the database if needed. <see cref="CreateDbProperties"/></param>
        /// <param name="progressCallBack">Allow to notify the caller of the database creation progress</param>
        protected abstract Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties,
                                                    ReportProgress progressCallBack);
    }
}
