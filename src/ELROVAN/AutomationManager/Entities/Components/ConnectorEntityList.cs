/*
 * Named list of connectors; the second constructor copies the items of a given sequence into the
 * new list.
 */
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class ConnectorEntityList : List<ConnectorEntity>
    {
        public ConnectorEntityList() {}
        public ConnectorEntityList(IEnumerable<ConnectorEntity> list) : base(list) {}
    }
}
