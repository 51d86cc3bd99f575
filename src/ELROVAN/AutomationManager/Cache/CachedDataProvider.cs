using System;
using ELROVAN.AutomationManager.ObjectModel.Containers;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.DataAccess;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.Cache
{
    /// <summary>
    /// Datastore objects many workflows read: loaded on first use and kept for <see cref="Lifetime"/>.
    /// </summary>
    public class CachedDataProvider : Singleton<CachedDataProvider>
    {
        /// <summary>
        /// How long a loaded object is used before it is read again.
        /// </summary>
        public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(1);

        private CachedDataProvider()
        {
            GlobalProperties = new CachedData<ObjectModel.ComponentProperties.GlobalProperties>(ObjectModel.ComponentProperties.GlobalProperties.TryLoad, Lifetime);
            ResourceFolderTree = new CachedData<ResourceFolderTree>(ObjectModel.Containers.ResourceFolderTree.TryLoad, Lifetime);
            ModuleFolderTree = new CachedData<ModuleFolderTree>(ObjectModel.Containers.ModuleFolderTree.TryLoad, Lifetime);
            ProjectFolderTree = new CachedData<ProjectFolderTree>(ObjectModel.Containers.ProjectFolderTree.TryLoad, Lifetime);
            RunbookFolderTree = new CachedData<RunbookFolderTree>(ObjectModel.Containers.RunbookFolderTree.TryLoad, Lifetime);
            TeamFolderTree = new CachedData<TeamFolderTree>(ObjectModel.Containers.TeamFolderTree.TryLoad, Lifetime);
        }

        public CachedData<ObjectModel.ComponentProperties.GlobalProperties> GlobalProperties { get; private set; }

        public CachedData<ResourceFolderTree> ResourceFolderTree { get; private set; }

        public CachedData<ModuleFolderTree> ModuleFolderTree { get; private set; }

        public CachedData<ProjectFolderTree> ProjectFolderTree { get; private set; }

        public CachedData<RunbookFolderTree> RunbookFolderTree { get; private set; }

        public CachedData<TeamFolderTree> TeamFolderTree { get; private set; }
    }

    /// <summary>
    /// One cached object with the function that loads it from the datastore.
    /// </summary>
    public class CachedData<T> where T : class
    {
        public delegate Result Loader(IDbClient dbClient, out T value);

        private readonly Loader _loader;
        private readonly TimeSpan _lifetime;
        private readonly object _lock = new object();
        private T _value;
        private DateTime _expiresUtc;

        public CachedData(Loader loader, TimeSpan lifetime)
        {
            _loader = loader;
            _lifetime = lifetime;
        }

        /// <summary>
        /// Gets the object, loading it with a client of the datastore's pool when it is not cached.
        /// </summary>
        public Result TryGet(out T value)
        {
            if (TryGetCached(out value))
            {
                return new DataOKResult(1);
            }

            IDbClient dbClient = null;
            try
            {
                var result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGet(dbClient, out value);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return new FailedResult(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets the object, loading it with <paramref name="dbClient"/> when it is not cached.
        /// </summary>
        public Result TryGet(IDbClient dbClient, out T value)
        {
            lock (_lock)
            {
                if (TryGetCached(out value))
                {
                    return new DataOKResult(1);
                }

                var result = _loader(dbClient, out value);
                if (result && value != null)
                {
                    _value = value;
                    _expiresUtc = DateTime.UtcNow + _lifetime;
                }

                return result;
            }
        }

        private bool TryGetCached(out T value)
        {
            lock (_lock)
            {
                value = _value != null && DateTime.UtcNow < _expiresUtc ? _value : null;
                return value != null;
            }
        }
    }
}
