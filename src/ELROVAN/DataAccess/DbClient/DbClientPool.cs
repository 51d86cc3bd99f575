/*
 * Hands out connected IDbClient instances for one set of connection settings and keeps returned
 * ones on a stack for reuse. A request first tries to pop an idle client under the lock, otherwise
 * creates one through DbClientFactory outside the lock, and then connects it either way. A
 * returned client has any pending transaction rolled back and is pushed back if the pool is open
 * and holds fewer than 16 idle clients; otherwise it is disposed. Dispose marks the pool closed
 * and disposes the idle clients, so clients returned after that are disposed instead of kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Hands out connected database clients for one datastore and keeps the returned ones for reuse.
    /// </summary>
    public sealed class DbClientPool : IDisposable
    {
        /// <summary>
        /// Cap on idle clients kept; the 17th client returned while 16 are idle is disposed, not
        /// stored.
        /// </summary>
        private const int MAX_IDLE_CLIENTS = 16;

        /// <summary>
        /// Guards both _idleClients and _disposed, so a pop, push or drain never runs alongside
        /// another one.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// A stack, so the most recently returned client is handed out first.
        /// </summary>
        private readonly Stack<IDbClient> _idleClients = new Stack<IDbClient>();
        private readonly IConnectionSettings _connectionSettings;
        private readonly ITableNameProvider _tableNameProvider;
        private readonly PerfCounterManager _perfCounterManager;
        /// <summary>
        /// Passed to DbClientFactory as the owner of every client this pool creates.
        /// </summary>
        private readonly Guid _poolId = Guid.NewGuid();
        private bool _disposed;

        public DbClientPool(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider)
        {
            if (connectionSettings == null)
            {
                throw new ArgumentNullException("connectionSettings");
            }

            _connectionSettings = connectionSettings;
            _tableNameProvider = tableNameProvider;
            // The counter set is named after the current process, and its DBClientCounter is given
            // to each created client.
            _perfCounterManager = new PerfCounterManager(Process.GetCurrentProcess().ProcessName);
        }

        /// <summary>
        /// A connected client; give it back with <see cref="ReturnClient"/>.
        /// </summary>
        public Result TryGetClient(out IDbClient dbClient)
        {
            dbClient = null;
            Result result;

            try
            {
                lock (_lock)
                {
                    // Thrown inside the try, so the caller gets a FailedResult and never sees the
                    // exception itself.
                    if (_disposed)
                    {
                        throw new ObjectDisposedException(GetType().Name);
                    }
                    if (_idleClients.Count > 0)
                    {
                        dbClient = _idleClients.Pop();
                    }
                }

                // Creation happens outside the lock, so a slow create does not block other callers
                // from taking or returning clients.
                if (dbClient == null)
                {
                    result = DbClientFactory.TryCreate(_connectionSettings, _tableNameProvider,
                        _perfCounterManager.DBClientCounter, _poolId, out dbClient);
                    if (!result)
                    {
                        return result;
                    }
                }

                // Run on pooled clients too, since a returned client may have lost or closed its
                // connection.
                result = dbClient.TryConnect();
                if (!result)
                {
                    // A client that cannot connect is disposed here and never reaches the pool;
                    // the caller gets null with the failed result.
                    dbClient.Dispose();
                    dbClient = null;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                // Covers an exception after a client was popped or created, so that client is not
                // left undisposed.
                if (dbClient != null)
                {
                    dbClient.Dispose();
                    dbClient = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes a client back; a transaction the caller left pending is rolled back. A client whose connection
        /// was closed is kept too: <see cref="TryGetClient"/> reconnects it.
        /// </summary>
        public void ReturnClient(ref IDbClient dbClient)
        {
            if (dbClient == null)
            {
                return;
            }

            IDbClient client = dbClient;
            // The caller's reference is cleared before anything can fail, so the caller cannot
            // keep using a client the pool now owns or has disposed.
            dbClient = null;
            try
            {
                // Rolled back before the push, so the next caller never inherits another caller's
                // open transaction.
                if (client.TransactionPending)
                {
                    ELROVANDiagnostics.TraceWarning("A database client was returned to the pool with a pending transaction; it is rolled back.");
                    client.RollbackTransaction();
                }

                lock (_lock)
                {
                    if (!_disposed && _idleClients.Count < MAX_IDLE_CLIENTS)
                    {
                        _idleClients.Push(client);
                        // Nulling the local keeps the finally block from disposing a client that
                        // is now in the pool.
                        client = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Reached when the pool is closed, when it is full, or when the rollback threw; in
                // each case the client is disposed.
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Whether the datastore can be reached.
        /// </summary>
        /// <param name="newConnection">True to test with a new connection instead of a pooled one.</param>
        public bool TryConnect(bool newConnection)
        {
            IDbClient dbClient = null;
            Result result;
            try
            {
                if (newConnection)
                {
                    result = DbClientFactory.TryCreate(_connectionSettings, _tableNameProvider,
                        _perfCounterManager.DBClientCounter, _poolId, out dbClient);
                    // With a fresh client the test ends by disposing it, so dbClient is null by
                    // the time ReturnClient runs in the finally.
                    if (result)
                    {
                        result = dbClient.TryConnect();
                    }
                    if (dbClient != null)
                    {
                        dbClient.Dispose();
                        dbClient = null;
                    }
                }
                else
                {
                    // With a pooled client the test leaves it connected, and the finally hands it
                    // back for reuse.
                    result = TryGetClient(out dbClient);
                }
            }
            finally
            {
                ReturnClient(ref dbClient);
            }
            return result;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Set under the lock before the drain, so a ReturnClient waiting on the lock sees
                // the flag and disposes its client.
                _disposed = true;
                while (_idleClients.Count > 0)
                {
                    _idleClients.Pop().Dispose();
                }
            }
        }
    }
}
