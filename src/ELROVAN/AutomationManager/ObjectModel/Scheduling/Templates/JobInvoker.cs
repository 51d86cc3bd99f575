using System;
using System.Xml;

using GalvoMex;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// This class contains a person who has invoked the job.
    /// </summary>
    public class JobInvoker
    {
        /// <summary>
        /// Constants for the xml element names.
        /// </summary>
        private const string ELEMENT_INVOKER_TYPE = "InvokerType";
        /// <summary>
        /// The invoker ID element name constant.
        /// </summary>
        private const string ELEMENT_INVOKER_ID = "InvokerId";
        /// <summary>
        /// The invoker info element name constant.
        /// </summary>
        private const string ELEMENT_INVOKER_INFO = "InvokerInfo";

        /// <summary>
        /// The invoker type.
        /// </summary>
        public JobInvokerType InvokerType { get; private set; }

        /// <summary>
        /// The invoker ID.
        /// </summary>
        public Guid? InvokerID { get; private set; }

        /// <summary>
        /// The invoker information.
        /// </summary>
        public string InvokerInfo { get; private set; }

        /// <summary> 
        /// Initializes a new instance of the <see cref="JobInvoker"/> class.
        /// </summary>
        /// <param name="jobInvokerType">The job invoker type.</param>
        /// <param name="jobInvokerGuid">The job invoker ID.</param>
        /// <param name="jobInvokerInfo">The job invoker information.</param>
        public JobInvoker(JobInvokerType jobInvokerType, Guid? jobInvokerGuid, string jobInvokerInfo)
        {
            InvokerType = jobInvokerType;
            InvokerID = jobInvokerGuid;
            InvokerInfo = jobInvokerInfo;
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="JobInvoker"/> class.
        /// </summary>
        /// <param name="jobInvokerType">The job invoker type.</param>
        /// <param name="jobInvokerInfo">The job invoker information.</param>
        public JobInvoker(JobInvokerType jobInvokerType, string jobInvokerInfo)
            : this(jobInvokerType, null, jobInvokerInfo)
        {
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="JobInvoker"/> class.
        /// </summary>
        /// <param name="jobInvokerType">The job invoker type.</param>
        /// <param name="jobInvokerGuid">The job invoker ID.</param>
        public JobInvoker(JobInvokerType jobInvokerType, Guid? jobInvokerGuid)
            : this(jobInvokerType, jobInvokerGuid, string.Empty)
        {
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="JobInvoker"/> class.
        /// </summary>
        /// <param name="jobInvokerType">The job invoker type.</param>
        public JobInvoker(JobInvokerType jobInvokerType)
            : this(jobInvokerType, null, string.Empty)
        {
        }

        /// <summary> 
        /// Create contents of job invocation xml node.
        /// </summary>
        /// <param name="invokerNode">Node to store data in.</param>
        public void ToXml(XmlNode invokerNode)
        {
            if (InvokerID != null)
            {
                XmlOperations.SetGuidNodeValue(invokerNode, ELEMENT_INVOKER_ID, InvokerID.Value);
            }

            if (!string.IsNullOrEmpty(InvokerInfo))
            {
                XmlOperations.SetNodeValue(invokerNode, ELEMENT_INVOKER_INFO, InvokerInfo);
            }

            XmlOperations.SetEnumNodeValue<JobInvokerType>(invokerNode, ELEMENT_INVOKER_TYPE, InvokerType);
        }

        /// <summary> 
        /// Read a job invocation xml node and create a job invocation data structure.
        /// </summary>
        /// <param name="invokerNode">Node to restore data from.</param>
        public static JobInvoker CreateFromXml(XmlNode invokerNode)
        {
            Guid? invokerID = XmlOperations.NodeExist(invokerNode, ELEMENT_INVOKER_ID) ? new Guid?(XmlOperations.GetGuidNodeValue(invokerNode, ELEMENT_INVOKER_ID)) : null;
            JobInvokerType invokerType = XmlOperations.GetEnumNodeValue<JobInvokerType>(invokerNode, ELEMENT_INVOKER_TYPE, JobInvokerType.InvokeUnknown, false);
            string invokerInfo = XmlOperations.GetNodeValue(invokerNode, ELEMENT_INVOKER_INFO, string.Empty);

            return new JobInvoker(invokerType, invokerID, invokerInfo);
        }
    }
}
