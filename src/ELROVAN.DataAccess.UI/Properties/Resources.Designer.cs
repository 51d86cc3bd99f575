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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(it.aoj(113286), typeof(Resources).Assembly);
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
                return ResourceManager.GetString(it.aoj(113313), resourceCulture);
            }
        }
        
        internal static string DatabaseAlreadyExists
        {
            get
            {
                return ResourceManager.GetString(it.aoj(113374), resourceCulture);
            }
        }
        
        internal static string DatabaseConfiguration
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15180), resourceCulture);
            }
        }
        
        internal static string DatabaseCreation
        {
            get
            {
                return ResourceManager.GetString(it.aoj(113352), resourceCulture);
            }
        }
        
        internal static string DatabaseShouldExist
        {
            get
            {
                return ResourceManager.GetString(it.aoj(113401), resourceCulture);
            }
        }
        
        internal static string DBServerConnectError
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111893), resourceCulture);
            }
        }
        
        internal static string Disabled
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15263), resourceCulture);
            }
        }
        
        internal static string Enabled
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15236), resourceCulture);
            }
        }
        
        internal static string ErrorDuringDatabaseNameValidation
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111886), resourceCulture);
            }
        }
        
        internal static string ErrorDuringLoginNameValidation
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111916), resourceCulture);
            }
        }

        internal static string Finished
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111951), resourceCulture);
            }
        }
        
        internal static string FinishedWithErrors
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111988), resourceCulture);
            }
        }
        
        internal static string LoginAlreadyExistsError
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111971), resourceCulture);
            }
        }
        
        internal static string No
        {
            get
            {
                return ResourceManager.GetString(it.aoj(112027), resourceCulture);
            }
        }
        
        internal static string NoDatabaseNameSpecified
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15286), resourceCulture);
            }
        }
        
        internal static string NoDatabaseServerSpecified
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15278), resourceCulture);
            }
        }
        
        internal static string NoLocalDataFileIsProvided
        {
            get
            {
                return ResourceManager.GetString(it.aoj(112006), resourceCulture);
            }
        }
        
        internal static string NoLocalTransactionLogFileIsProvided
        {
            get
            {
                return ResourceManager.GetString(it.aoj(112060), resourceCulture);
            }
        }
        
        internal static string NoLoginAccountSpecified
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15300), resourceCulture);
            }
        }
        
        internal static string NoOracleTablespaceSpecified
        {
            get
            {
                return ResourceManager.GetString(it.aoj(112088), resourceCulture);
            }
        }
        
        internal static string NotApplicable
        {
            get
            {
                return ResourceManager.GetString(it.aoj(15336), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap opts_32x32
        {
            get
            {
                object obj = ResourceManager.GetObject(it.aoj(112124), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PasswordsDoNotMatch
        {
            get
            {
                return ResourceManager.GetString(it.aoj(112099), resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyANonEmptyPassword
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111647), resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyANonEmptyUsername
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111678), resourceCulture);
            }
        }
        
        internal static string PleaseSpecifyAValidGroupName
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111697), resourceCulture);
            }
        }
        
        internal static string Yes
        {
            get
            {
                return ResourceManager.GetString(it.aoj(111730), resourceCulture);
            }
        }
    }
}
