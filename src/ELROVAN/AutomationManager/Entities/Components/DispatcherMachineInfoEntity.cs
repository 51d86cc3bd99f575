using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.OperatingSystem.Networking;

namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Defines a DISPATCHER_INFO data structure
    /// </summary>
    public class DispatcherMachineInfoEntity : IEntity
    {
        #region Properties


        /// <summary>
        /// Gets or sets name of the dispatcher
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets domain name of the dispatcher
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets OS info of the DISPATCHER_INFO
        /// </summary>
        public OSInfo OSInfo { get; set; }

        /// <summary>
        /// Gets or sets system info of the DISPATCHER_INFO
        /// </summary>
        public SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Gets or sets network info of the DISPATCHER_INFO
        /// </summary>
        public NetworkInterfaceInfo NetInfo { set; get; }
        #endregion

        #region Public Methods
        public DispatcherMachineInfoEntity()
        {
            OSInfo = new OSInfo();
            SystemInfo = new SystemInfo();
            NetInfo = new NetworkInterfaceInfo();
        }
        #endregion
    }
}
