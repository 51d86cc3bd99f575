/*
 * Builds an XML listing of the global custom properties: it reads the cached global properties,
 * wraps their Variables node in a VariablesContainer, and copies each variable's name, value,
 * description, category and type into a new "Property" document. Password values are masked.
 * Errors are turned into a failed result instead of being thrown.
 */
using System;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Cache;
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using GalvoMex;

namespace ELROVAN.AutomationManager.Workflows
{
	public class GlobalWorkflows
	{
		public static Result TryLoadCustomProperties(IDbClient dbClient, out XmlDocument customProperties)
		{
			// customProperties stays null when the cache lookup fails, an exception is thrown or
			// no container is built.
			customProperties = null;
			Result result;
			try
			{
				ObjectModel.ComponentProperties.GlobalProperties globalProperties;
				result = Singleton<CachedDataProvider>.Instance.GlobalProperties.TryGet(dbClient, out globalProperties);
				if (result)
				{
					XmlDocument xmlDocument = globalProperties.XmlDoc;
					if (xmlDocument == null)
					{
						// An empty root stands in when no XML is stored, so the method still
						// returns a document, just without entries.
						xmlDocument = XmlOperations.CreateDocument("Property", XmlEncodingType.UTF_16);
					}
					VariablesContainer variablesContainer = LoadVariablesContainer(xmlDocument, null);
					if (variablesContainer != null)
					{
						customProperties = XmlOperations.CreateDocument("Property", XmlEncodingType.UTF_16);
						foreach (IVariable variable in variablesContainer.GetVariables(true))
						{
							XmlNode xmlNode = XmlOperations.CreateNode(customProperties.DocumentElement, "Property");
							XmlOperations.SetNodeValue(xmlNode, "Name", variable.Name);
							// Passwords get a fixed mask, so their stored values never reach the
							// output.
							string nodeValue = (variable.Type == VariableType.PassWord) ? "******" : variable.Value.Value1;
							XmlOperations.SetNodeValue(xmlNode, "Value", nodeValue);
							XmlOperations.SetNodeValue(xmlNode, "Description", variable.Description);
							XmlOperations.SetNodeValue(xmlNode, "Category", variable.Category.Name);
							XmlOperations.SetNodeValue(xmlNode, "Type", variable.Type.ToString());
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is reported and returned as a failed result rather than rethrown.
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		private static VariablesContainer LoadVariablesContainer(XmlDocument xmlDoc, VariablesContainer parent)
		{
			// Null is returned only when the document or its root element is missing.
			VariablesContainer result = null;
			if (xmlDoc != null && xmlDoc.DocumentElement != null)
			{
				XmlNode xmlNode = xmlDoc.DocumentElement.SelectSingleNode("Variables");
				if (xmlNode == null)
				{
					// A missing Variables node is added to the passed document itself, so the
					// input is changed, not only read.
					xmlNode = XmlOperations.CreateNode(xmlDoc.DocumentElement, "Variables");
				}
				result = new VariablesContainer(xmlNode, parent);
			}
			return result;
		}
	}
}
