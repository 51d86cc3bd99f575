namespace GalvoMex.Registry
{
    /// <summary>
    /// Registry value types: the values of <see cref="Microsoft.Win32.RegistryValueKind"/> (same numbers) plus the
    /// native types it does not name.
    /// </summary>
    public enum ExtendedRegistryValueKind
    {
        None = -1,
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        DWordBigEndian = 5,
        Link = 6,
        MultiString = 7,
        ResourceList = 8,
        FullResourceDescriptor = 9,
        ResourceRequirementsList = 10,
        QWord = 11
    }
}
