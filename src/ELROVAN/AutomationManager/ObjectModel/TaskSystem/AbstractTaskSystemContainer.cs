using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.IO;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.DataAccess.Repository;
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Containers;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public abstract class AbstractTaskSystemContainer :
        AbstractTaskSystemMember, ITaskSystemContainer
    {
        #region Properties

        public abstract Guid JobGuid { get; }
        public abstract string JobName { get; }
        public abstract Guid RowGuid { get; }

        public abstract string Description { get; set; }

        TaskSystemMemberList<ITaskSystemMember> ITaskSystemContainer.Members { get { return this.Members; } }

        protected TaskSystemMemberList<ITaskSystemMember> Members { get; set; }
        public TaskSystemMemberList<IParameter> Parameters { get; private set; }

        #endregion

        #region Constructors
        protected AbstractTaskSystemContainer()
            : base()
        {
            // Initialize the member collections
            this.Members = new TaskSystemMemberList<ITaskSystemMember>(this);
            this.Parameters = new TaskSystemMemberList<IParameter>(this);
        }
        #endregion

        #region Parameter Handling

        public virtual void AddParameter(IParameter parameter)
        {

            this.Parameters.Add(parameter);

        } // AddParameter

        public void AddParameter(XmlNode parameterNode)
        {

            // confirm my inputs
            if (parameterNode == null) { throw new ArgumentNullException("parameterNode"); }

            // check if LinkedParameter
            XmlNode valuePath = parameterNode.SelectSingleNode("DefaultValues/Value1/ValuePath");
            Parameter currentParameter = 
                valuePath != null && valuePath.HasChildNodes ? 
                    new LinkedParameter(parameterNode) as Parameter : new Parameter(parameterNode);
            this.AddParameter(currentParameter);

        } // AddParameter

        public ParameterValues ResolveParameter(Parameter parameter)
        {

            string value;
            bool valueEncrypted = false;
            bool resolveParents = false;

            // set the initial value to the expression
            value = parameter.DefaultValues.Value1;
            valueEncrypted = parameter.DefaultValues.Value1Encrypted;

            // attempt to resolve the nested parameters
            resolveParents = true;
            // as long as value contains an unresolved reference and we had at least one resolution, loop again
            while (value.Contains("{{") && resolveParents)
            {

                resolveParents = false;

                // a self-referencing expression cannot be resolved
                if (value.ToUpper().Contains(parameter.ReferenceFormat.ToUpper()))
                {
                    value = parameter.Name;
                    resolveParents = true;
                    continue;
                }

                foreach (IParameter parm in this.Parameters.FindAll(x => !x.Equals(parameter)))
                {

                    if (value.ToUpper().Contains(parm.ReferenceFormat.ToUpper()))
                    {

                        // attempt to resolve the parameter
                        parm.Resolve();
                        // replace the result in the expression with the resolved value, but keep the raw value
                        value = value.Replace(parm.ReferenceFormat, parm.Values.Value1, true);
                        // make sure to resolve the password parameter
                        if (parameter.ParameterType == ELROVAN.AutomationManager.Enums.ParameterType.Password)
                        {
                            valueEncrypted = parm.Values.Value1Encrypted;
                        }
                        resolveParents = true;

                    }

                }

            }

            return new ParameterValues(value, parameter.DefaultValues.Value2, parameter.DefaultValues.Value3, valueEncrypted);

        } // ResolveParameter

        #endregion

        #region Folder Handling
        /// <summary>
        /// Query the current connection for folders filter by
        /// folder type
        /// </summary>
        /// <param name="folderType">
        /// Type of folder to return
        /// </param>
        /// <param name="folders">
        ///  Returned list of the folder entities queried
        /// </param>
        /// <returns>
        /// Result of the query
        /// </returns>
        protected static Result TryGetFolders(
            FolderType folderType,
            out List<FolderEntity> folders)
        {

            return Folders.TryGetFolders(
                folderType,
                out folders);

        } // TryGetFolders

        /// <summary>
        /// Query the given connection for folders filter by
        /// folder type
        /// </summary>
        /// <param name="dbClient">
        /// Connection to query
        /// </param>
        /// <param name="folderType">
        /// Type of folder to return
        /// </param>
        /// <param name="folders">
        ///  Returned list of the folder entities queried
        /// </param>
        /// <returns>
        /// Result of the query
        /// </returns>
        protected static Result TryGetFolders(
            IDbClient dbClient,
            FolderType folderType,
            out List<FolderEntity> folders)
        {

            return FoldersDataAccess.TryGetData(
                dbClient,
                folderType,
                out folders);

        } // TryGetFolders
        #endregion

        /// <summary>
        /// Verify the parameter usage within the current instance
        /// and recursively by container member.
        /// </summary>
        /// <param name="parameter">Parameter usage to verify</param>
        public override void VerifyParameterUsage(IParameter parameter)
        {
            // verify the current
            base.VerifyParameterUsage(parameter);

            if (!parameter.IsUsed)
            {
                // check usage in other parameters
                foreach (IParameter parm in this.Parameters)
                {
                    if (!parameter.Equals(parm))
                    {
                        parm.VerifyParameterUsage(parameter);
                    }
                }
            }

            if (!parameter.IsUsed)
            {
                // check usage in children members of current member (processes, tasks, actions)
                foreach (ITaskSystemMember member in this.Members)
                {
                    member.VerifyParameterUsage(parameter);
                }
            }

        } // VerifyParameterUsage

    } // AbstractTaskSystemContainer
} // ELROVAN.AutomationManager.ObjectModel.TaskSystem
