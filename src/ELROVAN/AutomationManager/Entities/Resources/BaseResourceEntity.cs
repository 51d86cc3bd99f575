/*
 * Abstract base for serializable resource records that fixes a resource's category and attaches
 * one file description that subclasses cannot replace.
 */
using System;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public abstract class BaseResourceEntity : IEntity
    {
        public Guid ID { get; set; }
        public bool Enabled { get; set; }
        public FileEntity FileInfo { get; private set; }
        public string Version { get; set; }
        public string ProductName { get; set; }
        public ResourceCategoryType Category { get; private set; }

        /// <summary>
        /// Category and FileInfo have private setters, so they are set only here; file details
        /// change through the FileEntity's own properties.
        /// </summary>
        protected BaseResourceEntity(ResourceCategoryType category)
        {
            this.Category = category;
            this.FileInfo = new FileEntity();
        }

        public override string ToString()
        {
            // Delegates to the file description, so a resource prints as its file name, CRC and
            // size.
            return FileInfo.ToString();
        }
    }
}
