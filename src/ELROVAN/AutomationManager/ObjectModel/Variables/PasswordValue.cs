/*
 * Exposes one string stored as a child value of the wrapped XML node; reads return empty and
 * writes are dropped when no node is set.
 */
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
	public class PasswordValue : VariableValue
	{
		public string Password
		{
			get
			{
				return this.Xml != null ? GalvoMex.XmlOperations.GetNodeValue(this.Xml, "UserName") : string.Empty;
			}
			set
			{
				if (this.Xml != null)
				{
					GalvoMex.XmlOperations.SetNodeValue(this.Xml, "UserName", value);
				}
			}
		}

		public PasswordValue(XmlNode xml) :
			base(xml)
		{
		}

		public PasswordValue()
		{
		}
	}
}
