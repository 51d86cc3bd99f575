/*
 * Keeps a named license count with a total, where -1 means unlimited, and a used amount that
 * subclasses set. Available is the total minus used, or float.MaxValue when unlimited. Adding to a
 * total goes through CalculateCount, so an unlimited side stays unlimited.
 */
using System.Collections.Generic;
using System.Globalization;
using ELROVAN.Licensing.Consumers;
using ELROVAN.Licensing.Properties;

namespace ELROVAN.Licensing.Count
{
    public abstract class LicenseCount : ILicenseCount
    {
        public const int UNLIMITED = -1;

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Total { get; private set; }
        public string TotalText { get { return IsUnlimited ? Resources.Unlimited : Total.ToString(CultureInfo.InvariantCulture); } }
        public bool IsUnlimited { get { return Total.Equals(LicenseCount.UNLIMITED); } }
        /// <summary>
        /// An unlimited total also counts as containing licenses, because -1 is nonzero.
        /// </summary>
        public bool ContainsLicenses { get { return Total != 0; } }
        public float Used { get; protected set; }
        public virtual float Available { get { return IsUnlimited ? float.MaxValue : (Total - Used); } }
        public string AvailableText { get { return IsUnlimited ? Resources.Unlimited : Available.ToString(); } }
        public abstract List<ILicenseConsumer> LicenseConsumers { get; protected set; }

        protected LicenseCount(int id, string name)
            : this(id, name, 0)
        {
        }

        protected LicenseCount(int id, string name, int value)
        {
            Id = id;
            Name = name;
            Total = value;
            Used = 0;
        }

        public override string ToString()
        {
            if (IsUnlimited)
            {
                return string.Format("{0}=Unlimited", Name);
            }
            return string.Format("{0}: {1} ({2}/{3})", Name, Total, Used, Available);
        }

        public void Add(int number)
        {
            // An unlimited total is left as it is, while adding -1 to a finite total makes it
            // unlimited.
            if (!IsUnlimited)
            {
                Total = CalculateCount(Total, number);
            }
        }

        public void Reset()
        {
            // Only Total is cleared; Used keeps its value.
            Total = 0;
        }

        [System.Obsolete("Use CalculateCount", true)]
        public static int UpdateCount(int current, int add)
        {
            return LicenseCount.CalculateCount(current, add);
        }

        public static int CalculateCount(int current, int add)
        {
            // CalculateCount(5, 3) gives 8 and CalculateCount(5, -1) gives -1, while any other
            // negative add is summed, so CalculateCount(5, -2) gives 3.
            if (current == LicenseCount.UNLIMITED || add == LicenseCount.UNLIMITED)
            {
                return LicenseCount.UNLIMITED;
            }
            return current + add;
        }
    }
}
