/*
 * Plain data holder for one setting. It carries a target GUID, the setting's kind and string
 * value, a UTC timestamp, optional binary and string payloads, and a row GUID.
 */
using ELROVAN.AutomationManager.Enums;
using System;

namespace ELROVAN.AutomationManager.Entities
{
    public class Setting : IEntity
    {
        public Guid Target { get; set; }
        public SettingType SettingType { get; set; }
        public string Value { get; set; }
        public DateTime CurrentUTCDateTime { get; set; }

        public byte[] BinaryData { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public Guid RowGuid { get; set; }
    }
}
