/*
 * Adds weight queries over a list of consumer elements, finding the extremes of their weights and
 * turning a weight threshold into a comma-separated string of type ids.
 */
using System;
using System.Collections.Generic;
using GalvoMex;

namespace ELROVAN.Licensing.Consumers
{
    using System.Globalization;

    public class LicenseConsumerElementList : List<LicenseConsumerElement>
    {
        public float GetMaxWeight()
        {
            var max = float.MinValue;
            foreach (var element in this)
            {
                max = Math.Max(max, element.Weight);
            }
            return max;
        }

        public float GetMinWeight()
        {
            var min = float.MaxValue;
            foreach (var element in this)
            {
                // Weights of zero or below are skipped, so a list with no positive weight returns
                // float.MaxValue.
                if (element.Weight > 0)
                {
                    min = Math.Min(min, element.Weight);
                }
            }
            return min;
        }

        public bool ContainsZeroWeightElements { get { return this.Exists(e => e.Weight <= 0); } }

        public string GetTypesForWeight(float weight)
        {
            // A non-positive weight is only traced; the loop still runs and matches every element
            // whose weight is at least that value.
            if (weight <= 0)
            {
                ELROVANDiagnostics.TraceCriticalWithCategory("LicenseConsumerElementList.GetTypesForWeight", "LicenseConsumerElementList cannot contain elements with 0 weight.");
            }
            var types = string.Empty;
            foreach (var element in this)
            {
                if (element.Weight >= weight)
                {
                    if (!string.IsNullOrEmpty(types))
                    {
                        types += ",";
                    }
                    // Ids follow list order with the invariant culture, so types 3 and 7 give
                    // "3,7".
                    types += element.Type.ToString(CultureInfo.InvariantCulture);
                }
            }
            return types;
        }
    }
}
