using System;
using System.Linq;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletExtract
    {
        public Guid Identifier { get; set; }    //Unique identifier
        public Guid AddOnGUID { get; set; }   //Identifier of the Add-on to which it belongs
        public Guid HelpFileGUID { get; set; }    //Identifier of the helpfile to which it belongs
        public string Name { get; set; }    //Name of the Tasklet/AM Extension
        public string Description { get; set; }    //Description of the Tasklet/AM Extension
        public bool Enabled { get; set; }   //Whether the Tasklet/AM Extension is active
        public TaskFlags Flags { get; set; }    //TaskFlags, set in order to declare the type of the Tasklet/AM Extension, from the ELROVAN.AutomationManager.Entities.Tasklets.TaskFlags enumeration
        public ActionInfo ActionInfo { get; set; }  //Information related to the ActionType and AMExtensionType, similarly to XML ActionInfo property

        public TaskletExtractIcon Icon16 { get; set; }  //Small 16x16 icon associated with the Tasklet/AM Extension

        public TaskletExtractIcon Icon32 { get; set; }  //Large 32x32 icon associated with the Tasklet/AM Extension

        public VersionInfo Version { get; set; }    //Version of the Tasklet/AM Extension, from the ELROVAN.AutomationManager.Entities.Tasklets.VersionInfo class

        public long HelpFileContextId { get; set; } //Help File Context Id of the Tasklet/AM Extension

        public TaskletExtract()
        {
            Icon16 = new TaskletExtractIcon();
            Icon32 = new TaskletExtractIcon();
            Version = new VersionInfo();
            ActionInfo = new ActionInfo();
            HelpFileContextId = 0;
        }
    }
}
