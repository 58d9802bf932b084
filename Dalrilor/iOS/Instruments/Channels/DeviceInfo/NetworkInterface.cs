/*
 * Pairs an interface name with its description; ToString renders them as "Name (Description)".
 */
namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    public class NetworkInterface
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Name + " (" + Description + ")";
        }
    }
}
