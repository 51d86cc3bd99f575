/*
 * Read-only identifier and name pair shared by metadata types.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public interface IMetaData
    {
        Guid Id { get; }
        string Name { get; }
    }
}
