/*
 * Exposes a user name and a password as two child values of the wrapped XML node, read and written
 * through GalvoMex.XmlOperations; without a node, both read as empty and writes are dropped.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
	using System.Xml;

	public class CredentialsValue : VariableValue
	{
		public string UserName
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

		public string Password
		{
			get
			{
				return this.Xml != null ? GalvoMex.XmlOperations.GetNodeValue(this.Xml, "Password") : string.Empty;
			}
			set
			{
				if (this.Xml != null)
				{
					GalvoMex.XmlOperations.SetNodeValue(this.Xml, "Password", value);
				}
			}
		}

		public CredentialsValue(XmlNode xml) :
			base(xml)
		{
		}

		public CredentialsValue()
		{
		}
	}
}
