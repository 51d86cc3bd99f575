namespace GalvoMex
{
    /// <summary>
    /// Information taken from an assembly's attributes and file (see AssemblyInfoFactory).
    /// </summary>
    public interface IAssemblyInfo
    {
        string Title { get; }

        string Copyright { get; }

        string FileVersion { get; }

        string Product { get; }

        string Company { get; }

        string Description { get; }

        string Trademark { get; }

        string InformationalVersion { get; }

        string Version { get; }

        string Location { get; }

        string Directory { get; }

        string FileName { get; }
    }
}
