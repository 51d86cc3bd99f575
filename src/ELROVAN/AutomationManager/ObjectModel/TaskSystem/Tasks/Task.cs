/*
 * Wraps a task's XML node and exposes values read from, and written back to, its first Property
 * child. Each getter reads the XML at call time. When there is no Property node, getters fall back
 * to defaults (empty Type, Description and Comments, empty Guid, Enabled true, OnError Fail) and
 * setters do nothing. Status comes instead from the status attribute on the task node itself.
 * VerifyParameterUsage decides whether this task refers to a parameter, and GetFingerPrint returns
 * the type by default.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks
{
  public class Task : AbstractTaskSystemMember
  {
    #region Properties
    public XmlNode Xml { get; set; }
    private XmlNode Properties { get; set; }
    public bool IsHidden { get; internal set; }

    public override string Type
    {
      get
      {
        return Properties != null ? Properties.GetNodeValue("Type") : string.Empty;
      }
    }
    public JobStatusType Status
    {
      get
      {
        if (Xml != null)
        {
          // A missing or empty status attribute gives Unknown without attempting to parse it.
          if (!string.IsNullOrEmpty(Xml.GetAttributeValue("status")))
          {
            return Xml.GetEnumAttributeValue<JobStatusType>("status", JobStatusType.Unknown);
          }
        }

        return JobStatusType.Unknown;
      }
    }
    public Guid Guid
    {
      get
      {
        return Properties != null ? Properties.GetGuidNodeValue("Guid") : Guid.Empty;
      }
    }
    public bool Enabled
    {
      get
      {
        // A task without a Property node counts as enabled.
        return Properties == null || Properties.GetBoolNodeValue("Enabled", true);
      }
      set
      {
        if (Properties != null)
          Properties.SetBoolNodeValue("Enabled", value);
      }
    }
    public string Description
    {
      get
      {
        return Properties == null ? string.Empty : Properties.GetNodeValue("Description");
        
      }
      set
      {
        if (Properties != null)
          Properties.SetNodeValue("Description", value);
      }
    }

    public string Comments
    {
      get
      {
        return Properties == null ? string.Empty : Properties.GetNodeValue("Comments");
      }
      set
      {
        if (Properties != null)
          Properties.SetNodeValue("Comments", value);
      }
    }
    public ErrorActionType OnError
    {
      get
      {
        return Properties != null ? Properties.GetEnumNodeValueFromStringNode<ErrorActionType>("OnError", ErrorActionType.Fail) : ErrorActionType.Fail;
      }
      set
      {
        if (Properties != null)
          Properties.SetEnumNodeValue<ErrorActionType>("OnError", value);
      }
    }
    #endregion
    #region Constructors
    public Task()
    { }
    public Task(XmlNode taskNode)
    {
      Xml = taskNode;
      
      if (Xml != null)
        Properties = Xml.SelectSingleNode("Property");

      IsHidden = taskNode.GetBoolAttributeValue("hidden", false);
    }
    #endregion
    public override void VerifyParameterUsage(IParameter parameter)
    {
      base.VerifyParameterUsage(parameter);

      // Once any member has marked the parameter used, and for hidden or disabled tasks, the
      // current flag is left as it is.
      if (parameter.IsUsed || IsHidden || !Enabled)
        return;

      // A DecideActivity task always counts as using the parameter; other tasks search their whole
      // XML for the reference format, ignoring case.
      if (Type.Equals("DecideActivity"))
        parameter.IsUsed = true;
      else
        parameter.IsUsed = Xml.InnerXml.IndexOf(parameter.ReferenceFormat, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }
    /// <summary>
    /// Two tasks of the same Type produce the same fingerprint unless a subclass overrides this.
    /// </summary>
    public virtual string GetFingerPrint()
    {
      return Type;
    }
  }
}
