/*
 * Builds an MDM request whose RequestType is fixed to Escalate and which carries a supervisor
 * certificate as raw bytes.
 */
namespace Dalrilor.Devices.iOS.Mdm
{
    internal class EscalateRequest : MdmRequest
    {
        public EscalateRequest()
        {
            this.RequestType = "Escalate";
        }

        public byte[] SupervisorCertificate
        {
            get;
            set;
        }
    }
}
