/*
 * Abstract base for automation components holding an identity and a logged-on flag. IsValid
 * requires a non-null ID that reports itself valid, and subclasses supply the component type and
 * audit writing.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Identification;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public abstract class AutomationComponent
	{
		public ComponentIdentity ID
		{
			get;
			protected set;
		}

		public bool LoggedOn
		{
			get;
			protected set;
		}

		protected abstract ComponentType ComponentType { get; }

		public bool IsValid
		{
			get
			{
				return ID != null && ID.IsValid;
			}
		}

		protected AutomationComponent()
		{
		}

		public abstract Result TryAudit(IDbClient dbClient, AuditAction auditAction, string actionObject, string o);
	}
}
