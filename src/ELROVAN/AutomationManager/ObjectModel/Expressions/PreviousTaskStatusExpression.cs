/*
 * Checks the status of the member that precedes, in the same container, the member guarded by this
 * condition. The guarded member is found by the condition's Guid. Members of the same runtime type
 * are then walked up to it, keeping the last one seen as the previous member. With no owning
 * condition, no guarded member or no previous member, the result is true. A RunbookJob is judged
 * by its MasterJobStatus, and a Task by whether its status is Failed.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
	using System;
	using System.Xml;
	using GalvoMex;

	using ELROVAN.AutomationManager.Enums;
	
	using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;

	using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
	using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
	using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;

    [Serializable()]
	public class PreviousTaskStatusExpression : Expression
	{
		public PreviousTaskStatusExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode) { }

		public override bool IsValid(object subject)
		{
			// Starting at true lets the first member of its type pass, since it has no
			// predecessor.
			bool valid = true;

			Condition condition = Owner as Condition;
			if (condition != null)
			{
				ITaskSystemContainer container = condition.Owner.Parent;

				ITaskSystemMember member = null;

				foreach (ITaskSystemMember m in container.Members)
				{
					// The guarded member is the first whose container is conditional on a
					// condition with this Guid.
					if (m.Container.IsConditional && m.Container.Condition.Guid.Equals(condition.Guid))
					{
						member = m;
						break;
					}
				}

				if (member != null)
				{
					ITaskSystemMember previousMember = null;

					// Only members of the guarded member's exact type count. For the members Task
					// A, RunbookJob R and Task B, with B guarded, the previous member is A.
					foreach(ITaskSystemMember m in container.Members)
					{
						if (m.GetType() == member.GetType())
						{
							if (m.UniqueName.Equals(member.UniqueName))
							{
								break;
							}
							previousMember = m;
						}
					}
					
					if (previousMember != null)
					{
						// From here the result is false unless an operator branch below sets it.
						valid = false;

						JobStatusType status = previousMember is RunbookJob ? ((RunbookJob)previousMember).MasterJobStatus : (previousMember is Task ? (previousMember as Task).Status : JobStatusType.Unknown);
						// Value holds the integer of a JobStatusType; a non-numeric Value throws
						// FormatException.
						JobStatusType expectedStatus = (JobStatusType)int.Parse(this.Value);

						ELROVANDiagnostics.Trace(string.Format("{0} {1} {2}", Job.GetStatusText(status), this.Operator, Job.GetStatusText(expectedStatus)));

						if (previousMember is RunbookJob)
						{
							status = ((RunbookJob)previousMember).MasterJobStatus;
							// An Unknown master status fails every operator.
							if (status != JobStatusType.Unknown)
							{
								switch (this.Operator)
								{
									case "Matches":
										if (status == expectedStatus)
										{
											valid = true;
										}
										break;
									case "DoesntMatch":
										if (status != expectedStatus)
										{
											valid = true;
										}
										break;
								}
							}
						}

						// Backward compatibility: only job exit conditions are supported in subsequent tasks
						if (previousMember is Task)
						{
							status = (previousMember as Task).Status;
							switch (this.Operator)
							{
								case "Matches":
									// Any status other than Failed counts as Completed. An
									// expected status other than Failed or Completed makes Matches
									// false and DoesntMatch true. Any other Operator leaves the
									// result false.
									if (expectedStatus == JobStatusType.Failed && status == JobStatusType.Failed)
									{
										valid = true;
									}
									if (expectedStatus == JobStatusType.Completed && status != JobStatusType.Failed)
									{
										valid = true;
									}
									break;
								case "DoesntMatch":
									valid = true;
									if (expectedStatus == JobStatusType.Failed)
									{
										if (status == JobStatusType.Failed)
										{
											valid = false; 
										}
									}
									if (expectedStatus == JobStatusType.Completed)
									{
										if (status != JobStatusType.Failed)
										{
											valid = false;
										}
									}
									break;
							}
						}
					}
				}
			}
			return valid;
		}
	}
}
