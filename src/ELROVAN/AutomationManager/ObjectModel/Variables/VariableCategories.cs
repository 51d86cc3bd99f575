/*
 * Keeps the variable categories stored under one XML element in a list that always starts with a
 * built-in entry, which has an empty GUID, the name LN.LWT83014 and no node of its own. The
 * constructor wraps each child node, Add appends a new Category child and then wraps it, and
 * Remove deletes both the child node and the list entry, so the XML and the list stay in step.
 * With a null element the list is never created, so these members return null or false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ELROVAN.AutomationManager.Language;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    public class VariableCategories
    {
        private XmlNode Xml { get; set; }
        private List<VariableCategory> List { get; set; }
        
        public VariableCategories(XmlNode xml)
        {
            Xml = xml;

            if (xml != null)
            {
                List = new List<VariableCategory>();

                // The built-in entry is added first, so a stored category with an empty GUID, or
                // with its name in any letter case, is later dropped as a duplicate.
                VariableCategory category = new VariableCategory(System.Guid.Empty, LN.LWT83014);
                List.Add(category);

                if (xml.HasChildNodes)
                {
                    foreach (XmlNode node in xml.ChildNodes)
                    {
                        VariableCategory newCategory = new VariableCategory(node);
                        // A node is skipped when its GUID or its case-insensitive name is already
                        // taken, and the first one wins: "Temp" after "TEMP" is ignored.
                        bool exist = List.Exists(cs => cs.Guid.Equals(newCategory.Guid) || 
                                                        cs.Name.ToLowerInvariant().Equals(newCategory.Name.ToLowerInvariant()));
                        if (!exist) { List.Add(newCategory); }
                    }
                }
            }
        }

        public VariableCategory Add(string categoryName)
        {
            return this.Add(System.Guid.NewGuid(), categoryName);
        }
        public VariableCategory Add(System.Guid categoryId, string categoryName)
        {
            VariableCategory result = null;

            if (Xml != null && List != null)
            {
                // Because either key is enough to match, Add(newId, "Build") returns the existing
                // "build" category with its old GUID instead of creating a new one.
                result = List.Find(cs => cs.Guid.Equals(categoryId) ||
                                         cs.Name.ToLowerInvariant().Equals(categoryName.ToLowerInvariant()));
                if (result != null) { return result; }

                XmlNode node = XmlOperations.CreateNode(Xml, "Category");
                XmlOperations.CreateGuidNode(node, "GUID", categoryId);
                XmlOperations.CreateNode(node, "Name", categoryName);

                result = new VariableCategory(node);
                List.Add(result);
            }

            return result;
        }

        public IEnumerable<VariableCategory> GetAll()
        {
            return this.List;
        }
        public VariableCategory Get(System.Guid categoryId)
        {
            if (this.List == null) { return null; }

            return List.SingleOrDefault(c => c.Guid.Equals(categoryId));
        }
        public VariableCategory Get(string categoryName)
        {
            if (this.List == null) { return null; }

            return List.SingleOrDefault(c => c.Name.ToLowerInvariant().Equals(categoryName.ToLowerInvariant()));
        }

        public bool Remove(string categoryName)
        {
            bool result = false;
            if (this.List != null)
            {
                VariableCategory category = this.Get(categoryName);
                // The built-in entry is refused by its name. The XML child is then found by its
                // exact Name text, and the list entry is removed only when that node exists.
                if (category != null && !category.Name.Equals(LN.LWT83014) && this.Xml != null)
                {
                    XmlNode node = this.Xml.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == "Category" &&
                                        n["Name"] != null && n["Name"].InnerText == category.Name);
                    if (node != null)
                    {
                        this.Xml.RemoveChild(node);
                        result = List.Remove(category);
                    }
                }
            }

            return result;
        }
    }
}
