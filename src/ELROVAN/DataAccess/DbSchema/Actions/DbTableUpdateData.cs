using System;
using System.ComponentModel;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
	/// Defines an action that updates a Db table.
	/// </summary>
	public abstract class DbTableUpdateData : DbTableRevision
	{
		/// <summary>
		/// Creates a new action for the given table 
		/// </summary>
		/// <param name="dbLevel">The overall Db schema level corresponding to this update</param>
		/// <param name="tableName">The name of the table that this class updates</param>
		protected DbTableUpdateData(int dbLevel, string tableName)
			: base(dbLevel, tableName)
		{
		}

		/// <summary>
		/// Executes the action that updates the table data
		/// </summary>
		/// <param name="dbClient"></param>
		/// <returns></returns>
		protected abstract Result Execute(IDbClient dbClient);
        
		/// <summary>
		/// Gets the SQL string for the action.
		/// </summary>
		/// <remarks>
		/// This overloaded version always returns string.Empty because the action
		/// is to update table data and is completed in a different method (Execute)
		/// </remarks>
		/// <returns>string.Empty</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected sealed override string GetSqlForDbType(DbType dbType)
		{
			return string.Empty;
		}

		/// <summary>
		/// Try to execute the revision actions.
		/// </summary>
		/// <returns>A Result object indicating success or failure</returns>
		protected override Result TryExecuteImpl(IDbClient dbClient)
		{
			Result tryResult;

			try
			{
				tryResult = Execute(dbClient);
			}
			catch (Exception e)
			{
				tryResult = new FailedResult(e);

				ExceptionHandler.HandleException(e);
			}

			return tryResult;
		}
	}
}
