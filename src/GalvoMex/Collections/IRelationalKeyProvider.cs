namespace GalvoMex.Collections
{
    /// <summary>
    /// Supplies the keys that relate subjects to their parents (see TreeCreator).
    /// </summary>
    public interface IRelationalKeyProvider<TSubject, TSubjectKey>
    {
        TSubjectKey GetKeyValueFor(TSubject item);

        TSubjectKey GetParentKeyValueFor(TSubject child);

        /// <summary>
        /// The key of the root: subjects whose parent key is this key are top-level nodes.
        /// </summary>
        TSubjectKey GetRootKey();
    }
}
