/*
 * Read-only description of a connector, built from raw values such as an integer type code;
 * ToString shows only the type and the target.
 */
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class ConnectorEntity
    {
        public ConnectorType Type { get; private set; }
        public string Target { get; private set; }
        public string DeployedOn { get; private set; }
        public string Flags { get; private set; }
        public bool IsEnabled { get; private set; }

        public ConnectorEntity(int type, string target, string deployedOn, string flags, bool isEnabled)
        {
            // The integer code becomes a ConnectorType here, and ConnectorEntityComparer later
            // sorts on that enum's integer value.
            Type = type.ToAnEnum<ConnectorType>(false);
            Target = target;
            DeployedOn = deployedOn;
            Flags = flags;
            IsEnabled = isEnabled;
        }

        public override string ToString()
        {
            return string.Format("Type = {0}, Target = {1}", Type, Target);
        }
    }
}
