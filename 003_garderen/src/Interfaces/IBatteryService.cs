/*
 * Exposes the battery charge percentage and whether the device is charging.
 */
namespace garderen.Interfaces
{
    public interface IBatteryService
    {
        int GetBatteryPercentage();

        bool BatteryInCharging();
    }
}
