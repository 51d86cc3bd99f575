/*
 * Builds an in-memory index of trust entities keyed by truster and trustee, so that one pair can
 * be looked up. The parameterless TryLoad borrows a pooled database client and hands it back in a
 * finally block. It then calls the overload that loads the entities through TrustDataAccess and
 * passes them to TryCreate. Failures become FailedResult values rather than exceptions, and the
 * out dictionary stays null on failure.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Trusts;
using ELROVAN.AutomationManager.Entities.Trusts;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.ObjectModel.Trusts
{
    public class TrustDictionary
    {
        #region Properties

        public int Count
        {
            get
            {
                return _trusts.Count;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The key is an ordered pair, so trust is directional: (A, B) and (B, A) are separate
        /// entries.
        /// </summary>
        readonly Dictionary<KeyValuePair<Guid, Guid>, TrustEntity> _trusts = new Dictionary<KeyValuePair<Guid, Guid>, TrustEntity>();

        #endregion
        
        #region Constructors

        /// <summary>
        /// Private, so instances come only from TryCreate, which turns the null-argument exception
        /// and the exception Dictionary.Add throws on a duplicate truster/trustee pair into a
        /// failed result.
        /// </summary>
        private TrustDictionary(IEnumerable<TrustEntity> trustEntities)
        {
            if (trustEntities == null)
                throw new ArgumentNullException("trustEntities");

            foreach (TrustEntity trust in trustEntities)
            {
                _trusts.Add(new KeyValuePair<Guid, Guid>(trust.Truster, trust.Trustee), trust);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false and leaves entity at its default when no trust exists for this exact
        /// truster-to-trustee order.
        /// </summary>
        public bool TryGetTrustInformation(Guid trusterId, Guid trusteeId, out TrustEntity entity)
        {
            return _trusts.TryGetValue(new KeyValuePair<Guid, Guid>(trusterId, trusteeId), out entity);
        }

        #endregion

        #region Static Methods

        public static Result TryLoad(out TrustDictionary trustDictionary)
        {
            trustDictionary = null;
            IDbClient dbClient = null;
            Result result;
            try
            {
                // The Result is tested directly as a truth value, so loading runs only when a
                // client was obtained.
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryLoad(dbClient, out trustDictionary);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                result = new FailedResult(e);
            }
            finally
            {
                // Runs even when getting a client failed, and passes the variable by reference.
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        public static Result TryLoad(IDbClient dbClient, out TrustDictionary trustDictionary)
        {
            trustDictionary = null;
            List<TrustEntity> trusts;
            Result result = TrustDataAccess.TryLoad(out trusts);
            if (result)
                result = TryCreate(trusts, out trustDictionary);
            return result;
        }

        /// <summary>
        /// On any exception trustDictionary stays null and the exception is both reported to
        /// ExceptionHandler and wrapped in the returned FailedResult.
        /// </summary>
        public static Result TryCreate(IEnumerable<TrustEntity> trustEntities, out TrustDictionary trustDictionary)
        {
            trustDictionary = null;
            Result result;
            try
            {
                trustDictionary = new TrustDictionary(trustEntities);
                result = new DataOKResult(1);
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        #endregion
    }
}
