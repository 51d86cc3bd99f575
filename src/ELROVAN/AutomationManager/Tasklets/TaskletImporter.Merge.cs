using System;
using System.Xml;

namespace ELROVAN.AutomationManager.Tasklets
{
	public static partial class TaskletImporter
	{
		/// <summary>
		/// Brings a module task's parameters in line with the parameter definitions of a new tasklet version:
		/// parameters the task lacks are added, internal parameters take the new definition, and the values
		/// the user gave to the other parameters are kept. Parameters are matched by their Name attribute.
		/// </summary>
		private static void MergeParameters(XmlNode taskParametersNode, XmlNode newTaskletContentNode)
		{
			if (taskParametersNode == null || newTaskletContentNode == null)
				return;

			foreach (XmlNode newParameter in newTaskletContentNode.ChildNodes)
			{
				if (newParameter.NodeType != XmlNodeType.Element)
					continue;

				XmlNode existing = null;
				string name = AttributeValue(newParameter, "Name");
				foreach (XmlNode parameter in taskParametersNode.ChildNodes)
				{
					if (parameter.NodeType == XmlNodeType.Element && parameter.Name == newParameter.Name && AttributeValue(parameter, "Name") == name)
					{
						existing = parameter;
						break;
					}
				}

				enuTaskletParameterExposure exposure;
				if (!Enum.TryParse(AttributeValue(newParameter, "Exposure"), true, out exposure))
					exposure = enuTaskletParameterExposure.Unknown;

				XmlNode imported = taskParametersNode.OwnerDocument.ImportNode(newParameter, true);
				if (existing == null)
					taskParametersNode.AppendChild(imported);
				else if (exposure == enuTaskletParameterExposure.InternalParameter)
					taskParametersNode.ReplaceChild(imported, existing);
			}
		}

		private static string AttributeValue(XmlNode node, string attributeName)
		{
			XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[attributeName];
			return attribute == null ? string.Empty : attribute.Value;
		}
	}
}
