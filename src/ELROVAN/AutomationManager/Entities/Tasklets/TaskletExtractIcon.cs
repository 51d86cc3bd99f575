namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    /// <summary>
    /// Base type for tasklet icons
    /// </summary>
    public class TaskletExtractIcon
    {
        #region Properties


        /// <summary>
        /// tasklet module key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// does the Tasklet have Icon data attached
        /// </summary>
        public virtual bool HasIconData { get; private set; }

        #endregion

        public TaskletExtractIcon(string key, bool hasIconData)
        {
            this.Key = key;
            this.HasIconData = hasIconData;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public TaskletExtractIcon() : this(string.Empty, false)
        {
        }

    }

}
