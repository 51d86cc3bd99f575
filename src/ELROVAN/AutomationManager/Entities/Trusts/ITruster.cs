/*
 * Identifies a trust party and its optional parent; HasParent tells whether ParentId and
 * ParentType apply.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Trusts
{
    public interface ITruster
    {
        Guid TrusterId { get; }
        TrustType TrusterType { get; }
        
        Guid ParentId { get; }
        TrustType ParentType { get; }
        bool HasParent { get; }
    }
}
