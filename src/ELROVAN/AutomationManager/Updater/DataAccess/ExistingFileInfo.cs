/*
 * Plain data holder pairing a file GUID with a search-pattern string.
 */
using System;

namespace ELROVAN.AutomationManager.Updater.DataAccess
{
    public class ExistingFileInfo
    {
        public Guid FileGuid { get; set; }
        public string SearchPattern { get; set; }
    }
}
