/*
 * Holds encoded content bytes and task bytes together with their X.509 key information. The
 * constructor stores all three references as given, and the private setters keep them from being
 * reassigned later.
 */
using System.Security.Cryptography.Xml;

namespace ELROVAN.AutomationManager.Tasklets
{
    public class TaskletContent
    {
        public byte[] EncodedTaskData { get; private set; }

        public byte[] EncodedContentData { get; private set; }

        public KeyInfoX509Data KeyInfoX509 { get; private set; }

        public TaskletContent(byte[] encodedContentData, byte[] encodedTaskData, KeyInfoX509Data keyInfoX509)
        {
            EncodedContentData = encodedContentData;
            EncodedTaskData = encodedTaskData;
            KeyInfoX509 = keyInfoX509;
        }
    }
}
