/*
 * Carries the settings for creating a database: its name, a maximum size tier, data and log file
 * sizing, and login details. The constructor fills in defaults, so a caller only sets what
 * differs.
 */
namespace ELROVAN.DataAccess
{
    public class CreateDbProperties
    {
        public CreateDbProperties()
        {
            this.DatabaseName = string.Empty;
            this.MaxDatabaseSize = MaxDatabaseSize.UpTo1GB;
            this.DatafileInformation = new DatabaseFileInformationData
            {
                InitialSize = 150,
                AutoGrowSize = 50,
                AutoGrowType = DatabaseFileGrowType.MB
            };
            // Log file defaults are half the data file's: 75 initial, growing by 25.
            this.LogfileInformation = new DatabaseFileInformationData
            {
                InitialSize = 75,
                AutoGrowSize = 25,
                AutoGrowType = DatabaseFileGrowType.MB
            };
            this.LoginInformation = new DatabaseLoginInformation();
        }
        public string DatabaseName { get; set; }
        public MaxDatabaseSize MaxDatabaseSize { get; set; }
        public DatabaseFileInformationData DatafileInformation { get; set; }
        public DatabaseFileInformationData LogfileInformation { get; set; }
        public DatabaseLoginInformation LoginInformation { get; set; }
    }
}
