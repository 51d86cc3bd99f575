namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class ActionInfo
    {
        #region Properties

        /// <summary>
        /// A category
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// A subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// A verb
        /// </summary>
        public string Verb { get; set; }

        /// <summary>
        /// Verb order
        /// </summary>
        public int VerbOrder { get; set; }

        #endregion
    }
}
