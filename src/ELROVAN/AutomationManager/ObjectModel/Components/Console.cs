/*
 * Models the local machine's console as an automation component. The constructor names it after
 * the machine and builds its identity from a machine-name provider and a database provider.
 * TryAudit records actions under that identity and name.
 */
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.ObjectModel.Identification;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public class Console : AutomationComponent
    {
        private const string REG_KEYNAME = @"SOFTWARE\ELROVAN\Wisdom\WMC";

        public Guid ConsoleID
        {
            get { return ID.ComponentID; }
        }

        public ConsoleEntity Entity { get; private set; }

        protected override ComponentType ComponentType
        {
            get { return ComponentType.Console; }
        }

        public Console()
        {
            Entity = new ConsoleEntity();
            // The entity name starts as the machine name, and TryAudit passes it as the audited
            // name.
            Entity.Name = Environment.MachineName;

            var localMachine = new LocalMachineIdentityProvider(Environment.MachineName);
            // The database provider gets the registry key path and this assembly's version string.
            var database = new DatabaseIdentityProvider("", REG_KEYNAME, typeof(Console).Assembly.GetName().Version.ToString());
            this.ID = new ComponentIdentity(localMachine, database);
        }

        public override Result TryAudit(IDbClient dbClient, AuditAction auditAction, string actionDescription, string actionObject)
        {
            // Each audit entry is tagged with the console audit class, the console ID in
            // ToELROVANString form, and the entity name.
            return Auditor.TryAudit(
                dbClient,
                AuditClass.ConsoleComponent,
                ConsoleID.ToELROVANString(),
                Entity.Name,
                auditAction,
                actionDescription,
                actionObject);
        }
    }
}
