namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Id and name of an agent.
    /// </summary>
    public interface IAgentMetaData : IMetaData
    {
    }
}
