/*
 * Abstract base that fixes an Id and a Name at construction; subclasses pass both through the
 * protected constructor.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public abstract class MetaData
    {
        public Guid Id { get; private set; }
        public string Name { get; private set; }

        protected MetaData(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
