/*
 * Serializable holder for a file resource's path, credentials, URL and two flags; the strings
 * start null and both flags start false.
 */
#region Directives
using System;
#endregion

namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public class ResourceFileTypeInfo : IEntity
    {
        public String Path { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String UrlResource { get; set; }
        public bool ParseFileContent { get; set; }
        public bool SkipEnvVars { get; set; }
    }
}
