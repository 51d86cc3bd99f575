/*
 * Keeps a set of security roles keyed by RoleId, so each role id appears at most once. Roles enter
 * through Add, which both filling constructors and AddRange call, and leave only through Clear.
 * Enumeration yields the stored roles.
 */
#region Directives
using System;
using System.Collections;
using System.Collections.Generic;
#endregion

namespace ELROVAN.AutomationManager.Entities.Security
{
    public class SecurityRoleEntities : IEnumerable<SecurityRoleEntity>
    {
        private readonly Dictionary<Guid, SecurityRoleEntity> _securityRoles = new Dictionary<Guid, SecurityRoleEntity>();
        public SecurityRoleEntities() { }
        public SecurityRoleEntities(SecurityRoleEntity securityRole)
        {
            Add(securityRole);
        }
        public SecurityRoleEntities(IEnumerable<SecurityRoleEntity> securityRoles)
        {
            AddRange(securityRoles);
        }
        public void Add(SecurityRoleEntity securityRoleEntity)
        {
            if (securityRoleEntity == null) { throw new ArgumentNullException("securityRoleEntity"); }
            // Indexer assignment overwrites: adding a second role with an existing RoleId replaces
            // the first, and Count stays the same.
            _securityRoles[securityRoleEntity.RoleId] = securityRoleEntity;
        }
        public void AddRange(IEnumerable<SecurityRoleEntity> securityRoleEntities)
        {
            // A null element stops the loop with ArgumentNullException, and the roles added before
            // it stay in place.
            foreach (var securityRoleEntity in securityRoleEntities)
            {
                Add(securityRoleEntity);
            }
        }
        public void Clear()
        {
            _securityRoles.Clear();
        }
        public int Count
        {
            get { return _securityRoles.Count; }
        }
        public bool ContainsFullAccessRole
        {
            get { return _securityRoles.ContainsKey(SecurityRoleEntity.FullAccessRoleId); }
        }
        public IEnumerator<SecurityRoleEntity> GetEnumerator()
        {
            // Dictionary value order is not guaranteed to follow insertion order, so callers
            // should not rely on it.
            return _securityRoles.Values.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
