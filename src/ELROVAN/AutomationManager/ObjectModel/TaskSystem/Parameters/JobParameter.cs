/*
 * Plain data holder with no logic of its own: a name, an integer type code, three string values, a
 * flag and two container strings, all freely settable.
 */
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
  public class JobParameter
  {   
    public JobParameter()
    { }

    #region "Properties"

    public string Name { get; set; }
    public int Type { get; set; }
    public string Value1 { get; set; }
    public string Value2 { get; set; }
    public string Value3 { get; set; }
    /// <summary>
    /// Only a flag; nothing here encrypts or decrypts Value1.
    /// </summary>
    public bool Value1Encrypted { get; set; }
    public string TaskContainerGuid { get; set; }
    public string TaskContainerType { get; set; }

    #endregion
  }
}
