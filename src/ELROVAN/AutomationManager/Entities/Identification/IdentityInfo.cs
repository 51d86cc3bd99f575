/*
 * Holds a component's identity as a GUID plus current and previous unique-id strings. It remembers
 * the GUID given at construction so that IsChanged can report whether ComponentId was reassigned
 * since then.
 */
using GalvoMex;
using System;

namespace ELROVAN.AutomationManager.Entities.Identification
{
    public class IdentityInfo : IEntity
    {
        public Guid ComponentId { get; set; }
        public string UniqueId { get; set; }
        public string PrevUniqueId { get; set; }

        /// <summary>
        /// Set only in the constructor and never updated afterwards, so it stays the baseline that
        /// IsChanged compares against.
        /// </summary>
        private Guid OriginalComponentId { get; set; }

        /// <summary>
        /// The parameterless form starts with Guid.Empty and two empty strings.
        /// </summary>
        public IdentityInfo() : this(Guid.Empty)
        {
        }

        public IdentityInfo(Guid componentId) : this(componentId, string.Empty, string.Empty)
        {
        }

        public IdentityInfo(Guid componentId, string uniqueId, string previousUniqueId)
        {
            this.ComponentId = componentId;
            this.UniqueId = uniqueId;
            this.OriginalComponentId = componentId;
            this.PrevUniqueId = previousUniqueId;
        }

        public override String ToString()
        {
            return this.ComponentId.ToELROVANString();
        }

        /// <summary>
        /// Compares only the GUID, so edits to UniqueId or PrevUniqueId never make this true.
        /// </summary>
        public bool IsChanged()
        {
            return (!this.ComponentId.Equals(this.OriginalComponentId));
        }

        public bool IsValid()
        {
            return this.ComponentId.IsValid();
        }
    }
}
