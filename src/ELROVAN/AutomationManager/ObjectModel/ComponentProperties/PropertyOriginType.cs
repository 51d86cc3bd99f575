/*
 * Where a property value came from: agent, dispatcher, team, global or inherited.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public enum PropertyOriginType
    {
        AGENT_SETTING,
        DISPATCHER_SETTING,
        TEAM_SETTING,
        GLOBAL_SETTING,
        INHERITED_SETTING
    }
}
