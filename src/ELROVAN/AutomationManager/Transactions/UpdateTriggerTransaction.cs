/*
 * Defines the transaction with file extension ".utr", which carries a single SettingType value.
 * The value is written as a Trigger child element and read back from it, with SettingType.UNKNOWN
 * passed as the fallback.
 */
#region using
using System.Xml;

using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".utr")]
    public class UpdateTriggerTransaction : BaseTransaction
    {
        #region XML Elements
        private const string ELEMENT_TRIGGER = "Trigger";
        #endregion

        #region Properties
        public SettingType Trigger { get; private set; }
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// The parameterless constructor leaves Trigger at the enum's default until FromXml reads
        /// it.
        /// </summary>
        internal UpdateTriggerTransaction()
            : base()
        {
        }

        public UpdateTriggerTransaction(SettingType trigger)
            : base()
        {
            Trigger = trigger;
        }
        #endregion

        #region BaseTransaction
        protected override bool ReadFromXml(XmlNode rootNode)
        {
            Trigger = XmlOperations.GetEnumNodeValue<SettingType>(rootNode, ELEMENT_TRIGGER, SettingType.UNKNOWN);
            // Reading always reports success, even when the Trigger element is missing.
            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlOperations.SetEnumNodeValue<SettingType>(rootNode, ELEMENT_TRIGGER, Trigger);
        }
        #endregion
    }
}
