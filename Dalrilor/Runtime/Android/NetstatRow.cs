/*
 * Carries one netstat row's protocol, local and foreign endpoints, and connection state as
 * settable properties.
 */
using System.Net;

namespace Dalrilor.Runtime.Android
{
    public class NetstatRow
    {
        public string Protocol { get; set; }

        public IPEndPoint LocalAddress { get; set; }

        public IPEndPoint ForeignAddress { get; set; }

        public string State { get; set; }
    }
}
