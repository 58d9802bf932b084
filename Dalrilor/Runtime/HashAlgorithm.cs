/*
 * Selects the digest algorithm IDeviceProvider.GetHash uses for a device path.
 */
namespace Dalrilor.Runtime
{
    public enum HashAlgorithm
    {
        Sha1,

        MD5
    }
}
