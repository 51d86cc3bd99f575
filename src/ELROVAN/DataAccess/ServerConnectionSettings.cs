using System;

namespace ELROVAN.DataAccess
{
    public class ServerConnectionSettings : ConnectionSettings
    {
        #region constructors

        public ServerConnectionSettings(IConnectionSettings connectionSettings)
            : base(connectionSettings)
        {
        }

        #endregion

        public override string DatabaseName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        protected override IConnectionSettings CloneInternal()
        {
            return new ServerConnectionSettings(this);
        }

        public override bool IsValid
        {
            get
            {
                bool isValid;
                switch (DatabaseType)
                {
                    case DbType.MYSQL:
                        // For Mysql, we need the Server, UserName and Password
                        isValid = !String.IsNullOrEmpty(Server) &&
                                  !String.IsNullOrEmpty(UserName) &&
                                  Password != null;
                        break;
                    case DbType.MSSQL:
                        // For MSSQL, we need the Server and UserName unless we are using windows auth then we dont need the userName
                        isValid = !String.IsNullOrEmpty(Server) &&
                                  (UseWindowsAuthentication || !String.IsNullOrEmpty(UserName));
                        break;
                    default:
                        // For all others, we need the Server, UserName and Password
                        isValid = !String.IsNullOrEmpty(Server) &&
                                  !String.IsNullOrEmpty(UserName) &&
                                  Password != null;
                        break;
                }


                return isValid;
            }
        }
    }
}
