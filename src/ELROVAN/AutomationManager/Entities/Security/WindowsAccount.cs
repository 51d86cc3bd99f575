/*
 * Pairs a Windows account name with its account type. Both are fixed at construction, and
 * AuthorizationEntity uses an empty name with Unknown type as its placeholder.
 */
namespace ELROVAN.AutomationManager.Entities.Security
{
    public class WindowsAccount
    {
        public string Name { get; private set; }
        public WindowsAccountType Type { get; private set; }

        public WindowsAccount(string name, WindowsAccountType type)
        {
            Name = name;
            Type = type;
        }
    }
}
