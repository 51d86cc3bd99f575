/*
 * Holds who a scheduling template applies to: a list of WhoItem entries plus a single IsTeam flag.
 * Constructors build the list from team members, agent or team metadata, GUIDs,
 * semicolon-separated GUID and name strings, or existing items. They set IsTeam from the kind of
 * input, from a passed flag, or from a member. GetGuids and GetNames flatten the list back to
 * semicolon-separated strings. ToXml writes the list to an XML node, and CreateFromXml rebuilds it
 * from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Components;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhoSettings
    {
        private const string ELEMENT_IS_TEAM = "IsTeam";
        private const string ELEMENT_ITEMS = "Items";
        private const string ELEMENT_ITEM = "Item";

        public bool IsTeam { get; private set; }
        public List<WhoItem> Items { get { return _items; } }
        /// <summary>
        /// True as soon as the list holds one item, whatever IsTeam says.
        /// </summary>
        public bool HasMembers { get { return Items.Any(); } }
        private readonly List<WhoItem> _items = new List<WhoItem>();

        public WhoSettings() { IsTeam = false; }
        public WhoSettings(ITeamMember member) : this()
        {
            if (member == null) return;
            var item = new WhoItem(member);
            Items.Add(item);
            IsTeam = member.IsTeam;
        }
        /// <summary>
        /// IsTeam ends up as the flag of the last member enumerated. An empty or null sequence
        /// leaves it false.
        /// </summary>
        public WhoSettings(IEnumerable<ITeamMember> members) : this()
        {
            if (members == null) return;
            foreach (var member in members)
            {
                var item = new WhoItem(member);
                Items.Add(item);
                IsTeam = member.IsTeam;
            }
        }

        public WhoSettings(IAgentMetaData agent) : this()
        {
            if (agent == null) return;
            var item = new WhoItem(agent);
            Items.Add(item);
            IsTeam = false;
        }
        /// <summary>
        /// IsTeam is set to false after the loop, so an empty sequence still yields false.
        /// </summary>
        public WhoSettings(IEnumerable<IAgentMetaData> agents) : this()
        {
            if (agents == null) return;
            foreach (var agent in agents)
            {
                var item = new WhoItem(agent);
                Items.Add(item);
            }
            IsTeam = false;
        }

        public WhoSettings(ITeamMetaData team) : this()
        {
            if (team == null) return;
            var item = new WhoItem(team);
            Items.Add(item);
            IsTeam = true;
        }
        /// <summary>
        /// IsTeam becomes true even for an empty sequence, but a null sequence returns early and
        /// leaves it false.
        /// </summary>
        public WhoSettings(IEnumerable<ITeamMetaData> teams) : this()
        {
            if (teams == null) return;
            foreach (var team in teams)
            {
                var item = new WhoItem(team);
                Items.Add(item);
            }
            IsTeam = true;
        }

        public WhoSettings(string whoGuids, bool isTeam)
        {
            IsTeam = isTeam;
            if (!string.IsNullOrEmpty(whoGuids))
            {
                // Every segment becomes an item, including empty ones: "a;b;" splits into three
                // segments and so gives three items.
                var ids = whoGuids.Split(';');
                for (int z = 0; z < ids.Length; z++)
                {
                    var item = new WhoItem(ids[z].Trim().ToGuid(), string.Empty, isTeam);
                    Items.Add(item);
                }
            }
        }
        public WhoSettings(Guid whoGuid, string whoName, bool isTeam)
        {
            IsTeam = isTeam;
            Items.Add(new WhoItem(whoGuid, whoName, isTeam));
        }
        public WhoSettings(string whoGuids, string whoNames, bool isTeam)
        {
            IsTeam = isTeam;
            if (!string.IsNullOrEmpty(whoGuids))
            {
                var ids = whoGuids.Split(';');
                var names = (whoNames ?? string.Empty).Split(';');
                // i and z advance together, so names pair with GUIDs by position. For example,
                // "g1;g2;g3" with names "A;B" gives the names A, B and an empty string. Extra
                // names are ignored.
                for (int i = 0, z = 0; z < ids.Length; z++)
                {
                    var id = ids[z];
                    var name = string.Empty;
                    if (names.Length - 1 >= i) name = names[i];
                    var item = new WhoItem(id.Trim().ToGuid(), name.Trim(), isTeam);
                    Items.Add(item);
                    i++;
                }
            }
        }
        public WhoSettings(IEnumerable<Guid> whoGuids, bool isTeam)
        {
            IsTeam = isTeam;
            if (whoGuids != null)
            {
                using (var e = whoGuids.GetEnumerator())
                {
                    while (e.MoveNext())
                    {
                        var item = new WhoItem(e.Current, string.Empty, isTeam);
                        Items.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// Items are added as given, without conversion. IsTeam comes from the first item only, and
        /// an empty sequence leaves it false.
        /// </summary>
        public WhoSettings(IEnumerable<WhoItem> whoItems) : this()
        {
            if (whoItems == null) return;
            _items.AddRange(whoItems);
            if (_items.Count <= 0) return;
            IsTeam = _items[0].IsTeam;
        }

        public string GetGuids()
        {
            var result = string.Empty;
            foreach (var item in Items)
            {
                // Each id is written with a ';' after it. For example, two items give "g1;g2;"
                // before the call below, which passes Shorten that length minus one, the length
                // without the final separator.
                result += string.Format("{0};", item.Id.ToELROVANString());
            }
            if (result.Length > 0)
                return result.Shorten(result.Length - 1);
            return string.Empty;
        }
        public string GetNames()
        {
            var result = string.Empty;
            foreach (var item in Items)
            {
                // Names are trimmed before joining, so padding stored in an item does not reach
                // the output. An item with an empty name still adds its ';'.
                result += string.Format("{0};", item.Name.Trim());
            }
            if (result.Length > 0)
                return result.Shorten(result.Length - 1);
            return string.Empty;
        }

        /// <summary>
        /// Writes the IsTeam element first, then an Items node with one Item child per entry, in
        /// list order.
        /// </summary>
        public void ToXml(XmlNode whoNode)
        {
            var isTeamNode = whoNode.SetBoolNodeValue(ELEMENT_IS_TEAM, IsTeam);
            var itemNodes = whoNode.CreateNode(ELEMENT_ITEMS);
            foreach (var item in Items)
            {
                var itemNode = itemNodes.CreateNode(ELEMENT_ITEM);
                item.ToXml(itemNode);
            }
        }

        public static WhoSettings CreateFromXml(XmlNode whoNode)
        {
            var items = new List<WhoItem>();
            // Only the Items children are read, and every child node becomes an item. The IsTeam
            // element is not read: the constructor used below takes IsTeam from the first item. A
            // missing Items node gives empty settings with IsTeam false.
            var itemsNode = whoNode.SelectSingleNode(ELEMENT_ITEMS);
            if (itemsNode != null)
            {
                foreach (XmlNode itemNode in itemsNode.ChildNodes)
                {
                    WhoItem item = WhoItem.CreateFromXml(itemNode);
                    items.Add(item);
                }
            }
            return new WhoSettings(items);
        }
    }
}
