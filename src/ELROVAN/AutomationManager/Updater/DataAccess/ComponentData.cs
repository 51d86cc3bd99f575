namespace ELROVAN.AutomationManager.Updater.DataAccess
{
    /// <summary>
    /// A registered component (dispatcher or console) as listed by <see cref="DataStore.TryGetComponents"/>.
    /// </summary>
    public class ComponentData
    {
        public ComponentData(string id, long version, string hostName)
        {
            Id = id;
            Version = version;
            HostName = hostName;
        }

        public string Id { get; private set; }

        public long Version { get; private set; }

        public string HostName { get; private set; }

        /// <summary>"DISPATCHER" or "CONSOLE".</summary>
        public string Type { get; set; }
    }
}
