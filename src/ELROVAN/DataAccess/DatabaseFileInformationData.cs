/*
 * Plain settings objects for setting up a database. One holds a data file's path, its initial and
 * auto-grow sizes with their unit, and its Oracle tablespace choices. The other holds login
 * credentials and an optional Windows account.
 */
namespace ELROVAN.DataAccess
{
	public class DatabaseFileInformationData
	{
		public string FilePath { get; set; }
		public decimal InitialSize { get; set; }
		public decimal AutoGrowSize { get; set; }
		public DatabaseFileGrowType AutoGrowType { get; set; }

		public DatabaseFileInformationData()
		{
			FilePath = string.Empty;
			AutoGrowType = DatabaseFileGrowType.MB;
			// Tablespace creation defaults to on, so an Oracle setup creates a new tablespace
			// unless a caller clears this flag.
			OracleShouldCreateTablespace = true;
		}

		#region Oracle-specific properties, not used for other database types

		public bool OracleShouldCreateTablespace { get; set; }

		public string OracleNewTablespace { get; set; }

		public string OracleUseTablespace { get; set; }

		#endregion
	}

	public class DatabaseLoginInformation
	{
		#region public properties

		public string UserName { get; set; }
		public System.Security.SecureString Password { get; set; }
		public System.Security.SecureString PasswordConfirm { get; set; }
		public bool UseWindowsAuthentication { get; set; }
		public string WindowsAccount { get; set; }

		#endregion
	}
}
