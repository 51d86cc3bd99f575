/*
 * Describes a link to a parameter, by name, of an object given by key and type, with a direction,
 * and collects the parameter objects that take part in it. ApplyLinks gives each collected
 * parameter the provider and this LinkType; UnapplyLinks clears only the provider, leaving
 * ValueDirection as it was.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    public class ParameterLinkInfo
    {
        public Guid LinkedTo { get; private set; }

        public string LinkedToType { get; private set; }

        public string ParameterName { get; private set; }

        public LinkType LinkType { get; set; }

        public IEnumerable<IParameter> Parameters
        {
            get
            {
                foreach (var parameter in _parameters)
                {
                    yield return parameter;
                }
            }
        }

        private readonly List<IParameter> _parameters = new List<IParameter>();

        public ParameterLinkInfo(Guid linkedTo, string linkedToType, string parameterName, LinkType linkType)
        {
            LinkedTo = linkedTo;
            LinkedToType = linkedToType;
            ParameterName = parameterName;
            LinkType = linkType;
        }

        public ParameterLinkInfo(IParameter parameter, LinkType linkType)
        {
            // Needs parameter.Container and its Parent to be set; the link points at that parent's
            // key and type.
            LinkedTo = parameter.Container.Parent.Key;
            LinkedToType = parameter.Container.Parent.Type;
            ParameterName = parameter.Name;
            LinkType = linkType;

            AddParameter(parameter);
        }

        public void AddParameter(IParameter parameter)
        {
            // Contains is checked first, so adding the same parameter twice keeps one entry.
            if (!_parameters.Contains(parameter))
                _parameters.Add(parameter);
        }

        public void ApplyLinks(IParameterValueProvider valueProvider)
        {
            foreach (var p in Parameters)
            {
                p.ValueProvider = valueProvider;
                // LinkType is read at apply time, so changing it afterwards needs another
                // ApplyLinks call.
                p.ValueDirection = LinkType;
            }
        }

        public void UnapplyLinks()
        {
            foreach (var p in Parameters)
            {
                p.ValueProvider = null;
            }
        }
    }
}
