/*
 * Holds a list of dispatcher addresses and renders them as host:port text, which is also how two
 * lists are compared for equality.
 */
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public class DispatcherAddressList : List<DispatcherAddress>
    {
        public DispatcherAddressList() {}

        public DispatcherAddressList(IEnumerable<DispatcherAddress> values)
        {
            AddRange(values);
        }

        public bool Equals(DispatcherAddressList list)
        {
            // Equality is by rendered text, so the same addresses in a different order compare
            // unequal.
            return ToString().Equals(list.ToString());
        }

        public override String ToString()
        {
            String value = String.Empty;

            foreach (DispatcherAddress address in this)
            {
                if (!String.IsNullOrEmpty(value))
                    value += @"";

                // Each address renders as HostName:Port, e.g. host a with port 80 gives a:80.
                value += String.Format("{0}:{1}", address.HostName, address.Port);
            }

            return value;
        }
    }
}
