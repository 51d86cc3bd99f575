/*
 * Keeps one node-level access value plus per-object overrides keyed by Guid, and derives whether
 * the node grants full write access and whether it should be shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Workflows.Security
{
    internal class AccessNode
    {
        public AccessNodeType Key { get; set; }
        public AccessType Access { get; set; }

        private readonly Dictionary<Guid, AccessType> _objectsAccess = new Dictionary<Guid, AccessType>();

        public AccessNode(AccessNodeType key)
        {
            Key = key;
            Access = AccessType.Unset;
        }

        public AccessType GetExplicitObjectAccess(Guid objectId)
        {
            // Objects without an override report Unset; this does not fall back to the node-level
            // Access.
            return _objectsAccess.TryGetValue(objectId, out var result) ? result : AccessType.Unset;
        }

        public void SetObjectAccess(Guid objectId, AccessType access)
        {
            _objectsAccess[objectId] = access;
        }

        public void ClearObjectAccess()
        {
            _objectsAccess.Clear();
        }

        public int ObjectAccessCount => _objectsAccess.Count;

        /// <summary>
        /// Needs node-level Write, and every override must also be Write; no overrides counts as
        /// full.
        /// </summary>
        public bool FullAccess => Access == AccessType.Write && (_objectsAccess.Count == 0 || _objectsAccess.Values.All(objectAccess => objectAccess == AccessType.Write));

        /// <summary>
        /// Shown when either the node-level value or any single object override passes HasAccess.
        /// </summary>
        public bool ShowNode => Access.HasAccess() || _objectsAccess.Values.Any(access => access.HasAccess());
    }
}
