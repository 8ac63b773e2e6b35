using System.Xml.Linq;

namespace PAT.BPEL.BPELObject.other
{
    /// <summary>
    /// Holds retry count, retry delay and fault-on-failure settings, plus the extension names used
    /// for failure handling.
    /// </summary>
    public class OFailureHandling
    {
        public int retryFor, retryDelay;
        public bool faultOnFailure;

        /// <summary>The extension NS.</summary>
        public static string EXTENSION_NS_URI = "http://ode.apache.org/activityRecovery";

        /// <summary>The name of a failure fault.</summary>
        public static XName FAILURE_FAULT_NAME = XName.Get("activityFailure", EXTENSION_NS_URI);

        /// <summary>The name of the extension attribute.</summary>
        public static XName FAILURE_EXT_ELEMENT = XName.Get("failureHandling", EXTENSION_NS_URI);
    }
}
