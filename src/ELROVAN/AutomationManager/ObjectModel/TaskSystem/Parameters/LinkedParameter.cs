/*
 * A parameter that keeps links to other parameters, loaded from XML or added at runtime, and
 * passes values through them. Links are first recorded by reference key and name, and Attach later
 * binds each matching live parameter to its link. ApplyLinks and UnapplyLinks set a shared flag.
 * While that flag is set, new links and newly attached parameters are applied at once; otherwise
 * they wait for the next ApplyLinks. Whether the parameter counts as input or output comes only
 * from its link types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    public class LinkedParameter : Parameter, ILinkedParameter
    {
        public bool LinksApplied { get; private set; }

        /// <summary>
        /// Yields each link lazily, so callers get a read-only view of _links.
        /// </summary>
        public IEnumerable<ParameterLinkInfo> Links
        {
            get
            {
                foreach (var linkInfo in _links)
                {
                    yield return linkInfo;
                }
            }
        }

        private readonly ParameterLinkInfoList _links = new ParameterLinkInfoList();

        public LinkedParameter(string name) : base(name)
        {
        }

        public LinkedParameter(XmlNode parameterNode) : base(parameterNode)
        {
            var linksNode = parameterNode.SelectSingleNode($"./{XMLTags.PART_LINKS}");
            if (linksNode == null) return;

            foreach (XmlNode linkNode in linksNode.ChildNodes)
            {
                var referenceElementGuid = linkNode.GetGuidAttributeValue(XMLTags.ATTR_REF_ELEM);
                var referenceContainers = linkNode.GetAttributeValue(XMLTags.ATTR_REF_CONT);
                var referenceName = linkNode.GetNodeValue(XMLTags.ATTR_REF_NAME);
                // Read is the fallback link type passed in for this attribute.
                var linkType = linkNode.GetEnumAttributeValue(XMLTags.ATTR_LINK_TYPE, LinkType.Read);

                // Duplicates are keyed on element GUID, name and link type only, so two links that
                // differ only in containers keep just the first.
                if (_links.Find(referenceElementGuid, referenceName, linkType) != null) continue;

                _links.Add(new ParameterLinkInfo(referenceElementGuid, referenceContainers, referenceName, linkType));
            }
        }

        /// <summary>
        /// Unlike XML loading, this adds the link without a duplicate check.
        /// </summary>
        public void AddLink(IParameter parameter, LinkType linkType)
        {
            var linkInfo = new ParameterLinkInfo(parameter, linkType);
            _links.Add(linkInfo);

            if (LinksApplied)
            {
                linkInfo.ApplyLinks(this);
            }
        }

        public void Attach(IParameter parameter)
        {
            // Matches on the key of the parameter's container's parent plus its name; a parameter
            // with no matching link is ignored.
            var linkInfo = _links.Find(parameter.Container.Parent.Key, parameter.Name);
            if (linkInfo == null) return;

            linkInfo.AddParameter(parameter);

            if (LinksApplied)
            {
                linkInfo.ApplyLinks(this);
            }
        }

        public void ApplyLinks()
        {
            foreach (var linkInfo in Links)
            {
                linkInfo.ApplyLinks(this);
            }

            LinksApplied = true;
        }

        public void UnapplyLinks()
        {
            foreach (var linkInfo in Links)
            {
                linkInfo.UnapplyLinks();
            }

            LinksApplied = false;
        }

        public object ProvideValues(IParameter parameter)
        {
            // Without a provider, the resolved values are returned; otherwise the provider is
            // asked on behalf of this parameter.
            return ValueProvider == null ? ResolvedValues : ValueProvider.ProvideValues(this);
        }

        public void ProcessValues(ParameterValues values)
        {
            if (ValueProvider == null)
            {
                // Without a provider, incoming values become the defaults.
                DefaultValues = values;
            }
            else
            {
                ValueProvider.ProcessValues(values);
            }
        }

        public override bool NeedsInput(ParameterAction action)
        {
            var needInput = base.NeedsInput(action);
            if (needInput) return true;

            var checkLinks = false;

            // Linked parameters are consulted only when the timing setting for this action is
            // enabled; any other action never checks links.
            if (action == ParameterAction.InputValueBB)
                checkLinks = InputTiming.ImportBuildingBlockSetting.Value;
            else if (action == ParameterAction.InputValueScheduleJob)
                checkLinks = InputTiming.ScheduleJobSetting.Value;

            if (!checkLinks) return needInput;

            foreach (var linkInfo in Links)
            {
                foreach (var parameter in linkInfo.Parameters)
                {
                    needInput |= parameter.NeedsInput(action);
                }
            }

            return needInput;
        }

        public override bool IsOutput()
        {
            // ReadWrite counts as both input and output, Write only as output and Read only as
            // input; None counts as neither.
            return Links.Any(linkInfo => linkInfo.LinkType == LinkType.ReadWrite || linkInfo.LinkType == LinkType.Write);
        }

        public override bool IsInput()
        {
            return Links.Any(linkInfo => linkInfo.LinkType == LinkType.ReadWrite || linkInfo.LinkType == LinkType.Read);
        }

        public void RemoveLink(System.Guid referenceGuid)
        {
            foreach (var linkInfo in _links)
            {
                // Only the first link to this GUID changes, and it stays in the list with type
                // None, so it no longer counts as input or output.
                if (linkInfo.LinkedTo.Equals(referenceGuid))
                {
                    linkInfo.LinkType = LinkType.None;
                    break;
                }
            }
        }

    }
}
