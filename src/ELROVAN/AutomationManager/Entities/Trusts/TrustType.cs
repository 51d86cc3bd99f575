/*
 * Trust party kinds; each item kind is odd and its folder kind is the next even number.
 */
namespace ELROVAN.AutomationManager.Entities.Trusts
{
    public enum TrustType
    {
        Agent = 1,
        AgentFolder = 2,
        Team = 3,
        TeamFolder = 4,
        Module = 5,
        ModuleFolder = 6,
        Resource = 7,
        ResourceFolder = 8
    }
}
