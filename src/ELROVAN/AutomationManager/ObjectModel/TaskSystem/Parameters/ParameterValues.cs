using System;
using GalvoMex;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    [Serializable]
    public class ParameterValues : ICloneable
    {
        #region Properties

        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public bool Value1Encrypted { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValues"/> class.
        /// </summary>
        /// <param name="value">The value.</param>      
        public ParameterValues(string value, bool encrypted = false)
        {
            Value1 = value;
            Value2 = string.Empty;
            Value3 = string.Empty;
            Value1Encrypted = encrypted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValues"/> class.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value1Encrypted">if set to <see langword="true" /> [value1 encrypted].</param>
        public ParameterValues(string value1, string value2, bool value1Encrypted = false)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = string.Empty;
            Value1Encrypted = value1Encrypted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValues"/> class.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value3">The value3.</param>
        /// <param name="value1Encrypted">if set to <see langword="true" /> [value1 encrypted].</param>
        public ParameterValues(string value1, string value2, string value3, bool value1Encrypted = false)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value1Encrypted = value1Encrypted;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether referenceformat or parameter name of specified parameter is used in a value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public bool IsParameterUsed(IParameter parameter)
        {
            bool result = false;

            result = result || ((!string.IsNullOrWhiteSpace(Value1)) && Value1.Contains(parameter.ReferenceFormat, StringComparison.OrdinalIgnoreCase));
            result = result || (!(string.IsNullOrWhiteSpace(Value2)) && Value2.Contains(parameter.ReferenceFormat, StringComparison.OrdinalIgnoreCase));
            result = result || (!(string.IsNullOrWhiteSpace(Value3)) && Value3.Contains(parameter.ReferenceFormat, StringComparison.OrdinalIgnoreCase));

            return result;
        }

        /// <summary>
        /// Creates a copy of the ParameterValues object.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new ParameterValues(Value1, Value2, Value3, Value1Encrypted);
        }

        #endregion
    }
}
