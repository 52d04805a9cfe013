/*
 * Lists the connectivity and login states the network layer can report.
 */
namespace garderen.Helpers
{
    public enum NetworkStates
    {
        Online,
        InternetUnavailable,
        ServerUnavailable,
        LoginRenewed,
        LoginNeeded,
        AirMode,
        SlowConnection
    }
}
