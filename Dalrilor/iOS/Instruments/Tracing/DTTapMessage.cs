/*
 * MapperProperty attributes bind the short keys "k", "tv" and "heart" to K, TV and Heart.
 */
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.iOS.Instruments.Tracing
{
    public class DTTapMessage
    {
        [MapperProperty("k")]
        public int K { get; set; }

        [MapperProperty("tv")]
        public int TV { get; set; }

        [MapperProperty("heart")]
        public long Heart { get; set; }
    }
}
