namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletIcon : TaskletExtractIcon
    {
        #region Properties


        public override bool HasIconData
        {
            get
            {
                return (IconData != null && IconData.Length > 0);
            }
        }
        #endregion

        public TaskletIcon(){ }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key"></param>
        public TaskletIcon(string key) : base(key, false) {				
        }

        /// <summary>
        /// the bytes holding the ico data
        /// </summary>
        public byte[] IconData { get; set; }  
    }
}
