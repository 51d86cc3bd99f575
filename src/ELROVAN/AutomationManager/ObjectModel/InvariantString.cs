namespace ELROVAN.AutomationManager.ObjectModel
{
    /// <summary>
    /// Fixed (not translated) xml names of the object model.
    /// </summary>
    public static class InvariantString
    {
        /// <summary>Node of the settings xml holding the variables container (see GenericProperties.AutomationProperties).</summary>
        public const string VariablesNodeName = "variablescontainer";
    }
}
