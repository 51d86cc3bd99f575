namespace ELROVAN.Licensing.Data
{
    /// <summary>
    /// XML names used in complimentary license documents.
    /// </summary>
    public static class XmlConstants
    {
        public const string DigitalLicenseSignature = "DigitalLicenseSignature";
        public const string AdmiUUID = "AdmiUUID";
        public const string UDIDCode = "UDIDCode";
        public const string ProductVersionAttribute = "ProductVersion";
    }
}
