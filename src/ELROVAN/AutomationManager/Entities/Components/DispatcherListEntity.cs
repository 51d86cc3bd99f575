using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class DispatcherListEntity
    {
        public DispatcherListEntity()
        {
            Name = String.Empty;
            IPAddress = String.Empty;
            DispatcherID = Guid.Empty;
            Online = false;
            FailedCount = 0;
            Roles = 0;
        }

        public DispatcherListEntity(string name, string ip, Guid dispatcherID, int status, int roles)            
        {
            Name = name;
            IPAddress = ip;
            DispatcherID = dispatcherID;
            Online = status.Equals(1);
            FailedCount = 0;
            Roles = roles;
        }

        #region properties
        /// <summary>
        /// Dispatcher name
        /// </summary>
        public string Name
        {
            set;get;
        }

        /// <summary>
        /// Dispatcher IP address
        /// </summary>
        public string IPAddress
        {
            set;get;
        }

        /// <summary>
        /// Dispatcher ID
        /// </summary>
        public Guid DispatcherID
        {
            set;get;
        }

        /// <summary>
        /// True if dispatcher is online. False otherwise
        /// </summary>
        public bool Online
        {
            set;get;
        }

        /// <summary>
        /// The number of failed attempts when trying to connect to the dispatcher
        /// </summary>
        public int FailedCount
        {
            set;get;
        }

        /// <summary>
        /// The Component Roles
        /// </summary>
        public int Roles
        {
            set;get;
        }

        public override string ToString()
        {
            return $"{Name} - {IPAddress}";
        }
        #endregion
    }
}
