/*
 * Builds a list of job input parameter groups from XML in one of two shapes. A
 * JobInputParameterList root holds JobInputParameters elements, each with attributes and
 * JobParameter children; password and file values are passed through
 * CryptoHelper.ReencryptLegacyValueToAES. A Properties root holds Property elements, read as one
 * group for a given container. GetJobInputParamerterList picks the shape: a Properties document
 * containing a nested JobInputParameterList is copied into its own document and read the first
 * way, otherwise its Property elements are read directly. In both readers a group with no
 * parameters is not added.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
  public class JobInputParameterList : List<JobInputParameter>
  {
    #region Constructors
    public JobInputParameterList() 
    {
    }

    /// <summary>
    /// Acts only when the root element is named JobInputParameterList; any other document, or one
    /// with no root, leaves the list empty. ReencryptPasswordValues is passed unchanged to each
    /// CryptoHelper call.
    /// </summary>
    public JobInputParameterList(XmlDocument xmlInputParameters, bool ReencryptPasswordValues)
    {
      if (xmlInputParameters.DocumentElement != null && xmlInputParameters.DocumentElement.Name.Equals("JobInputParameterList"))
      {
        XmlNodeList inputParameterList = xmlInputParameters.DocumentElement.SelectNodes("JobInputParameters");
        if (inputParameterList != null)
        {
          foreach (XmlNode inputParameterNode in inputParameterList)
          {
            JobInputParameter inputParameter = new JobInputParameter();

            inputParameter.Identifier = inputParameterNode.GetGuidAttributeValue("Identifier");
            // The Guid attribute fills TaskContainerGuid, kept apart from the Identifier
            // attribute.
            inputParameter.TaskContainerGuid = inputParameterNode.GetGuidAttributeValue("Guid");
            // Type is stored lower-cased, matching the second constructor, which lower-cases the
            // container type.
            inputParameter.Type = inputParameterNode.GetAttributeValue("Type").ToLower();
            inputParameter.JobGuid = inputParameterNode.GetGuidAttributeValue("JobGuid");
            inputParameter.JobName = inputParameterNode.GetNodeValue("JobName");
            inputParameter.TaskContainerName = inputParameterNode.GetNodeValue("Name");

            foreach (XmlNode jobParameterNode in inputParameterNode.SelectNodes("JobParameter"))
            {
              // Value1Encrypted starts false and is changed only for File parameters below.
              JobParameter jobParameter = new JobParameter()
                                          {
                                            Name = jobParameterNode.GetNodeValue("Name"),
                                            Type = jobParameterNode.GetIntNodeValue("Type"),
                                            Value1 = jobParameterNode.GetNodeValue("Value1"),
                                            Value2 = jobParameterNode.GetNodeValue("Value2"),
                                            Value3 = jobParameterNode.GetNodeValue("Value3"),
                                            Value1Encrypted = false
                                          };
              switch (jobParameter.Type)
              {
                case (int)ParameterType.Password:
                  {
                    // For passwords the secret is held in Value2, not Value1.
                    jobParameter.Value2 = CryptoHelper.ReencryptLegacyValueToAES(jobParameter.Value2, ReencryptPasswordValues);
                    break;
                  }
                case (int)ParameterType.File:
                  {
                    XmlAttribute encryptedAttr = jobParameterNode.SelectSingleNode("Value1") != null
                                                     ? jobParameterNode.SelectSingleNode("Value1").Attributes["Encrypted"]
                                                     : null;

                    // True when Value1 has no Encrypted attribute, or Value1 is missing, or the
                    // attribute is anything but True ignoring case. For example, Encrypted="true"
                    // gives false and skips the re-encryption below, while no attribute gives
                    // true.
                    jobParameter.Value1Encrypted = encryptedAttr == null || !encryptedAttr.Value.Equals("True", StringComparison.OrdinalIgnoreCase);

                    if (jobParameter.Value1Encrypted)
                    {
                      jobParameter.Value1 = CryptoHelper.ReencryptLegacyValueToAES(jobParameter.Value1, ReencryptPasswordValues);                      
                    }
                    break;
                  }
              }

              inputParameter.JobParameters.Add(jobParameter);
            }

            // A JobInputParameters element with no JobParameter children adds nothing.
            if (inputParameter.JobParameters.Count > 0)
              Add(inputParameter);
          }
        }
      }
    }

    /// <summary>
    /// Builds at most one group from a Properties root, taking identity and names from the
    /// container and a fresh Identifier on each call. Nothing is re-encrypted here, and
    /// Value1Encrypted keeps its default of false.
    /// </summary>
    public JobInputParameterList(ITaskSystemContainer container, XmlDocument xmlInputParameters)
    {
      if (xmlInputParameters.DocumentElement != null)
      {
        if (xmlInputParameters.DocumentElement.Name.Equals("Properties"))
        {
          JobInputParameter inputParameter = new JobInputParameter();

          inputParameter.Identifier = Guid.NewGuid();
          inputParameter.TaskContainerGuid = container.Key;
          inputParameter.Type = container.Type.ToLower();
          inputParameter.JobGuid = container.JobGuid;
          inputParameter.JobName = container.JobName;
          inputParameter.TaskContainerName = container.Name;

          XmlNodeList properties = xmlInputParameters.DocumentElement.SelectNodes("Property");
          if (properties != null)
          {
            foreach (XmlNode node in properties)
            {
              JobParameter jobParameter = new JobParameter()
                                          {
                                            Name = node.GetNodeValue("Name"),
                                            Type = node.GetIntNodeValue("Type"),
                                            Value1 = node.GetNodeValue("Value1"),
                                            Value2 = node.GetNodeValue("Value2"),
                                            Value3 = node.GetNodeValue("Value3")
                                          };

              inputParameter.JobParameters.Add(jobParameter);
            }

            // The group is added only when at least one Property element was read.
            if (inputParameter.JobParameters.Count > 0)
              Add(inputParameter);
          }
        }
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Chooses the reader by document shape; only a Properties root yields any groups.
    /// </summary>
    public static JobInputParameterList GetJobInputParamerterList(ITaskSystemContainer container, XmlDocument xmlInputParameters)
    {
      XmlNode inputParameterNode;
      if (xmlInputParameters.DocumentElement != null)
      {
        if (xmlInputParameters.DocumentElement.Name.Equals("Properties"))
        {
          inputParameterNode = xmlInputParameters.DocumentElement.SelectSingleNode("JobInputParameterList");
          if (inputParameterNode != null)
          {
            #region Build new inputParameterXmlDoc
            // The nested node is imported into a new UTF-16 document so it becomes the
            // DocumentElement the first constructor checks for; re-encryption is requested with
            // false.
            XmlDocument inputParameterXmlDoc = new XmlDocument();
            XmlOperations.SetEncoding(inputParameterXmlDoc, XmlEncodingType.UTF_16);
            inputParameterXmlDoc.AppendChild(inputParameterXmlDoc.ImportNode(inputParameterNode, true));
            return new JobInputParameterList(inputParameterXmlDoc, false);
            #endregion
          }
          else
            return new JobInputParameterList(container, xmlInputParameters);
        }
      }

      // Reached for a missing root or a root other than Properties, giving an empty list.
      return new JobInputParameterList();
    }
    #endregion
  }
}
