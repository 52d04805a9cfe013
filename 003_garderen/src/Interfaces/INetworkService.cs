/*
 * Reports connectivity and air-mode status and exposes a platform context.
 */
namespace garderen.Interfaces
{
    public interface INetworkService
    {
        object GetContext();

        bool IsOnline();

        bool IsOnAirMode();
    }
}
