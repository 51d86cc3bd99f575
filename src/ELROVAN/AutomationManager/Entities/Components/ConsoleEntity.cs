/*
 * A component entity of the console kind, with no data or behaviour beyond its base.
 */
namespace ELROVAN.AutomationManager.Entities.Components
{
    public class ConsoleEntity : ComponentEntity
    {        
        public ConsoleEntity()
            : base()
            {
            }
    }
}
