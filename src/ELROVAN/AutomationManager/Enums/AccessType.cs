namespace ELROVAN.AutomationManager.Enums
{
    public enum AccessType
    {
        Unset = -1,
        None = 1,                       //Do not show
        Deny = 2,                       //Grayed out
        Read = 3,                       //Read-only
        Write = 4,                      //Modify
        Unchecked = 5                   //Entrance to check by ui subroutines (authorization)
    }

    public static class AccessTypeExtensions
    {
        /// <summary>True when the node may be shown and read (read-only or modify).</summary>
        public static bool HasAccess(this AccessType access)
        {
            return access == AccessType.Read || access == AccessType.Write;
        }
    }

}
