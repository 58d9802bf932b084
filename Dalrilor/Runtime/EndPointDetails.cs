using System.Collections.Generic;
using System.Net;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Connection details for a running Mobile Mate application.
    /// </summary>
    public class EndPointDetails : Dictionary<EndPointType, EndPoint>, IRunningAppConnectionInfo
    {
    }
}
