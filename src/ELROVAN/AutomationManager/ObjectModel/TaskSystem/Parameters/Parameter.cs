using System;
using System.Diagnostics;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

// ReSharper disable once CheckNamespace

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Defines and implements a parameter of a task or another container of a taskSystem.
    /// </summary>
    public partial class Parameter : AbstractTaskSystemMember, IParameter
    {
        private ParameterValues _defaultValues; // Initialized by the setter
        private bool _isResolving;

        /// <summary>
        /// Returns a reference to the underlying XML node of the parameter.
        /// </summary>
        public XmlNode Xml { get; private set; }

        /// <summary>
        /// Stores the default parameter values. This value will be used by the container if no value is provided by a parameter link at run-time.
        /// </summary>
        public ParameterValues DefaultValues
        {
            get => _defaultValues;
            protected set
            {
                _defaultValues = value;

                if (Xml != null)
                {
                    XmlOperations.SetNodeValue(Xml, Constants.ValueOneXmlPath, _defaultValues.Value1 != null ? _defaultValues.Value1.ToString() : string.Empty);
                    XmlOperations.SetNodeValue(Xml, Constants.ValueTwoXmlPath, _defaultValues.Value2 != null ? _defaultValues.Value2.ToString() : string.Empty);
                    XmlOperations.SetNodeValue(Xml, Constants.ValueThreeXmlPath, _defaultValues.Value3 != null ? _defaultValues.Value3.ToString() : string.Empty);
                }

                if (IsLinkedFor(LinkType.Read) || IsLinkedFor(LinkType.ReadWrite))
                {
                    // values were set explicitly, so they are no longer read from the value provider
                    if (IsLinkedFor(LinkType.ReadWrite))
                        ValueDirection = LinkType.Write;
                    else
                        ValueProvider = null;
                }

                var isResolved = IsResolved;
                Unresolve();
                if (isResolved)
                    Resolve();
            }
        }

        /// <summary>
        /// Indicates whether or not the parameter was resolved.
        /// </summary>
        public bool IsResolved { get; private set; }

        /// <summary>
        /// Holds the resolved parameter values.
        /// </summary>
        public ParameterValues ResolvedValues { get; private set; }

        /// <summary>
        /// Returns True if this parameter may be mapped for output only.
        /// </summary>
        public virtual bool IsOutput() => false;

        /// <summary>
        /// Returns True if this parameter may be mapped for input only.
        /// </summary>
        public virtual bool IsInput() => false;

        /// <summary>
        /// Persists all values and value settings to the underlying XML node.
        /// </summary>
        public void PersistValues()
        {
            XmlNode nodePw = null;

            if (Xml == null)
                return;

            XmlOperations.SetNodeValue(Xml, Constants.ValueOneXmlPath, Values.Value1 != null ? Values.Value1.ToString() : string.Empty);
            XmlOperations.SetNodeValue(Xml, Constants.ValueTwoXmlPath, Values.Value2 != null ? Values.Value2.ToString() : string.Empty);
            XmlOperations.SetNodeValue(Xml, Constants.ValueThreeXmlPath, Values.Value3 != null ? Values.Value3.ToString() : string.Empty);

            if (Values.Value1 == null)
                return;

            if (ParameterType != ParameterType.Password)
                return;

            nodePw = Xml.SelectSingleNode(Constants.ValueOneXmlPath);

            if (Values.Value1Encrypted)
            {
                if (XmlOperations.GetAttributeValue(nodePw, Constants.ValueAttr).ToLower() == Constants.ValueEnc)
                    XmlOperations.RemoveAttribute(nodePw, Constants.ValueAttr);

                return;
            }

            if (XmlOperations.GetAttributeValue(nodePw, Constants.ValueAttr).ToLower() != Constants.ValueEnc)
                XmlOperations.SetAttributeValue(nodePw, Constants.ValueAttr, Constants.ValueEnc);
        }

        #region Properties

        /// <summary>
        /// Returns the type of the parameter.
        /// </summary>
        public ParameterType ParameterType { get; private set; }

        /// <summary>
        /// Returns the description of the parameter.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Returns the hint of the parameter. This is shown in the UI to provide a hint to the user about providing correct values for the parameter.
        /// </summary>
        public string Hint { get; private set; }

        /// <summary>
        /// Configures the options for manually providing values to the parameter in the UI.
        /// </summary>
        /// <returns>The input options object.</returns>
        public ParameterInputOptions InputOptions { get; private set; }

        /// <summary>
        /// Configures the behavior of the parameter when being prompted for values in scheduled jobs or building blocks.
        /// </summary>
        /// <returns>The options for prompting for values when being scheduled or prompted for importing a building block.</returns>
        public ParameterInputTiming InputTiming { get; private set; }

        /// <summary>
        /// Indicates whether or not the parameter is used (referenced) in at least one task checklist arguments of the task system.
        /// </summary>
        public bool IsUsed { get; set; }

        /// <summary>
        /// Indicates whether or not the parameter supports referencing values from other parameters.
        /// </summary>
        /// <remarks>Although the property is read-write, it should not be changed by any code except Taskbatch/Taskgroup persist logic to improve compatibility.</remarks>
        public bool ParseBack { get; set; }

        /// <summary>
        /// Format of a parameter reference that needs to be used when referencing an instance of this parameter from a paraemeter value of another.
        /// </summary>
        public string ReferenceFormat => string.Format(Constants.ParameterReferenceFormat, Name.Trim());

        /// <summary>
        /// The parameter value provider linked to this parameter. If it is null, the parameter will use <see cref="DefaultValues"/>.
        /// </summary>
        public IParameterValueProvider ValueProvider { get; set; }

        /// <summary>
        /// If a value provider is linked to this parameter, this field can enable or disable reading and writing values.
        /// </summary>
        public LinkType ValueDirection { get; set; }

        /// <summary>
        /// Accepts and stores a new ParameterValues object.
        /// </summary>
        public ParameterValues Values
        {
            get => IsLinkedFor(LinkType.Read) ? (ParameterValues) ValueProvider.ProvideValues(this) : ResolvedValues;
            set
            {
                DefaultValues = value;
                if (ParseBack && ValueProvider != null && IsLinkedFor(LinkType.Write))
                    ValueProvider.ProcessValues(value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        public Parameter(string name)
        {
            Xml = null;

            Name = name;
            Hint = string.Empty;
            DefaultValues = new ParameterValues(string.Empty, false);

            Description = string.Empty;

            IsUsed = false;
            ParameterType = ParameterType.Text;

            InputOptions = new ParameterInputOptions();

            InputTiming = new ParameterInputTiming();

            IsResolved = false;

            ParseBack = true;
        }

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="parameterNode">XML node defining the parameter</param>
        public Parameter(XmlNode parameterNode)
        {
            ParseBack = true;

            XmlNode inputOptionsNode = null, inputTimingNode = null;

            Xml = parameterNode;
            Name = XmlOperations.GetNodeValue(parameterNode, Constants.NameXmlPath);
            Description = XmlOperations.GetNodeValue(parameterNode, Constants.ParameterDescriptionXmlPath);

            ParameterType parameterType = XmlOperations.GetEnumNodeValue(parameterNode, Constants.TypeXmlPath, ParameterType.Text, false);
            ParameterType = parameterType;

            Hint = XmlOperations.GetNodeValue(parameterNode, Constants.HintXmlPath);

            // read input option settings
            inputOptionsNode = parameterNode.SelectSingleNode(Constants.ParameterInputOptionsXmlPath);
            InputOptions = new ParameterInputOptions()
            {
                Required = XmlOperations.GetBoolNodeValue(inputOptionsNode, Constants.ParameterInpObjRequiredXmlPath, false),
                Validation = XmlOperations.GetBoolNodeValue(inputOptionsNode, Constants.ParameterInpObjValidationXmlPath, false),
                Confirm = XmlOperations.GetBoolNodeValue(inputOptionsNode, Constants.ParameterInpObjConfirmXmlPath, false),
                Force = XmlOperations.GetBoolNodeValue(inputOptionsNode, Constants.ParameterInpObjForceXmlPath, false)
            };

            InputTiming = new ParameterInputTiming();

            // read input timing settings
            inputTimingNode = parameterNode.SelectSingleNode(Constants.ParameterInputTimingXmlPath);
            if (inputTimingNode != null)
            {
                var importBbTimingNode = inputTimingNode.SelectSingleNode(Constants.ParameterInpTimImportBbXmlPath);
                if (importBbTimingNode != null)
                {
                    InputTiming.ImportBuildingBlockSetting.Value = XmlOperations.GetBoolNodeValue(inputTimingNode, Constants.ParameterInpTimImportBbXmlPath, true);
                    InputTiming.ImportBuildingBlockSetting.ShowPrevious = XmlOperations.GetBoolAttributeValue(importBbTimingNode, Constants.ParameterInpTimObjShowPreviousXmlPath, true);
                }

                var scheduleJobTimingNode = inputTimingNode.SelectSingleNode(Constants.ParameterInpTimScheduleJobXmlPath);
                if (scheduleJobTimingNode != null)
                {
                    InputTiming.ScheduleJobSetting.Value = XmlOperations.GetBoolNodeValue(inputTimingNode, Constants.ParameterInpTimScheduleJobXmlPath, true);
                    InputTiming.ScheduleJobSetting.ShowPrevious = XmlOperations.GetBoolAttributeValue(scheduleJobTimingNode, Constants.ParameterInpTimObjShowPreviousXmlPath, true);
                }
            }

            // read default parameter value settings
            IsUsed = false;
            IsResolved = false;

            var isValueEncrypted = false;
            if (ParameterType == ParameterType.Password)
            {
                var attrValue = parameterNode.SelectSingleNode(Constants.ValueOneXmlPath) == null ? null : parameterNode.SelectSingleNode(Constants.ValueOneXmlPath).Attributes[Constants.ValueAttr];
                isValueEncrypted = attrValue == null || !attrValue.Value.Equals(Constants.ValueEnc, StringComparison.OrdinalIgnoreCase);
            }

            DefaultValues = new ParameterValues(XmlOperations.GetNodeValue(parameterNode, Constants.ValueOneXmlPath), XmlOperations.GetNodeValue(parameterNode, Constants.ValueTwoXmlPath), XmlOperations.GetNodeValue(parameterNode, Constants.ValueThreeXmlPath), isValueEncrypted);
        }

        #endregion

        /// <summary>
        /// Indicates whether or not the parameter should not be filled by the user at the input time.
        /// </summary>
        public bool NoInput
        {
            get => XmlOperations.GetBoolAttributeValue(Xml, Constants.ParameterNoInputXmlAttr, false);
            set => XmlOperations.SetBoolAttributeValue(Xml, Constants.ParameterNoInputXmlAttr, value);
        }

        /// <summary>
        /// Test if this parameter can read or write values with the provided linkType. 
        /// The actual link type must match. The "Read" and "Write" types match the "ReadWrite" link type but not the other way around.
        /// </summary>
        public bool ContainsLinkType(LinkType linkType)
        {
            return linkType switch
            {
                LinkType.Read => ValueDirection == LinkType.Read || ValueDirection == LinkType.ReadWrite,
                LinkType.Write => ValueDirection == LinkType.Write || ValueDirection == LinkType.ReadWrite,
                LinkType.ReadWrite => ValueDirection == LinkType.ReadWrite,
                _ => false
            };
        }

        /// <summary>
        /// Tests if this parameter is linked, most likely to a parameter value provider from a Trigger
        /// </summary>
        public bool IsLinked()
        {
            return ValueProvider != null;
        }

        /// <summary>
        /// Test if this parameter can be read or written with a specified link type. This checks both the link type stored in this parameter locally and the instance it is linked to. 
        /// The actual link type must match. The "Read" and "Write" types match the "ReadWrite" link type but not the other way around.
        /// </summary>
        public bool IsLinkedFor(LinkType link)
        {
            if (!IsLinked()) return false;
            switch (link)
            {
                case LinkType.Read: return ValueDirection == LinkType.Read || ValueDirection == LinkType.ReadWrite;
                case LinkType.Write: return ValueDirection == LinkType.Write || ValueDirection == LinkType.ReadWrite;
                case LinkType.ReadWrite: return ValueDirection == LinkType.ReadWrite;
            }
            return false;
        }

        [Conditional("DEBUG")]
        private void ConditionalDebugBreak()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// Unresolve the parameter values.
        /// </summary>
        public void Unresolve()
        {
            ResolvedValues = DefaultValues.Clone() as ParameterValues;
            IsResolved = false;
        }

        /// <summary>
        /// Indicates whether the parameter is prompted for at the given moment (its input timing setting).
        /// </summary>
        public virtual bool NeedsInput(ParameterAction action)
        {
            switch (action)
            {
                case ParameterAction.InputValueBB:
                    return InputTiming.ImportBuildingBlockSetting.Value;
                case ParameterAction.InputValueScheduleJob:
                    return InputTiming.ScheduleJobSetting.Value;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Resolves the parameter values: references to other parameters of the container are replaced by their values.
        /// </summary>
        public void Resolve()
        {
            if (IsResolved || _isResolving)
                return;

            _isResolving = true;
            try
            {
                AbstractTaskSystemContainer container = Container != null ? Container.Parent as AbstractTaskSystemContainer : null;
                ResolvedValues = container != null ? container.ResolveParameter(this) : DefaultValues.Clone() as ParameterValues;
                IsResolved = true;
            }
            finally
            {
                _isResolving = false;
            }
        }

        /// <summary>
        /// Verifies the usage of the parameter and updates the internal flag accordingly.
        /// </summary>
        /// <param name="parameter"></param>
        public override void VerifyParameterUsage(IParameter parameter)
        {
            base.VerifyParameterUsage(parameter);

            // check the parameter values for reference
            if (!parameter.IsUsed)
                parameter.IsUsed = Values.IsParameterUsed(parameter);
        }
    }
}
