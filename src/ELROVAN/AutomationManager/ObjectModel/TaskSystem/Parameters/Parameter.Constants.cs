/*
 * Holds the XML names and relative paths used to read a parameter definition: name, type,
 * description, hint, up to three default values, input options, input timing, and the format of a
 * parameter reference.
 */
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    public partial class Parameter
    {
        /// <summary>
        /// Xml names of a parameter definition.
        /// </summary>
        internal static class Constants
        {
            public const string NameXmlPath = "Name";
            public const string TypeXmlPath = "Type";
            public const string ParameterDescriptionXmlPath = "Description";
            public const string HintXmlPath = "Hint";
            /// <summary>
            /// These paths are relative to the parameter node, and each default value sits under
            /// its own numbered container, Value1 to Value3.
            /// </summary>
            public const string ValueOneXmlPath = "DefaultValues/Value1/Value";
            public const string ValueTwoXmlPath = "DefaultValues/Value2/Value";
            public const string ValueThreeXmlPath = "DefaultValues/Value3/Value";
            public const string ValueAttr = "Encrypted";
            public const string ValueEnc = "true";
            /// <summary>
            /// The names from Required to ShowPrevious are child names read below the InputOptions
            /// and InputTiming nodes.
            /// </summary>
            public const string ParameterInputOptionsXmlPath = "InputOptions";
            public const string ParameterInpObjRequiredXmlPath = "Required";
            public const string ParameterInpObjValidationXmlPath = "Validation";
            public const string ParameterInpObjConfirmXmlPath = "Confirm";
            public const string ParameterInpObjForceXmlPath = "Force";
            public const string ParameterInputTimingXmlPath = "InputTiming";
            public const string ParameterInpTimImportBbXmlPath = "ImportBuildingBlock";
            public const string ParameterInpTimScheduleJobXmlPath = "ScheduleJob";
            public const string ParameterInpTimObjShowPreviousXmlPath = "ShowPrevious";
            public const string ParameterNoInputXmlAttr = "NoInput";
            /// <summary>
            /// Each doubled brace is an escape in string.Format, so formatting with "Path" yields
            /// {{Path}}: four opening braces become two, and four closing braces become two.
            /// </summary>
            public const string ParameterReferenceFormat = "{{{{{0}}}}}";
        }
    }
}
