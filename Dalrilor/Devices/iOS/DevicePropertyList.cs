/*
 * Wraps the device property dictionary in typed properties, each tied to one fixed key. Nothing is
 * cached: every read goes back through the base class getters (GetString, GetBoolean, GetData,
 * GetInt32, GetInt64 and others), and every conversion, such as parsing a Version, an AppleVersion
 * or a Uri, is redone on each access. Only DeviceName, BuildVersion, ProductType, ProductVersion,
 * SerialNumber and UniqueDeviceID have setters, and all of them write strings through SetString.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Encapsulates the device properties as returned by <see cref="LockDownClient.GetDeviceProperties"/>
    /// </summary>
    public class DevicePropertyList : PropertyList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyList"/> class.
        /// </summary>
        public DevicePropertyList()
            : base(new NSDictionary(), false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyList"/> class.
        /// </summary>
        /// <param name="xml">The XML code.</param>
        public DevicePropertyList(string xml)
            : base(xml)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyList"/> class.
        /// </summary>
        /// <param name="dict">The dictionary for wich to wrap.</param>
        public DevicePropertyList(NSDictionary dict)
            : base(dict)
        {
        }

        public string ActivationState => GetString("ActivationState");

        public bool ActivationStateAcknowledged => GetBoolean("ActivationStateAcknowledged");

        /// <summary>
        /// A new Uri is built on every read, so a stored value that is not an absolute URI makes
        /// this getter throw UriFormatException.
        /// </summary>
        public Uri ActivityURL => new Uri(GetString("ActivityURL"));

        public string BasebandBootloaderVersion => GetString("BasebandBootloaderVersion");
        public byte[] BasebandSerialNumber => GetData("BasebandSerialNumber");
        public string BasebandStatus => GetString("BasebandStatus");
        public string BasebandVersion => GetString("BasebandVersion");
        public string BluetoothAddress => GetString("BluetoothAddress");
        /// <summary>
        /// The value is read through GetInt16 and widened to long, so any value that fits in a
        /// short is returned unchanged.
        /// </summary>
        public long BoardId => GetInt16("BoardId");

        /// <summary>
        /// Every read parses the stored text again with AppleVersion.Parse, and a write stores the
        /// ToString form. Setting null passes null to SetString through the null-conditional
        /// operator.
        /// </summary>
        public virtual AppleVersion BuildVersion
        {
            get => AppleVersion.Parse(GetString("BuildVersion"));
            set => SetString("BuildVersion", value?.ToString());
        }

        public string CPUArchitecture => GetString("CPUArchitecture");
        public int ChipID => GetInt32("ChipID");
        public string DeviceClass => GetString("DeviceClass");
        public string DeviceColor => GetString("DeviceColor");

        /// <summary>
        /// DeviceName, BuildVersion, ProductVersion and UniqueDeviceID are the only virtual
        /// members, so a subclass can replace how these four are read or written.
        /// </summary>
        public virtual string DeviceName
        {
            get => GetString("DeviceName");
            set => SetString("DeviceName", value);
        }

        public byte[] DevicePublicKey => GetData("DevicePublicKey");
        public long DieID => GetInt64("DieID");
        public string EthernetAddress => GetString("EthernetAddress");
        public string FirmwareVersion => GetString("FirmwareVersion");
        public string HardwareModel => GetString("HardwareModel");
        public string HardwarePlatform => GetString("HardwarePlatform");
        public string InternationalMobileEquipmentIdentity => GetString("InternationalMobileEquipmentIdentity");
        public string InternationalMobileSubscriberIdentity => GetString("InternationalMobileSubscriberIdentity");
        public string MLBSerialNumber => GetString("MLBSerialNumber");
        public string ModelNumber => GetString("ModelNumber");
        public string PartitionType => GetString("PartitionType");
        public bool PasswordProtected => GetBoolean("PasswordProtected");
        public string PhoneNumber => GetString("PhoneNumber");

        public string ProductType
        {
            get => GetString("ProductType");
            set => SetString("ProductType", value);
        }

        /// <summary>
        /// Every read builds a new Version from the stored text, so "11.2.6" gives Major 11, Minor
        /// 2 and Build 6. DeveloperImage.Get matches images on Major and Minor only. Text that
        /// Version cannot parse makes the getter throw.
        /// </summary>
        public virtual Version ProductVersion
        {
            get => new Version(GetString("ProductVersion"));
            set => SetString("ProductVersion", value?.ToString());
        }

        public bool ProductionSOC => GetBoolean("ProductionSOC");
        public string ProtocolVersion => GetString("ProtocolVersion");
        public byte[] ProximitySensorCalibration => GetData("ProximitySensorCalibration");
        public string RegionInfo => GetString("RegionInfo");
        public bool SBLockdownEverRegisteredKey => GetBoolean("SBLockdownEverRegisteredKey");
        /// <summary>
        /// The key is spelled "SIMStatus", which differs in casing from the property name; any code
        /// that reads the dictionary directly must use the key as spelled.
        /// </summary>
        public string SimStatus => GetString("SIMStatus");

        public string SerialNumber
        {
            get => GetString("SerialNumber");
            set => SetString("SerialNumber", value);
        }

        public byte[] SoftwareBehavior => GetData("SoftwareBehavior");
        public string SoftwareBundleVersion => GetString("SoftwareBundleVersion");
        /// <summary>
        /// The array is read through GetLongArray, so each family comes back as a long value.
        /// </summary>
        public IEnumerable<long> SupportedDeviceFamilies => GetLongArray("SupportedDeviceFamilies");
        public bool TelephonyCapability => GetBoolean("TelephonyCapability");
        public double TimeIntervalSince1970 => GetDouble("TimeIntervalSince1970");
        public string TimeZone => GetString("TimeZone");
        public double TimeZoneOffsetFromUTC => GetDouble("TimeZoneOffsetFromUTC");
        public bool TrustedHostAttached => GetBoolean("TrustedHostAttached");
        public long UniqueChipID => GetInt64("UniqueChipID");

        public virtual string UniqueDeviceID
        {
            get => GetString("UniqueDeviceID");
            set => SetString("UniqueDeviceID", value);
        }

        public bool UseRaptorCerts => GetBoolean("UseRaptorCerts");
        public bool Uses24HourClock => GetBoolean("Uses24HourClock");
        /// <summary>
        /// Unlike the other Boolean properties, which use GetBoolean, this one returns bool?, so
        /// its result can be null.
        /// </summary>
        public bool? WeDelivered => GetNullableBoolean("WeDelivered");
        public string WiFiAddress => GetString("WiFiAddress");
    }
}
