/*
 * Immutable record of one trust relation under its own identifier. It holds a truster and a
 * trustee, each a GUID with its TrustType, plus whether trust is granted. The ITruster constructor
 * copies the ids and types from the two parties and assigns a new random identifier, so two
 * entities built from the same pair still differ by Identifier.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Utilities;

namespace ELROVAN.AutomationManager.Entities.Trusts
{
    public class TrustEntity : IEntity
    {
        /// <summary>
        /// Every field is readonly and exposed only through getter-only properties, so a relation
        /// cannot change after construction.
        /// </summary>
        private readonly Guid _identifier;
        private readonly Guid _truster;
        private readonly TrustType _trusterType;
        private readonly Guid _trustee;
        private readonly TrustType _trusteeType;
        private readonly bool _isTrusted;

        public TrustEntity(Guid identifier, Guid truster, TrustType trusterType, Guid trustee, TrustType trusteeType, bool isTrusted)
        {
            _identifier = identifier;
            _truster = truster;
            _trusterType = trusterType;
            _trustee = trustee;
            _trusteeType = trusteeType;
            _isTrusted = isTrusted;
        }

        /// <summary>
        /// Both arguments are dereferenced immediately, so passing null for either throws before
        /// any field is set.
        /// </summary>
        public TrustEntity(ITruster truster, ITruster trustee, bool isTrusted)
            : this(Guid.NewGuid(), truster.TrusterId, truster.TrusterType, trustee.TrusterId, trustee.TrusterType, isTrusted)
        {
        }

        public TrustType TrusterType { get { return _trusterType; } }
        public TrustType TrusteeType { get { return _trusteeType; } }
        public bool IsTrusted { get { return _isTrusted; } }
        public Guid Trustee { get { return _trustee; } }
        public Guid Truster { get { return _truster; } }
        public Guid Identifier { get { return _identifier; } }

        public static IEnumerable<TrustEntity> GetDefaultTrusts()
        {
            return null;
        }
    }
}
