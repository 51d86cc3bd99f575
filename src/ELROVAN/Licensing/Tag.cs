/*
 * Names of the elements and attributes used in license XML, kept as string constants in the nested
 * Licensing class and referenced as Tag.Licensing.Name. Nothing here reads or writes XML; the
 * constants only keep each spelling in one place.
 */
namespace ELROVAN.Licensing
{
    /// <summary>
    /// XML names used in license documents.
    /// </summary>
    public static class Tag
    {
        public static class Licensing
        {
            public const string LicensedTo = "LicensedTo";
            public const string LicensedBy = "LicensedBy";
            public const string Reseller = "Reseller";
            public const string Distributor = "Distributor";
            public const string PurchaseOrder = "PurchaseOrder";
            public const string Address = "Address";
            public const string Phone = "Phone";
            /// <summary>
            /// Constants with a Node prefix hold a shorter name than the constant itself, for
            /// example NodeLicense is "License".
            /// </summary>
            public const string NodeLicense = "License";
            public const string Code = "Code";
            public const string Edition = "Edition";
            public const string Type = "Type";
            public const string Internal = "Internal";
            public const string Product = "Product";
            public const string CLPContract = "CLPContract";
            public const string StartDate = "StartDate";
            public const string Year = "Year";
            public const string Month = "Month";
            public const string Day = "Day";
            public const string Users = "Users";
            public const string NodeAssurance = "Assurance";
            public const string NodeCount = "Count";
            public const string Value = "Value";
        }
    }
}
