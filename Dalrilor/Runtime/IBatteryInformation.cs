/*
 * Battery state IDeviceProvider.GetBatteryInformation returns: charge level, power source,
 * presence.
 */
namespace Dalrilor.Runtime
{
    public interface IBatteryInformation
    {
        int ChargeLevel { get; }

        bool ExternalPower { get; }

        bool Charging { get; }

        bool Present { get; }
    }
}
