namespace ELROVAN.Licensing.Count
{
    /// <summary>
    /// A number of licenses of one kind.
    /// </summary>
    public interface ILicenseCount
    {
        int Id { get; }
        string Name { get; }
        int Total { get; }
        bool ContainsLicenses { get; }
    }
}
