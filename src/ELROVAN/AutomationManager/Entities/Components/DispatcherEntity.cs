/*
 * A component entity whose Version is taken from the running entry assembly when it is created.
 */
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class DispatcherEntity : ComponentEntity
    {
        public DispatcherEntity()
        {
            Version = AssemblyInfoFactory.ForEntryAssembly().Version;
        }
    }
}
