/*
 * Stores operating system details and maps them to and from an XML element named OSInfo, with one
 * child element per property. FromXml reads the children through XmlOperations and reports success
 * as a bool instead of throwing. ToXml writes the same element names, so a node it writes reads
 * back into equal values. The two integer fields go through the integer helpers rather than the
 * string ones.
 */
#region Directives

using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Helpers;

using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.Entities.Components
{
  public class OSInfo : XmlSerializableEntity
  {
    #region Private Constants

    private const string ELEMENT_OSINFO = "OSInfo";
    private const string ELEMENT_OS = "OS";
    private const string ELEMENT_VERSION = "Version";
    private const string ELEMENT_BUILD = "Build";
    private const string ELEMENT_SP = "SP";
    private const string ELEMENT_TYPE = "Type";
    private const string ELEMENT_REGISTEREDUSER = "RegisteredUser";
    private const string ELEMENT_REGISTEREDORG = "RegisteredOrganisation";
    private const string ELEMENT_SERIAL = "Serial";
    private const string ELEMENT_LANGUAGE = "Language";
    private const string ELEMENT_DOTNET_RELEASE = "DotNetReleaseNumber";

    #endregion

    #region Public Properties

    public string OSName { get; set; }
    public string Version { get; set; }
    public string Build { get; set; }
    public string ServicePack { get; set; }
    public string Type { get; set; }
    public string RegisteredUser { get; set; }
    public string RegisteredOrganisation { get; set; }
    public string Serial { get; set; }

    public int Language { get; set; }
    public int DotNetReleaseNumber { get; set; }

    #endregion

    #region XmlSerializableEntity Members

    /// <summary>
    /// Returns the same element name that FromXml checks for, so a node with this name is one
    /// FromXml accepts.
    /// </summary>
    public override string RootNodeName
    {
      get { return ELEMENT_OSINFO; }
    }

    public override bool FromXml(XmlNode rootNode)
    {
      var result = false;

      try
      {
        // The name check is an exact, case-sensitive match: a node named osinfo returns false and
        // leaves every property unchanged.
        if (rootNode.Name.Equals(ELEMENT_OSINFO))
        {
          OSName = XmlOperations.GetNodeValue(rootNode, ELEMENT_OS);
          Version = XmlOperations.GetNodeValue(rootNode, ELEMENT_VERSION);
          Build = XmlOperations.GetNodeValue(rootNode, ELEMENT_BUILD);
          ServicePack = XmlOperations.GetNodeValue(rootNode, ELEMENT_SP);
          Type = XmlOperations.GetNodeValue(rootNode, ELEMENT_TYPE);
          RegisteredUser = XmlOperations.GetNodeValue(rootNode, ELEMENT_REGISTEREDUSER);
          RegisteredOrganisation = XmlOperations.GetNodeValue(rootNode, ELEMENT_REGISTEREDORG);
          Serial = XmlOperations.GetNodeValue(rootNode, ELEMENT_SERIAL);
          Language = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_LANGUAGE);
          DotNetReleaseNumber = XmlOperations.GetIntNodeValue(rootNode, ELEMENT_DOTNET_RELEASE);

          result = true;
        }
      }
      catch (Exception)
      {
        // A failure partway through still returns false, but properties assigned before the
        // failing read keep their new values. A false result therefore does not mean the object is
        // untouched.
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Writes the children under the same names FromXml reads. The root node itself is supplied by
    /// the caller and is not renamed here.
    /// </summary>
    protected override void ToXml(XmlNode rootNode)
    {
      XmlOperations.SetNodeValue(rootNode, ELEMENT_OS, OSName);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_VERSION, Version);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_BUILD, Build);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_SP, ServicePack);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_TYPE, Type);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_REGISTEREDUSER, RegisteredUser);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_REGISTEREDORG, RegisteredOrganisation);
      XmlOperations.SetNodeValue(rootNode, ELEMENT_SERIAL, Serial);
      XmlOperations.SetIntNodeValue(rootNode, ELEMENT_LANGUAGE, Language);
      XmlOperations.SetIntNodeValue(rootNode, ELEMENT_DOTNET_RELEASE, DotNetReleaseNumber);
    }

    #endregion
  }
}
