/*
 * Keeps license counts keyed by their Id in a dictionary guarded by one lock. The indexer returns
 * the stored count, or creates one with a zero total through the subclass's CreateCount and stores
 * it, so reading an unknown id adds an entry. Adding a count whose Id is already present replaces
 * the old one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.Licensing.Count
{
    public abstract class LicenseCountList<T> : IEnumerable<T>
        where T : class, ILicenseCount
    {
        private readonly Dictionary<int, T> _list;
        private readonly object _listLock = new object();

        public bool ContainsLicenses
        {
            get
            {
                lock (this._listLock)
                {
                    return this._list.Values.Any(licenseCount => licenseCount.ContainsLicenses);
                }
            }
        }

        protected LicenseCountList()
        {
            this._list = new Dictionary<int, T>();
        }

        public bool TryGetCount(int typeId, out T count)
        {
            lock (this._listLock)
            {
                return this._list.TryGetValue(typeId, out count);
            }
        }

        #region ILicenseCountList members

        public T this[int typeId]
        {
            get
            {
                T count;
                // The lock is reentrant for the same thread, so the nested TryGetCount and Add
                // calls take it again without blocking, and holding it across lookup and insert
                // stops two threads from creating the same id twice.
                lock (this._listLock)
                {
                    if (!this.TryGetCount(typeId, out count))
                    {
                        count = this.CreateCount(typeId, 0);
                        // A null from CreateCount goes back to the caller without being stored.
                        if (count != null)
                        {
                            this.Add(count);
                        }
                    }
                }
                return count;
            }
        }

        protected abstract T CreateCount(int typeId, int count);

        public void Add(T type)
        {
            lock (this._listLock)
            {
                T count;
                if (this.TryGetCount(type.Id, out count))
                {
                    _list.Remove(type.Id);
                }
                _list.Add(type.Id, type);
            }
        }

        public void AddRange(IEnumerable<T> types)
        {
            lock (this._listLock)
            {
                foreach (T type in types)
                {
                    this.Add(type);
                }
            }
        }

        public void Clear()
        {
            lock (this._listLock)
            {
                this._list.Clear();
            }
        }

        #endregion

        #region IEnumerable members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (var item in this._list)
            {
                yield return item.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the generic one through covariance, since T is a
            // reference type implementing ILicenseCount.
            return ((IEnumerable<ILicenseCount>)this).GetEnumerator();
        }

        #endregion
    }
}
