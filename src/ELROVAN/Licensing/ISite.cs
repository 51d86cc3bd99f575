using System;
using System.Xml;

namespace ELROVAN.Licensing
{
    /// <summary>
    /// A site in License space.
    /// </summary>
    public interface ISite
    {
        Guid SiteId { get; }
        string SiteName { get; }
        XmlDocument LastActivationRequest { get; set; }
        Activation Activation { get; set; }
        DateTime? EvaluationStartDate { get; set; }
    }
}
