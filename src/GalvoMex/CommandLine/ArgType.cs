namespace GalvoMex.CommandLine
{
    /// <summary>
    /// Kind of a command line argument bound by <see cref="CmdLineArgAttribute"/>.
    /// </summary>
    public enum ArgType
    {
        /// <summary>A switch without value (bool property): true when present.</summary>
        Flag,

        /// <summary>A key with a value, "key:value" / "key=value" (or "key value" when space is a separator; string property).</summary>
        KeyValue
    }
}
