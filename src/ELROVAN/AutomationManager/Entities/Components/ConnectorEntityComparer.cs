/*
 * Sorts connectors by the integer value of their Type in ascending order, so connectors of the
 * same type compare as equal.
 */
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class ConnectorEntityComparer : IComparer<ConnectorEntity>
    {
        public int Compare(ConnectorEntity x, ConnectorEntity y)
        {
            return ((int) x.Type).CompareTo((int) y.Type);
        }
    }
}
