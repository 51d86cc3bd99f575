namespace ELROVAN.AutomationManager.Entities
{
    /// <summary>
    /// Marker for the data entities of the Automation Manager.
    /// </summary>
    public interface IEntity
    {
    }
}
