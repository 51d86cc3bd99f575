using System;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Components;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public partial class Dispatcher
    {
        /// <summary>Registry key (HKLM) of the dispatcher's identity on this machine.</summary>
        private const string Name = @"SOFTWARE\ELROVAN\AutomationManager\Dispatcher";

        /// <summary>Table of the dispatcher identities in the database.</summary>
        private const string DatabaseName = "Dispatchers";

        /// <summary>Column of the dispatcher id.</summary>
        private const string Server = "ID";

        /// <summary>Column of the unique (machine) id of a dispatcher.</summary>
        private const string ProductExecutableFileName = "MachineID";

        private static bool IsDispatcherContainedInList(Guid dispatcherId, DispatcherList dispatcherList)
        {
            return dispatcherList != null && dispatcherList.Any(d => d.DispatcherID.Equals(dispatcherId));
        }
    }
}
