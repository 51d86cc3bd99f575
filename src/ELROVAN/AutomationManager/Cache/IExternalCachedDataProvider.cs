namespace ELROVAN.AutomationManager.Cache
{
    public interface IExternalCachedDataProvider
    {
        ELROVAN.AutomationManager.ObjectModel.ComponentProperties.GlobalProperties GlobalProperties { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.ModuleFolderTree ModuleFolderTree { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.ResourceFolderTree ResourceFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Containers.TeamFolderTree TeamFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Containers.ProjectFolderTree ProjectFolderTree { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.RunbookFolderTree RunbookFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Trusts.TrustDictionary TrustRules { get; }
    }
}
