namespace ELROVAN.DataAccess.UI.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ELROVAN.DataAccess.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        internal static string CreateButtonText
        {
            get
            {
                return ResourceManager.GetString("CreateButtonText", resourceCulture);
            }
        }
        
        internal static string DatabaseAlreadyExists
        {
            get
            {
                return ResourceManager.GetString("DatabaseAlreadyExists", resourceCulture);
            }
        }
        
        internal static string DatabaseConfiguration
        {
            get
            {
                return ResourceManager.GetString("DatabaseConfiguration", resourceCulture);
            }
        }
        
        internal static string DatabaseCreation
        {
            get
            {
                return ResourceManager.GetString("DatabaseCreation", resourceCulture);
            }
        }
        
        internal static string DatabaseShouldExist
        {
            get
            {
                return ResourceManager.GetString("DatabaseShouldExist", resourceCulture);
            }
        }
        
        internal static string DBServerConnectError
        {
            get
            {
                return ResourceManager.GetString("DBServerConnectError", resourceCulture);
            }
        }
        
        internal static string Disabled
        {
            get
            {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        internal static string Enabled
        {
            get
            {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        internal static string ErrorDuringDatabaseNameValidation
        {
            get
            {
                return ResourceManager.GetString("ErrorDuringDatabaseNameValidation", resourceCulture);
            }
        }
        
        internal static string ErrorDuringLoginNameValidation
        {
            get
            {
                return ResourceManager.GetString("ErrorDuringLoginNameValidation", resourceCulture);
            }
        }

        internal static string Finished
        {
            get
            {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        internal static string FinishedWithErrors
        {
            get
            {
                return ResourceManager.GetString("FinishedWithErrors", resourceCulture);
            }
        }
        
        internal static string LoginAlreadyExistsError
        {
            get
            {
                return ResourceManager.GetString("LoginAlreadyExistsError", resourceCulture);
            }
        }
        
        internal static string No
        {
            get
            {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoDatabaseNameSpecified
        {
            get
            {
                return ResourceManager.GetString("NoDatabaseNameSpecified", resourceCulture);
            }
        }
        
        internal static string NoDatabaseServerSpecified
        {
            get
            {
                return ResourceManager.GetString("NoDatabaseServerSpecified", resourceCulture);
            }
        }
        
        internal static string NoLocalDataFileIsProvided
        {
            get
            {
                return ResourceManager.GetString("NoLocalDataFileIsProvided", resourceCulture);
            }
        }
        
        internal static string NoLocalTransactionLogFileIsProvided
        {
            get
            {
                return ResourceManager.GetString("NoLocalTransactionLogFileIsProvided", resourceCulture);
            }
        }
        
        internal static string NoLoginAccountSpecified
        {
            get
            {
                return ResourceManager.GetString("NoLoginAccountSpecified", resourceCulture);
            }
        }
        
        internal static string NoOracleTablespaceSpecified
        {
            get
            {
                return ResourceManager.GetString("NoOracleTablespaceSpecified", resourceCulture);
            }
        }
        
        internal static string NotApplicable
        {
            get
            {
                return ResourceManager.GetString("NotApplicable", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap opts_32x32
        {
            get
            {
                object obj = ResourceManager.GetObject("opts_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PasswordsDoNotMatch
        {
            get
            {
                return ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyANonEmptyPassword
        {
            get
            {
                return ResourceManager.GetString("PleaseSpecifyANonEmptyPassword", resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyANonEmptyUsername
        {
            get
            {
                return ResourceManager.GetString("PleaseSpecifyANonEmptyUsername", resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyAValidGroupName
        {
            get
            {
                return ResourceManager.GetString("PleaseSpecifyAValidGroupName", resourceCulture);
            }
        }
        
        internal static string Yes
        {
            get
            {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        internal static string SetupSummary
        {
            get
            {
                return ResourceManager.GetString("SetupSummary", resourceCulture);
            }
        }
        
        internal static string DBType
        {
            get
            {
                return ResourceManager.GetString("DBType", resourceCulture);
            }
        }
        
        internal static string DatabaseName
        {
            get
            {
                return ResourceManager.GetString("DatabaseName", resourceCulture);
            }
        }
        
        internal static string Encryption
        {
            get
            {
                return ResourceManager.GetString("Encryption", resourceCulture);
            }
        }
        
        internal static string TransactionLog
        {
            get
            {
                return ResourceManager.GetString("TransactionLog", resourceCulture);
            }
        }
        
        internal static string DatabaseFile
        {
            get
            {
                return ResourceManager.GetString("DatabaseFile", resourceCulture);
            }
        }
        
        internal static string dbDatabaseFile
        {
            get
            {
                return ResourceManager.GetString("dbDatabaseFile", resourceCulture);
            }
        }
        
        internal static string InitialSize
        {
            get
            {
                return ResourceManager.GetString("InitialSize", resourceCulture);
            }
        }
        
        internal static string AutoGrowthSize
        {
            get
            {
                return ResourceManager.GetString("AutoGrowthSize", resourceCulture);
            }
        }
        
        internal static string lblKB
        {
            get
            {
                return ResourceManager.GetString("lblKB", resourceCulture);
            }
        }
        
        internal static string lblMB
        {
            get
            {
                return ResourceManager.GetString("lblMB", resourceCulture);
            }
        }
        
        internal static string MaxDatabaseSize
        {
            get
            {
                return ResourceManager.GetString("MaxDatabaseSize", resourceCulture);
            }
        }
        
        internal static string UpTo1GB
        {
            get
            {
                return ResourceManager.GetString("UpTo1GB", resourceCulture);
            }
        }
        
        internal static string UpTo10GB
        {
            get
            {
                return ResourceManager.GetString("UpTo10GB", resourceCulture);
            }
        }
        
        internal static string DataAccessLoginInformation
        {
            get
            {
                return ResourceManager.GetString("DataAccessLoginInformation", resourceCulture);
            }
        }
        
        internal static string DataAccessUsesIntegratedSecurityAuthenticationNoUsername
        {
            get
            {
                return ResourceManager.GetString("DataAccessUsesIntegratedSecurityAuthenticationNoUsername", resourceCulture);
            }
        }
        
        internal static string DataAccessLoggedByUser
        {
            get
            {
                return ResourceManager.GetString("DataAccessLoggedByUser", resourceCulture);
            }
        }
        
        internal static string DataAccessLoggedPassword
        {
            get
            {
                return ResourceManager.GetString("DataAccessLoggedPassword", resourceCulture);
            }
        }
    }
}
