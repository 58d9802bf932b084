/*
 * Read-only view of a status property list parsed from XML that exposes its PercentComplete,
 * Status and Error keys.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System.Text;

namespace Dalrilor.Devices.iOS
{
    internal class StatusPropertyList : PropertyList
    {
        public StatusPropertyList(string xml)
            : base(xml)
        {
        }

        public long PercentComplete => this.GetInt16("PercentComplete");

        public string Status => this.GetString("Status");

        public string Error => this.GetString("Error");
    }
}
