/*
 * Holds cloud configuration settings as nullable values, so a setting that was never filled in
 * stays null rather than reading as false or zero. The first four properties carry MapperProperty
 * numbers 1 to 4, and the remaining five carry no such attribute.
 */
using System.Collections.ObjectModel;
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.Mdm
{
    public class CloudConfiguration
    {
        [MapperProperty(1)]
        public bool? IsMDMUnremovable
        {
            get;
            set;
        }

        [MapperProperty(2)]
        public bool? IsMandatory
        {
            get;
            set;
        }

        [MapperProperty(3)]
        public Collection<string> SkipSetup
        {
            get;
            set;
        }

        [MapperProperty(4)]
        public bool? AllowPairing
        {
            get;
            set;
        }

        public bool? CloudConfigurationUIComplete
        {
            get;
            set;
        }

        public int? ConfigurationSource
        {
            get;
            set;
        }

        public bool? ConfigurationWasApplied
        {
            get;
            set;
        }

        public bool? IsSupervised
        {
            get;
            set;
        }

        public bool? PostSetupProfileWasInstalled
        {
            get;
            set;
        }
    }
}
