using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators
{
    /// <summary>
    /// Main evaluator class.
    /// </summary>
    public class Evaluator : ExpressionContainerBase
    {
        /// <summary>
        /// Gets or sets the query results XML.
        /// </summary>
        /// <value>
        /// The query results XML.
        /// </value>
        public XmlNode QueryResultsXml { get; set; }
    }
}
