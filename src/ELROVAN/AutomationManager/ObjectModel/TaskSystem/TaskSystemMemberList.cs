/*
 * A list that sets each added member's Container to a new ParentAssociation pointing at the owning
 * container before storing the member. Overloads without an association ID create a fresh Guid and
 * an empty name, and those without a condition pass null. Calls through a List<T> or interface
 * reference reach the base Add and skip this step.
 */
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public class TaskSystemMemberList<T> : List<T> where T : ITaskSystemMember
    {
        /// <summary>
        /// The container recorded as parent in every association this list creates.
        /// </summary>
        private readonly ITaskSystemContainer _owner;

        public TaskSystemMemberList(ITaskSystemContainer owner)
        {
            _owner = owner;
        }

        public void Add(T member)
        {
            // A new Guid is made on each call, so adding the same member twice gives two different
            // association IDs.
            Add(member, Guid.NewGuid(), string.Empty);
        }

        public void Add(T member, Condition condition)
        {
            Add(member, Guid.NewGuid(), string.Empty, condition);
        }

        public void Add(T member, Condition condition, Evaluator evaluator)
        {
            Add(member, Guid.NewGuid(), string.Empty, condition, evaluator);
        }

        public void Add(T member, Guid associationID, string associationName)
        {
            Add(member, associationID, associationName, null);
        }

        public void Add(T member, Guid associationID, string associationName, Condition condition)
        {
            // Container is set before base.Add, so a null member throws before the list changes.
            // Adding a member again replaces its earlier association.
            member.Container = new ParentAssociation(associationID, associationName, _owner, condition);
            base.Add(member);
        }

        public void Add(T member, Guid associationID, string associationName, Condition condition, Evaluator evaluator)
        {
            // Same as the overload above, but the association also carries the evaluator.
            member.Container = new ParentAssociation(associationID, associationName, _owner, condition, evaluator);
            base.Add(member);
        }
    }
}
