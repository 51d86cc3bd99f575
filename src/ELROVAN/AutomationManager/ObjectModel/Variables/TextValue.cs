/*
 * Wraps a single text string kept as a child value of the XML node; without a node it reads as
 * empty and ignores writes.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
	using System.Xml;

	public class TextValue : VariableValue
	{
		public string Text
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

		public TextValue(XmlNode xml) :
			base(xml)
		{
		}

		public TextValue()
		{
		}
	}
}
