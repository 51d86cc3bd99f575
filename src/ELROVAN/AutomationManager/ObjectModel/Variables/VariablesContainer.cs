/*
 * Holds variables and their categories as XML under one node and resolves lookups through a chain
 * of parent containers. A container built without a parent is the root: only it may add variables
 * and add or remove categories, and only it creates a missing Categories node. Lookups by id or
 * name check the local collections first and then recurse up the parent chain. Listings append
 * parent entries whose Guid is not already present, so local entries shadow inherited ones.
 * UpdateVariable is how a child container gains its own copy of an inherited variable.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
	#region Namespace Imports

	using System;
	using System.Collections.Generic;
	using System.Xml;

	#endregion

	public class VariablesContainer
	{
        #region PROPERTIES

        /// <summary>
        /// The node that the Categories and Variables nodes live under; when the constructor
        /// receives null, it is the root element of a newly created document.
        /// </summary>
        public XmlNode Xml
        {
            get;
            private set;
		}

		private VariablesContainer Parent
		{
			get;
			set;
		}

		private Variables Variables
		{
			get;
			set;
		}

		/// <summary>
		/// Stays null for a child container whose XML has no Categories node, which is why the
		/// category methods test it and fall back to the parent.
		/// </summary>
		private VariableCategories Categories
		{
			get;
			set;
		}

		public bool AllowAddVariables
		{
			get;
			private set;
		}

		public bool AllowAddRemoveCategories
		{
			get;
			private set;
		}

		#endregion

		#region CONSTRUCTOR

		public VariablesContainer(XmlNode xml) :
	        this(xml, null)
        {
        }

        public VariablesContainer(XmlNode xml, VariablesContainer parent)
        {
	        if (xml == null)
	        {
		        // A null node is replaced by a standalone document, so the container always has a
		        // node to read from and write to.
		        xml = GalvoMex.XmlOperations.CreateDocument("<ConstantsContainer/>").DocumentElement;
	        }

	        this.Xml = xml;

	        this.Parent = parent;
	        // Both permission flags depend only on whether a parent was passed, so they are fixed
	        // at construction and cannot change later.
	        this.AllowAddRemoveCategories = parent == null;

	        XmlNode categoriesXml = xml.SelectSingleNode("Categories");
			this.AllowAddVariables = parent == null;
	        // Only the root creates a missing Categories node; a child without one keeps
	        // Categories null and relies on the parent for category lookups.
	        if (categoriesXml == null && this.AllowAddRemoveCategories)
	        {
		        categoriesXml = GalvoMex.XmlOperations.CreateNode(xml, "Categories");
			}

	        if (categoriesXml != null)
	        {
		        this.Categories = new VariableCategories(categoriesXml);
	        }
	        
	        var variablesXml = xml.SelectSingleNode("Variables");
	        // The Variables node is created for every container, root or child, so Variables is
	        // always set once construction finishes.
	        if (variablesXml == null)
	        {
		        variablesXml = GalvoMex.XmlOperations.CreateNode(xml, "Variables");
			}

	        // The collection receives the parent container and this container's Categories, which
	        // may be null for a child.
	        this.Variables = new Variables(variablesXml, this.Parent, this.Categories);
        }

		#endregion

        #region METHODS

        #region VARIABLES

        /// <summary>
        /// Checks only this container's own variables, unlike GetVariable, which also searches the
        /// parents.
        /// </summary>
        public bool VariableExists(Guid settingId)
        {
	        return this.Variables.Exists(settingId);
        }

        /// <summary>
        /// Searches locally, then asks the parent, which repeats the same steps, so the first match
        /// found walking up the chain wins; passing false limits the search to this container.
        /// </summary>
        public IVariable GetVariable(Guid variableId, bool includeParentCategories = true)
        {
	        IVariable variable = null;
	        if (this.Variables != null)
	        {
		        variable = this.Variables.Get(variableId);
	        }

	        if (variable == null && includeParentCategories)
	        {
		        if (this.Parent != null)
		        {
			        variable = this.Parent.GetVariable(variableId, true);
		        }
	        }

	        return variable;
        }

        public IVariable GetVariable(string variableName, bool includeParentCategories = true)
        {
	        IVariable variable = null;
	        if (this.Variables != null)
	        {
		        variable = this.Variables.Get(variableName);
	        }

	        if (variable == null && includeParentCategories)
	        {
		        if (this.Parent != null)
		        {
			        variable = this.Parent.GetVariable(variableName, true);
		        }
	        }

	        return variable;
        }

        /// <summary>
        /// Local variables come first, and each inherited variable is appended only if no entry
        /// with the same Guid exists yet; for example, local {A} with parent {A', B}, where A'
        /// shares A's Guid, yields {A, B}.
        /// </summary>
        public IEnumerable<IVariable> GetVariables(bool includeParentVariables = true)
        {
	        var ret = new List<IVariable>();
	        if (this.Variables != null)
	        {
		        ret = new List<IVariable>(this.Variables.GetAll());
	        }

	        if (includeParentVariables && this.Parent != null) 
	        {
				var parentVariables = this.Parent.GetVariables(true);
		        if (parentVariables != null)
		        {
			        foreach (var variable in parentVariables)
			        {
				        if (!ret.Exists(s => s.Guid.Equals(variable.Guid)))
				        {
					        ret.Add(variable);
				        }
			        }
		        }
	        }

            return ret;
        }

        /// <summary>
        /// Uses the same merge as GetVariables, filtered to one category id at every level of the
        /// chain.
        /// </summary>
        public IEnumerable<IVariable> GetVariablesByCategory(Guid categoryId, bool includeParentVariables = true)
        {
	        var ret = new List<IVariable>();
	        if (this.Variables != null)
	        {
		        ret.AddRange(this.Variables.GetByCategory(categoryId));
	        }

	        if (includeParentVariables && this.Parent != null) 
	        {
		        var parentVariables = this.Parent.GetVariablesByCategory(categoryId, true);
		        if (parentVariables != null)
		        {
			        foreach (var variable in parentVariables)
			        {
				        if (!ret.Exists(s => s.Guid.Equals(variable.Guid)))
				        {
					        ret.Add(variable);
				        }
			        }
		        }
	        }

            return ret;
        }

        /// <summary>
        /// Returns null instead of adding when this is not the root container.
        /// </summary>
        public IVariable AddVariable(string name, string description, VariableCategory category, VariableType type, XmlNode details)
        {
	        if (!this.AllowAddVariables)
	        {
		        return null;
	        }

	        return this.Variables.Add(name, description, category, type, details);
        }

        public IVariable AddVariable(Guid variableId, string name, string description, VariableCategory category, VariableType type, XmlNode details)
        {
	        if (!this.AllowAddVariables)
	        {
		        return null;
	        }

	        return this.Variables.Add(variableId, name, description, category, type, details);
        }

        /// <summary>
        /// Updates the value of a variable identified by the variableId with the specified XML value.
        /// If the Variables collection does not have a variable with the specified variableId, it will
        /// be copied from the parent container (including its value) and the XML is updated.
        /// </summary>
        /// <param name="variableId">The ID of the variable to update.</param>
        /// <param name="value">An XmlElement representing the value to associate with the specified variable ID.</param>
        public void UpdateVariable(Guid variableId, XmlElement value)
        {
	        var count = this.Variables.Get(variableId);
	        if (count != null)
	        {
		        count.Value = VariableValue.Create(count.Type, value);
	        }
	        else
	        {
		        var setting = this.GetVariable(variableId, true);
		        if (setting != null)
		        {
			        // No AllowAddVariables check applies on this path, so a child container can
			        // hold a local override of an inherited variable; if no container in the chain
			        // knows the id, nothing happens.
			        this.Variables.Add(variableId, setting, value);
		        }
	        }
        }

        /// <summary>
        /// Removes only from this container; once a local override is removed, GetVariable finds
        /// the parent's variable again.
        /// </summary>
        public bool RemoveVariable(Guid variableId)
        {
	        return this.Variables.Remove(variableId);
        }

        #endregion
        #region CATEGORIES

        /// <summary>
        /// Resolved like GetVariable: local categories first, when the collection exists, then the
        /// parent chain.
        /// </summary>
        public VariableCategory GetCategory(Guid categoryId, bool includeParentCategories = true)
        {
	        VariableCategory category = null;
	        if (this.Categories != null)
	        {
		        category = this.Categories.Get(categoryId);
	        }

	        if (category == null && includeParentCategories)
	        {
		        if (this.Parent != null)
		        {
			        category = this.Parent.GetCategory(categoryId, true);
		        }
	        }

	        return category;
        }

        public VariableCategory GetCategory(string categoryName, bool includeParentCategories = true)
        {
	        VariableCategory category = null;
	        if (this.Categories != null)
	        {
		        category = this.Categories.Get(categoryName);
	        }

	        if (category == null && includeParentCategories)
	        {
		        if (this.Parent != null)
		        {
			        category = this.Parent.GetCategory(categoryName, true);
		        }
	        }

	        return category;
        }

        /// <summary>
        /// Local categories shadow parent categories with the same Guid, in the same way as in
        /// GetVariables.
        /// </summary>
        public IEnumerable<VariableCategory> GetCategories(bool includeParentCategories = true)
        {
	        var ret = new List<VariableCategory>();
	        if (this.Categories != null)
	        {
		        ret = new List<VariableCategory>(this.Categories.GetAll());
	        }

	        if (includeParentCategories && this.Parent != null) 
	        {
		        var parentCategories = this.Parent.GetCategories(true);
				if (parentCategories != null)
				{
					foreach (var category in parentCategories)
					{
						if (!ret.Exists(s => s.Guid.Equals(category.Guid)))
						{
							ret.Add(category);
						}
					}
				}
	        }

            return ret;
        }

        /// <summary>
        /// Returns null in a child container or when no Categories collection exists.
        /// </summary>
        public VariableCategory AddCategory(string name)
        {
	        if (this.AllowAddRemoveCategories && this.Categories != null)
	        {
		        return this.Categories.Add(name);
	        }
	        return null;
        }

        public VariableCategory AddCategory(Guid categoryId, string categoryName)
        {
	        if (this.AllowAddRemoveCategories && this.Categories != null)
	        {
		        return this.Categories.Add(categoryId, categoryName);
	        }
	        return null;
        }

        /// <summary>
        /// Renames only a category held locally; an unknown id or a missing Categories collection
        /// is silently ignored, and no permission flag is checked.
        /// </summary>
        public void UpdateCategory(Guid categoryId, string name)
        {
	        if (this.Categories != null)
	        {
		        var setting = this.Categories.Get(categoryId);
		        if (setting != null)
		        {
			        setting.Name = name;
		        }
	        }
        }

        /// <summary>
        /// Only this container's variables in the named category are moved to the category fetched
        /// as defaultCategory before removal; outside the root, or without that category, nothing
        /// changes and false is returned.
        /// </summary>
        public bool RemoveCategory(string name)
        {
	        if (this.AllowAddRemoveCategories && this.Categories != null)
	        {
		        var defaultCategory = this.Categories.Get(Guid.Empty);
		        if (defaultCategory != null)
		        {
			        foreach (var variable in this.Variables.GetByCategory(name))
			        {
				        variable.Category = defaultCategory;
			        }
			        return this.Categories.Remove(name);
		        }
	        }
	        return false;
        }

        #endregion

        #endregion
	} // Class
}
