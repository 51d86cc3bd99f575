namespace ELROVAN.AutomationManager.Updater.Uploader
{
    /// <summary>
    /// Texts of the tasklet lists; the first four are also the keys of their icons in UploaderForm.imgList16.
    /// </summary>
    internal static class TranslatedText
    {
        public const string Tasklet = "Tasklet";
        public const string Upgrade = "Upgrade";
        public const string Downgrade = "Downgrade";
        public const string Overwrite = "Overwrite";
        /// <summary>{0} current version, {1} version in the package.</summary>
        public const string IncreasedVersionFormatString = "{0} -> {1}";
        /// <summary>Image key of an icon with an overlay: {0} icon key, {1} overlay key.</summary>
        public const string ListSubtextFormat = "{0}_{1}";
    }
}
