/*
 * Moves tasklet rows between the customActionTasklets table and the tasklet entity types. The read
 * methods build a SELECT, run it through the IDbClient, map each row and close the reader. The
 * save methods check whether an identifier exists and then run an UPDATE or an INSERT, both filled
 * by one shared parameter builder. Every query and save adds the addOnGUID, helpFileGUID and
 * helpFileContextID columns only when the database level supports add-ons, and that answer is
 * cached in static fields shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DbType = System.Data.DbType;
using System.Linq;
using System.Xml;

using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using GalvoMex.Log;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.ZLib;

namespace ELROVAN.AutomationManager.DataAccess.Tasklets
{
	/// <summary>
	/// This class handles tasklets in the database
	/// </summary>
	public class TaskletsDataAccess
	{
		#region Fields
		/// <summary>
		/// Set only after a check reports add-on support, so a negative answer is never cached.
		/// </summary>
		static bool _dbLevelChecked;
		static bool _dbSupportsAddOns;
		#endregion

		#region Private Static Methods
		/// <summary>
		/// Reports whether the add-on columns may be used in SQL, asking AddOnHelper until a check
		/// succeeds and then reusing the cached flag.
		/// </summary>
		static bool DBSupportsAddOns()
		{
			if(!_dbLevelChecked)
			{
				bool supportsAddOns;
				
				Result result = AddOnHelper.CheckCurrentDBLevel(out supportsAddOns);
				
				// Returning without setting _dbLevelChecked means the next call checks the
				// database level again.
				if(!supportsAddOns)
					return false;
				
				_dbLevelChecked = true;
				_dbSupportsAddOns = AddOnHelper.DBSupportsAddOns;
			}
			
			return _dbSupportsAddOns;
		}
		#endregion
		
		#region Public Static Methods
		/// <summary>
		/// Filters the full extract list down to rows whose flags include TaskFlags.ELROVANTasklet;
		/// on failure the out list stays null.
		/// </summary>
		public static Result TryGetELROVANTaskletExtracts(IDbClient dbClient, bool enabledOnly, out List<TaskletExtract> tasklets)
		{
			tasklets = null;
			
			List<TaskletExtract> taskletExtracts;
			Result			result = TryGetTaskletExtracts(dbClient, enabledOnly, out taskletExtracts);
			
			if(result)
				tasklets = taskletExtracts.Where(t => t.Flags.HasFlag(TaskFlags.ELROVANTasklet)).ToList();
			
			return result;
		}
		
		/// <summary>
		/// Reads lightweight tasklet rows without settings, metadata or content blobs; on failure
		/// the out list is empty rather than null.
		/// </summary>
		public static Result TryGetTaskletExtracts(IDbClient dbClient, bool enabledOnly, out List<TaskletExtract> taskletExtracts)
		{
			taskletExtracts = new List<TaskletExtract>();
			
			const string cmdText = "SELECT " +
					"identifier,name,verb,category," +
					"subject,version,description,lastModifiedOn," +
					"minimumAutoUpgradableVersion,flags,licenseIconData," +
					"licenseIconKey,icon16Key,icon16Width,icon32Key,icon32Width," +
					"enabled, verborder";
			
			string cmd =$"{cmdText} FROM customActionTasklets";
			
			// The add-on columns are spliced in before FROM so ExtractFromReader can read them
			// under the same DBSupportsAddOns condition.
			if(DBSupportsAddOns())
				cmd =$"{cmdText},addOnGUID,helpFileGUID,helpFileContextID FROM customActionTasklets";
			
			IDataReader reader;
			Result result;
			
			using(IDbCommand command = dbClient.GetCommand())
			{
				if(enabledOnly)
				{
					// The WHERE clause is appended after the column list is settled, so it follows
					// whichever FROM form was chosen.
					cmd +=$" WHERE enabled = @enabled";
					command.AddParameterWithValue("@enabled", true);
				}
				
				command.CommandText = cmd;
				result = dbClient.TryExecuteReader(command, out reader, true);
			}
			
			if(!result)
				return result;
			
			while(reader.Read())
			{
				TaskletExtract tasklet = ExtractFromReader(reader);
				taskletExtracts.Add(tasklet);
			}
			
			dbClient.CloseReader(ref reader);
			
			return Result.OKResult;
		}
		
		/// <summary>
		/// Maps one current reader row to a TaskletExtract; the caller must already have advanced
		/// the reader with Read().
		/// </summary>
		static TaskletExtract ExtractFromReader(IDataReader reader)
		{
			TaskletExtract tasklet = new TaskletExtract();
			
			tasklet.Identifier	= reader.GetGuid("identifier");
			tasklet.Name		= reader.GetString("name");
			tasklet.ActionInfo.Verb		= reader.GetString("verb");
			tasklet.ActionInfo.Category	= reader.GetString("category");
			tasklet.ActionInfo.Subject	= reader.GetString("subject");
			tasklet.Version.Version		= reader.GetInt("version");
			tasklet.Version.LastModifiedOn	= reader.GetDateTime("lastModifiedOn");
			tasklet.Version.MinimumAutoUpgradableVersion	= reader.GetInt("minimumAutoUpgradableVersion");
			
			tasklet.Description	= reader.GetString("description");
			tasklet.Flags		= reader.GetIntAsEnum<TaskFlags>("flags");
			
			string	IconData		= reader.GetString("icon16Key");
			// The licenseIconKey column holds the Icon16.HasIconData flag written by
			// AddTaskletSQLSaveParameters, so it becomes the deferred flag for the 16-pixel icon.
			bool	IconDataDeferred	= reader.GetBoolean("licenseIconKey");
			tasklet.Icon16 = new TaskletExtractIcon(IconData,IconDataDeferred);

			string	Icon32Data		= reader.GetString("icon32Key");
			// Likewise icon32Width holds Icon32.HasIconData, so it serves as the deferred flag for
			// the 32-pixel icon.
			bool	Icon32DataDeferred	= reader.GetBoolean("icon32Width");
			tasklet.Icon32 = new TaskletExtractIcon(Icon32Data,Icon32DataDeferred);
			
			tasklet.Enabled	= reader.GetBoolean("enabled");
			tasklet.ActionInfo.VerbOrder	= reader.GetInt("verborder");

			// These columns are only selected when add-ons are supported, so reading them under
			// any other condition would fail on a missing column.
			if(DBSupportsAddOns())
			{
				tasklet.AddOnGUID			= reader.GetGuid("addOnGUID");
				tasklet.HelpFileGUID		= reader.GetGuid("helpFileGUID");
				tasklet.HelpFileContextId	= reader.GetLong("helpFileContextID");
			}

			return tasklet;
		}
		
		/// <summary>
		/// Looks up one extract by identifier; a missing row still returns the successful result
		/// with taskletExtract left null.
		/// </summary>
		public static Result TryGetTaskletExtract(IDbClient dbClient, Guid taskletIdentifier, out TaskletExtract taskletExtract)
		{
			string	cmdText = "SELECT " +
					"identifier,name,verb,category,subject,version," +
					"description,lastModifiedOn,minimumAutoUpgradableVersion,flags," +
					"licenseIconData,licenseIconKey,icon16Key,icon16Width,"+
					"icon32Key,icon32Width,enabled, verborder";

			string cmd =$"{cmdText} FROM customActionTasklets where identifier = @identifier";
			
			if(DBSupportsAddOns())
				cmd =$"{cmdText},addOnGUID,helpFileGUID,helpFileContextID FROM customActionTasklets where identifier = @identifier";
			
			IDataReader reader;
			Result result;

			taskletExtract = null;
			
			using(IDbCommand command = dbClient.GetCommand())
			{
				command.CommandText = cmd;
				
				command.AddParameterWithValue("@identifier", taskletIdentifier);
				result = dbClient.TryExecuteReader(command, out reader, true);
			}
			
			if(!result)
				return result;
				
			// Only the first matching row is mapped.
			if(reader.Read())
				taskletExtract = ExtractFromReader(reader);
			
			dbClient.CloseReader(ref reader);

			return result;
		}
		
		/// <summary>
		/// Loads complete tasklets, including icon bytes, decompressed settings, metadata and the
		/// encoded action content.
		/// </summary>
		public static Result TryGetTaskletEntities(IDbClient dbClient, bool enabledOnly, out List<TaskletEntity> tasklets)
		{
			tasklets = new List<TaskletEntity>();

			const string	cmdText = "SELECT identifier,name,verb,category,subject,version,description,"+
									  "lastModifiedOn,minimumAutoUpgradableVersion,flags,licenseIconData,"+
									  "licenseIconKey,icon16Key,icon16Width,icon32Key,icon32Width,settingsXML,settingsBig,lastModifiedOn,enabled,verborder," +
									  "actionXML,icon16,icon32 FROM customActionTasklets";

			string	cmd = cmdText;
			
			if(DBSupportsAddOns())
				cmd = cmdText.Replace(" FROM customActionTasklets", ",addOnGUID,helpFileGUID,helpFileContextID FROM customActionTasklets");
				
			IDataReader reader;
			Result result;

			using(IDbCommand cmdGetTasklets = dbClient.GetCommand())
			{
				if(enabledOnly)
				{
					cmd =$"{cmd} WHERE enabled = @enabled";
					cmdGetTasklets.AddParameterWithValue("@enabled", true);
				}
				
				cmdGetTasklets.CommandText = cmd;
				result = dbClient.TryExecuteReader(cmdGetTasklets, out reader, true);
			}
				
			if(!result)
				return result;

			while(reader.Read())
			{
				bool	enabled = reader.GetBoolean("enabled");
				
				// Rows that are not enabled are skipped whenever enabledOnly is set.
				if(enabledOnly && !enabled) continue;
				
				TaskletEntity tasklet = new TaskletEntity();

				tasklet.Enabled			= enabled;
				tasklet.Identifier		= reader.GetGuid("identifier");
				tasklet.Name			= reader.GetString("name");
				tasklet.ActionInfo.Verb		= reader.GetString("verb");
				tasklet.ActionInfo.Category	= reader.GetString("category");
				tasklet.ActionInfo.Subject	= reader.GetString("subject");
				tasklet.ActionInfo.VerbOrder	= reader.GetInt("verborder");
				tasklet.Version.Version		= reader.GetInt("version");
				tasklet.Version.LastModifiedOn	= reader.GetDateTime("lastModifiedOn");
				tasklet.Version.MinimumAutoUpgradableVersion	= reader.GetInt("minimumAutoUpgradableVersion");
				
				tasklet.Description	= reader.GetString("description");
				tasklet.Flags		= reader.GetIntAsEnum<TaskFlags>("flags");
				
				// The 16-pixel icon bytes are stored in licenseIconData and the 32-pixel bytes in
				// icon32, mirroring the save parameters.
				tasklet.Icon16.IconData = reader.GetBytes("licenseIconData");
				tasklet.Icon16.Key = reader.GetString("icon16Key");
				
				tasklet.Icon32.IconData = reader.GetBytes("icon32");
				tasklet.Icon32.Key = reader.GetString("icon32Key");

				// settingsXML holds compressed UTF-16 bytes, the reverse of what
				// AddTaskletSQLSaveParameters writes for @settingsXML.
				byte[]	Settings	= reader.GetBytes("settingsXML").Uncompress();
				tasklet.Settings	= XmlOperations.CreateDocument(System.Text.Encoding.Unicode.GetString(Settings));
				
				byte[]	data = reader.GetBytes("settingsBig").Uncompress();
				
				string	xml = System.Text.Encoding.Unicode.GetString(data);
				
				XmlDocument	doc = XmlOperations.CreateDocument(xml);
				
				// Metadata is loaded only when the decompressed settingsBig text yields a
				// document; otherwise the entity keeps its default metadata.
				if(doc != null)
					tasklet.Metadata.FromXml(doc.DocumentElement);
				
				byte[]	value = reader.GetBytes("actionXML");
				tasklet.EncodedContent = value;
				
				if(DBSupportsAddOns())
				{
					tasklet.AddOnGUID			= reader.GetGuid("addOnGUID");
					tasklet.HelpFileGUID		= reader.GetGuid("helpFileGUID");
					tasklet.HelpFileContextId	= reader.GetLong("helpFileContextID");
				}

				tasklets.Add(tasklet);
			}

			dbClient.CloseReader(ref reader);

			return Result.OKResult;
		}
		
		/// <summary>
		/// Saves tasklets in sequence and stops at the first failure, returning that result;
		/// tasklets saved before it are not undone here.
		/// </summary>
		public static Result TrySaveTasklets(IDbClient dbClient, IEnumerable<TaskletEntity> tasklets)
		{
			Result	result;
			
			foreach(TaskletEntity tasklet in tasklets)
			{
				result = TrySaveTasklet(dbClient, tasklet);
				
				if(!result)
					return result;
			}
				
			return Result.OKResult;
		}

		/// <summary>
		/// Upserts one tasklet in two steps: an existence query by identifier, then an UPDATE or an
		/// INSERT that reuses the same parameter set.
		/// </summary>
		public static Result TrySaveTasklet(IDbClient dbClient, TaskletEntity tasklet)
		{
			Result	result;
			bool	exists;
			
			result = TryTaskletExists(dbClient, tasklet.Identifier, out exists);

			if(!result)
				return result;
			
			return exists ? TryUpdateTasklet(dbClient, tasklet) : TryInsertTasklet(dbClient, tasklet);
		}
		
		/// <summary>
		/// Sets exists when at least one row matches the identifier; on a failed query exists stays
		/// false and the failure is returned.
		/// </summary>
		public static Result TryTaskletExists(IDbClient dbClient, Guid taskletIdentifier, out bool exists)
		{
			const string	cmdText = "SELECT 1 FROM customActionTasklets WHERE identifier = @identifier";

			exists = false;

			IDataReader	reader;
			Result		result;

			using(IDbCommand cmd = dbClient.GetCommand())
			{
				cmd.CommandText = cmdText;
				cmd.AddParameterWithValue("@identifier", taskletIdentifier);
				result = dbClient.TryExecuteReader(cmd, out reader, true);
			}

			if(!result)
				return result;

			if(reader.Read())
				exists = true;
			
			dbClient.CloseReader(ref reader);
			
			return result;
		}
		
		/// <summary>
		/// Deletes by identifier and returns the execute result directly; the command is disposed
		/// when the using block exits.
		/// </summary>
		public static Result TryDeleteTasklet(IDbClient dbClient, Guid taskletIdentifier)
		{
			using(IDbCommand cmd = dbClient.GetCommand())
			{
				cmd.CommandText = "DELETE FROM customActionTasklets WHERE identifier = @identifier";
				cmd.AddParameterWithValue("@identifier", taskletIdentifier);
				return dbClient.TryExecute(cmd, true);
			}
		}
		
		/// <summary>
		/// Builds the column list and VALUES list in parallel so the add-on entries are appended to
		/// both before the closing parentheses.
		/// </summary>
		static Result TryInsertTasklet(IDbClient dbClient, TaskletEntity tasklet)
		{
			string	cmd = "INSERT INTO customActionTasklets"+
						"(name,verborder,verb,flags,description,category,subject,lastModifiedOn,version,"+
						"minimumAutoUpgradableVersion,icon32Width,enabled,"+
						"licenseIconKey,licenseIconData,icon16Key,icon32Key,settingsXML,settingsBig,identifier,actionXML,icon32";
			
			string	values = " values"+
						"(@name,@verborder,@verb,@flags,@description,@category,@subject,@lastModifiedOn,@version,"+
						"@minimumAutoUpgradableVersion,@icon32Width,@enabled,"+
						"@licenseIconKey,@licenseIconData,@icon16Key,@icon32Key,@settingsXML,@settingsBig,@identifier,@actionXML,@icon32";
			
			if(DBSupportsAddOns())
			{
				cmd += ",addOnGUID,helpFileGUID,helpFileContextID";
				// The parameter is named @helpFileContext although the column is
				// helpFileContextID; AddTaskletSQLSaveParameters and the UPDATE text use the same
				// name.
				values += ",@addOnGUID,@helpFileGUID,@helpFileContext";
			}
			
			cmd += ")";
			values += ")";
			
			string	cmdText = cmd + values;
		
			using(IDbCommand command = dbClient.GetCommand())
			{
				command.CommandText = cmdText;
			
				AddTaskletSQLSaveParameters(tasklet, command);
			
				return dbClient.TryExecute(command, true);
			}
		}
		
		/// <summary>
		/// Adds every named parameter used by both the INSERT and the UPDATE text, so a column
		/// added to one statement needs its parameter here as well.
		/// </summary>
		static void AddTaskletSQLSaveParameters(TaskletEntity tasklet, IDbCommand cmd)
		{
			cmd.AddParameterWithValue("@name", tasklet.Name);
			cmd.AddParameterWithValue("@verborder", tasklet.ActionInfo.VerbOrder);
			cmd.AddParameterWithValue("@verb", tasklet.ActionInfo.Verb);
			cmd.AddParameterWithValue("@flags", (int)tasklet.Flags);
			cmd.AddParameterWithValue("@description", tasklet.Description);
			cmd.AddParameterWithValue("@category", tasklet.ActionInfo.Category);
			cmd.AddParameterWithValue("@subject", tasklet.ActionInfo.Subject);
			// licenseIconKey and icon32Width store the HasIconData flags, which ExtractFromReader
			// reads back as the deferred flags.
			cmd.AddParameterWithValue("@licenseIconKey", tasklet.Icon16.HasIconData);

			// A null icon is sent as a typed binary DBNull so the provider still knows the
			// parameter type.
			if(tasklet.Icon16.IconData != null)
				cmd.AddParameterWithValue("@licenseIconData", tasklet.Icon16.IconData);
			else
				cmd.AddParameterWithValue("@licenseIconData", DbType.Binary, DBNull.Value);
				
			cmd.AddParameterWithValue("@icon16Key", tasklet.Icon16.Key);
			cmd.AddParameterWithValue("@icon32Key", tasklet.Icon32.Key);
						
			cmd.AddParameterWithValue("@lastModifiedOn", tasklet.Version.LastModifiedOn);
			cmd.AddParameterWithValue("@version", tasklet.Version.Version);
			cmd.AddParameterWithValue("@minimumAutoUpgradableVersion", tasklet.Version.MinimumAutoUpgradableVersion);
			cmd.AddParameterWithValue("@enabled", tasklet.Enabled);
			
			cmd.AddParameterWithValue("@icon32Width", tasklet.Icon32.HasIconData);
			
			if(tasklet.Icon32.IconData != null)
				cmd.AddParameterWithValue("@icon32", tasklet.Icon32.IconData);
			else
				cmd.AddParameterWithValue("@icon32", DbType.Binary, DBNull.Value);
			
			cmd.AddParameterWithValue("@settingsXML", System.Text.Encoding.Unicode.GetBytes(tasklet.Settings.OuterXml).Compress());

			// Metadata is serialized under a fresh UTF-16 root named Task, then encoded as UTF-16
			// bytes and compressed for settingsBig, which TryGetTaskletEntities decodes the same
			// way.
			var	doc = XmlOperations.CreateDocument("<Task/>", XmlEncodingType.UTF_16);
			
			tasklet.Metadata.ToXml(doc.DocumentElement);
			
			cmd.AddParameterWithValue("@actionXML", tasklet.EncodedContent);
			
			cmd.AddParameterWithValue("@settingsBig", System.Text.Encoding.Unicode.GetBytes(doc.OuterXml).Compress());
			
			// These parameters must exist exactly when the INSERT and UPDATE texts include the
			// add-on columns, so both sides test DBSupportsAddOns.
			if(DBSupportsAddOns())
			{
				cmd.AddParameterWithValue("@addOnGUID", tasklet.AddOnGUID);
					
				// An invalid help file GUID is stored as NULL with a context of 0, so no context
				// id is saved without a help file.
				if(tasklet.HelpFileGUID.IsValid())
				{
					cmd.AddParameterWithValue("@helpFileGUID", tasklet.HelpFileGUID);
					cmd.AddParameterWithValue("@helpFileContext", tasklet.HelpFileContextId);
				}
				else
				{
					cmd.AddParameterWithValue("@helpFileGUID", DBNull.Value);
					cmd.AddParameterWithValue("@helpFileContext", 0);
				}
			}
			
			// The identifier is the WHERE key for UPDATE and the inserted key for INSERT.
			cmd.AddParameterWithValue("@identifier", tasklet.Identifier);
		}
		
		/// <summary>
		/// Rewrites every stored column of the row matching tasklet.Identifier, using the same
		/// parameters as the insert.
		/// </summary>
		static Result TryUpdateTasklet(IDbClient dbClient, TaskletEntity tasklet)
		{
			string	cmd = "update customActionTasklets set name=@name,verborder=@verborder,verb=@verb,"+
				"flags=@flags,description=@description,category=@category,subject=@subject,"+
				"lastModifiedOn=@lastModifiedOn,version=@version,minimumAutoUpgradableVersion=@minimumAutoUpgradableVersion,"+
				"icon32Width=@icon32Width,enabled=@enabled,";
				
			// The add-on assignments sit in the middle of the SET list, and each fragment ends
			// with a comma so the next one can follow it.
			if(DBSupportsAddOns())
				cmd = $"{cmd}addOnGUID=@addOnGUID,helpFileGUID=@helpFileGUID,helpFileContextID=@helpFileContext,";
				
			cmd = $"{cmd}licenseIconKey=@licenseIconKey,licenseIconData=@licenseIconData,icon16Key=@icon16Key,icon32Key=@icon32Key,settingsXML=@settingsXML,"+
				"settingsBig=@settingsBig,actionXML=@actionXML,icon32=@icon32"+
				" where identifier = @identifier";
				
			using(IDbCommand cmdInsert = dbClient.GetCommand())
			{
				cmdInsert.CommandText = cmd;
				
				AddTaskletSQLSaveParameters(tasklet, cmdInsert);
				
				return dbClient.TryExecute(cmdInsert, true);
			}
		}
		#endregion
	}
}
