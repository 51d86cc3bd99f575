namespace ELROVAN.AutomationManager.DataAccess.Files
{
    internal static class RegAgentConstants
    {
        /// <summary>Registry value (DWORD) limiting the parallel file restores.</summary>
        public const string FILE_RESTORE_MAX_PARALLELISM = "FileRestoreMaxParallelism";
    }
}

namespace ELROVAN.AgentCoreLib.Cloud
{
    public static class Constants
    {
        /// <summary>The data column of the FileBlock table.</summary>
        public const string FILE_BLOCK_DATA = "BlockData";
    }
}
