/*
 * Constants naming the elements and attributes of the tasklet XML. They are grouped as the task
 * root with its identifier and versions, then details and metadata, icons, properties and flags,
 * and the settings content. ItemFullName is a format string that yields an empty element of the
 * given name, for example "<Task />".
 */
namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    /// <summary>
    /// Element and attribute names of the tasklet XML (.tsk files and the task nodes of module tasks).
    /// </summary>
    internal static class StringEncryption
    {
        /// <summary>An empty element; {0} is its name.</summary>
        public const string ItemFullName = "<{0} />";
        /// <summary>
        /// The root element is "Task"; the identifier and the two version names that follow are
        /// read from it.
        /// </summary>
        public const string Tasklet = "Task";
        public const string TaskletId = "Identifier";
        public const string TaskletVersion = "Version";
        public const string TaskletMinVersion = "MinimumAutoUpgradableVersion";

        public const string TaskletNodeDetails = "TaskDetails";
        public const string TaskletEnabled = "Enabled";
        public const string TaskletLastModifiedOn = "LastModifiedOn";
        public const string TaskletName = "Name";
        public const string TaskletAddOnId = "AddOnGUID";
        public const string TaskletHelpFileId = "HelpFileGUID";
        public const string TaskletHelpFileContextId = "HelpFileContextId";
        public const string TaskletNodeMetadata = "Metadata";
        public const string TaskletSubject = "Subject";
        public const string TaskletVerb = "Verb";
        public const string TaskletVerbOrder = "VerbOrder";
        public const string TaskletCategory = "Category";
        /// <summary>
        /// CategoryPath is kept beside Category under a name marked deprecated, so older files
        /// using it can still be matched.
        /// </summary>
        public const string TaskletCategoryPathDeprecated = "CategoryPath";

        public const string TaskletNodeIcon = "Icons";
        public const string TaskletIconNode16 = "Icon16";
        public const string TaskletIconNode32 = "Icon32";
        /// <summary>
        /// Both icon nodes carry their value in the same Key attribute.
        /// </summary>
        public const string TaskletIconAttributeKey = "Key";

        public const string TaskletNodeFlags = "TaskProperties";
        public const string TaskletNodeAutomator = "Automator";
        /// <summary>
        /// YesString is a value rather than a name: the literal text "Yes".
        /// </summary>
        public const string YesString = "Yes";
        public const string TaskletFlagsName = "Flags";
        public const string TaskletDescription = "Description";

        /// <summary>The settings element; its content child holds the encoded task data.</summary>
        public const string ItemSettings = "TaskletContent";
        /// <summary>
        /// The two texts cross over the constant names: ItemSettings is "TaskletContent" and
        /// TaskletNodeContent is "TaskSettings". Choose by the text that the XML actually uses.
        /// </summary>
        public const string TaskletNodeContent = "TaskSettings";
    }
}
