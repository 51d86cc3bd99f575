namespace ELROVAN.Licensing.Data
{
    /// <summary>
    /// Messages reported by the license server side checks.
    /// </summary>
    public static class TextMapKey
    {
        public const string Server_InvalidLicenseSignature = "The license signature is not valid.";
        public const string Server_InvalidLicenseContent = "The license content is not valid.";
        public const string Server_ComplimentaryLicenseNotLoaded = "The complimentary license could not be loaded.";
    }
}
