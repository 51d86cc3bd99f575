namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Xml names of the links of a linked parameter.
    /// </summary>
    public static class XMLTags
    {
        /// <summary>Node holding one node per link.</summary>
        public const string PART_LINKS = "DefaultValues/Value1/ValuePath";
        public const string ATTR_REF_ELEM = "ReferenceElement";
        public const string ATTR_REF_CONT = "ReferenceContainer";
        public const string ATTR_REF_NAME = "ReferenceName";
        public const string ATTR_LINK_TYPE = "LinkType";
    }
}
