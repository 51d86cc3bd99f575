/*
 * Connection settings that add a RequireDatabaseName flag, set to true by every constructor and
 * passed to the inherited Validate check whenever IsValid is read.
 */
using System.Security;

namespace ELROVAN.DataAccess.UI
{
	internal class UserSelectedConnectionSettings : LoggingConnectionSettings
	{
		public bool RequireDatabaseName { get; set; }

		public UserSelectedConnectionSettings(string server, string databaseName, string userName, SecureString password, DbType databaseType, bool protocolEncryption) 
			: base(server, databaseName, userName, password, databaseType, protocolEncryption)
		{
			RequireDatabaseName = true;
		}

		public UserSelectedConnectionSettings(string server, string databaseName, DbType databaseType, bool protocolEncryption) 
			: base(server, databaseName, databaseType, protocolEncryption)
		{
			RequireDatabaseName = true;
		}

		private UserSelectedConnectionSettings(string server, string databaseName, string userName, SecureString password, DbType databaseType, bool protocolEncryption, bool useWindowsAuthentication) 
			: base(server, databaseName, userName, password, databaseType, protocolEncryption, useWindowsAuthentication)
		{
			RequireDatabaseName = true;
		}

		/// <summary>
		/// Goes through the private constructor so UseWindowsAuthentication is carried over as
		/// well, then copies RequireDatabaseName, which that constructor would otherwise reset to
		/// true.
		/// </summary>
		protected override IConnectionSettings CloneInternal()
		{
			return new UserSelectedConnectionSettings(Server, DatabaseName, UserName, Password, DatabaseType, ProtocolEncryption, UseWindowsAuthentication)
			{
				RequireDatabaseName = RequireDatabaseName
			};
		}

		public override bool IsValid
		{
			// Evaluated on each read, so changing RequireDatabaseName after construction changes
			// the result.
			get { return Validate(RequireDatabaseName); }
		}
	}
}
