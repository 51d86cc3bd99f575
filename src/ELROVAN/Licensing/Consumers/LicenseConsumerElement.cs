/*
 * Holds a consumer type's id, name and per-use weight, with a use count that starts at -1 until
 * set.
 */
using System;

namespace ELROVAN.Licensing.Consumers
{
    public class LicenseConsumerElement
    {
        public int Type { get; private set; }
        public string Name { get; private set; }
        public float Weight { get; private set; }
        public int UsedCount { get; set; }

        public LicenseConsumerElement(int type, string name, float weight)
        {
            this.Type = type;
            this.Name = name;
            this.Weight = weight;
            this.UsedCount = -1;
        }

        public override string ToString()
        {
            // The weighted total rounds up: 3 uses at weight 0.5 give Ceiling(1.5) = 2.
            return string.Format("{0}, Active: {1}, Total weight: {2}", this.Name, this.UsedCount, Convert.ToInt32(Math.Ceiling(this.UsedCount * this.Weight)));
        }
    }
}
