/*
 * Holds a dispatcher host name and port, parsed from a "host:port" string or given separately.
 * Equality is decided by the formatted host:port text.
 */
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public class DispatcherAddress
    {
        public string HostName { get; private set; }

        public int Port { get; private set; }

        public DispatcherAddress(string host)
            : this(host, 3163)
        {
            // The chained constructor has already set both values, and this body overwrites them.
            // For example, "srv01:4000" gives srv01 and port 4000, while "srv01" keeps port 3163.
            if (host.Contains(":"))
            {
                // Only the first two parts are used, so any text after a second colon is dropped.
                string[] hostSplit = host.Split(':');
                HostName = hostSplit[0];
                Port = hostSplit[1].ToInt();
            }
            else
            {
                HostName = host;
                Port = 3163;
            }
        }

        public DispatcherAddress(string host, int port)
        {
            HostName = host;
            Port = port;
        }

        public bool Equals(DispatcherAddress address)
        {
            // This is an ordinal, case-sensitive text comparison, so host names that differ only
            // in case are unequal.
            return ToString().Equals(address.ToString());
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", HostName, Port);
        }

    }
}
