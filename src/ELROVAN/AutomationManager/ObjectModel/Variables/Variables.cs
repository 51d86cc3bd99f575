/*
 * Holds the variables stored under one XML element and keeps that element and an in-memory list in
 * step. Each child node becomes either a top-level variable tied to a category, or a variable tied
 * to a parent variable looked up through VariablesContainer and given that parent's type. Add
 * writes a new Variable child before wrapping it, and Remove deletes the child node before the
 * list entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalvoMex;

using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    public class Variables
    {
        private XmlNode Xml { get; set; }
        private List<IVariable> List { get; set; }

        public Variables(XmlNode xml, VariablesContainer parentSettings, VariableCategories categories)
        {
            Xml = xml;

            List = new List<IVariable>();

            if (xml != null && xml.HasChildNodes)
            {
                foreach (XmlNode node in xml.ChildNodes)
                {
                    IVariable variable = null;

                    // A CategoryGUID child marks a top-level variable. Categories passed in
                    // directly take precedence, and only when they are absent is the category
                    // looked up through parentSettings.
                    if (XmlOperations.NodeExist(node, "CategoryGUID"))
                    {
                        System.Guid categoryId = XmlOperations.GetGuidNodeValue(node, "CategoryGUID");

                        VariableCategory category = null;
                        if (categories != null) { category = categories.Get(categoryId); }
                        else
                        {
                            if (parentSettings != null) { category = parentSettings.GetCategory(categoryId, true); }
                        }
                        
                        // VariableType.Text is passed as the default for the Type value.
                        VariableType type = XmlOperations.GetEnumNodeValue(node, "Type", VariableType.Text, false);
                        variable = VariableFactory.Create(type, node, category);
                    }
                    else
                    {
                        // Without parentSettings, a node lacking CategoryGUID is left null and
                        // skipped by the check below.
                        if (parentSettings != null)
                        {
                            System.Guid guid = XmlOperations.GetGuidNodeValue(node, "GUID");

                            IVariable tempVariable = parentSettings.GetVariable(guid, true);
                            // The type comes from the parent variable with the same GUID, not from
                            // this node.
                            variable = VariableFactory.Create(tempVariable.Type, node, tempVariable);
                        }
                    }
                 
                    if (variable == null) { continue; }
                    
                    // When two nodes share a GUID, only the first is kept in the list, though both
                    // stay in the XML.
                    bool exist = List.Exists(cs => cs.Guid.Equals(variable.Guid));
                    if (!exist) { List.Add(variable); }
                }
            }
        }

        public bool Exists(System.Guid settingId)
        {
            return List.Exists(s => s.Guid.Equals(settingId));
        }

        public IVariable Add(string name, string description, VariableCategory category, VariableType type, XmlNode details)
        {
            return this.Add(System.Guid.NewGuid(), name, description, category, type, details);
        }

        /// <summary>
        /// Returns null without touching the XML when variableId is already present. Otherwise it
        /// writes GUID, Name, Description, Type and CategoryGUID children and wraps the new node as
        /// a top-level variable.
        /// </summary>
        public IVariable Add(System.Guid variableId, string name, string description, VariableCategory category, VariableType type, XmlNode details)
        {
            IVariable result = null;

            if (this.List != null)
            {
                bool exist = this.Exists(variableId);
                if (!exist)
                {
                    XmlNode node = XmlOperations.CreateNode(this.Xml, "Variable");
                    XmlOperations.CreateGuidNode(node, "GUID", variableId);
                    XmlOperations.CreateNode(node, "Name", name);
                    XmlOperations.CreateNode(node, "Description", description);
                    XmlOperations.CreateEnumNode(node, "Type", type);
                    XmlOperations.CreateGuidNode(node, "CategoryGUID", category.Guid);

                    if (this.Xml.OwnerDocument != null)
                    {
                        if (details != null)
                        {
                            // ImportNode makes a deep copy of details in this element's document,
                            // because XmlNode.AppendChild rejects a node that belongs to a
                            // different document.
                            node.AppendChild(this.Xml.OwnerDocument.ImportNode(details, true));
                        }
                    }
                    
                    result = VariableFactory.Create(type, node, category);
                    if (result != null)
                    {
                        List.Add(result);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Creates a child variable whose node stores only its GUID plus any details, while the
        /// type and the parent link come from parent, as in the constructor.
        /// </summary>
        public IVariable Add(System.Guid settingId, IVariable parent, XmlNode details)
        {
            IVariable result = null;

            if (List != null)
            {
                XmlNode node = XmlOperations.CreateNode(Xml, "Variable");
                XmlOperations.CreateGuidNode(node, "GUID", settingId);

                if (Xml.OwnerDocument != null)
                {
                    if (details != null) { node.AppendChild(Xml.OwnerDocument.ImportNode(details, true)); }
                }

                result = VariableFactory.Create(parent.Type, node, parent);
                if (result != null)
                {
                    List.Add(result);
                }
            }

            return result;
        }

        public IEnumerable<IVariable> GetAll()
        {
            return this.List;
        }
        public IEnumerable<IVariable> GetByCategory(System.Guid categoryId)
        {
            // The Where query is evaluated lazily, so it reflects the list as it is when
            // enumerated.
            return this.List.Where(s => s.Category.Guid.Equals(categoryId));
        }
        public IEnumerable<IVariable> GetByCategory(string categoryName)
        {
            return this.List.Where(s => s.Category.Name.ToLowerInvariant().Equals(categoryName.ToLowerInvariant()));
        }

        public IVariable Get(System.Guid variableId)
        {
            if (this.List == null) { return null; }

            return List.SingleOrDefault(s => s.Guid.Equals(variableId));
        }
        public IVariable Get(string name)
        {
            if (this.List == null) { return null; }

            // The name match ignores letter case, so "Path" and "PATH" find the same variable.
            // SingleOrDefault throws if more than one matches.
            return List.SingleOrDefault(s => s.Name.ToLowerInvariant().Equals(name.ToLowerInvariant()));
        }

        public bool Remove(System.Guid variableId)
        {
            bool result = false;

            if (this.List != null)
            {
                IVariable variable = this.Get(variableId);
                if (variable != null && this.Xml != null)
                {
                    // The XPath compares the GUID child's text with variableId.ToELROVANString(),
                    // so the node is found only when that text matches. The list entry is removed
                    // only after its node has been removed.
                    XmlNode node = this.Xml.SelectSingleNode(string.Format("Variable[GUID='{0}']", variableId.ToELROVANString()));
                    if (node != null)
                    {
                        this.Xml.RemoveChild(node);
                        result = List.Remove(variable);
                    }
                }
            }

            return result;
        }
    }
}
