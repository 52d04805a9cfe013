/*
 * Classifies connectivity into NetworkStates values and caches the latest result in a static
 * field. UpdateState first asks the injected INetworkService whether the device is online and only
 * then pings the server. A null reply, an unauthorized reply, a refused connection and other web
 * errors each map to their own state. An unauthorized reply triggers a silent re-login with the
 * stored credentials. Service must be assigned before any call.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using garderen.Interfaces;
using garderen.Network;

namespace garderen.Helpers
{
    public class NetworkHelper
    {
        /// <summary>
        /// Last computed state, shared by all callers and written only by UpdateState.
        /// GetLatestState returns it without any network check.
        /// </summary>
        private static NetworkStates state;

        public static INetworkService Service { get; set; }

        /// <summary>
        /// Always refreshes first, so each call pings the server whenever the device reports itself
        /// online.
        /// </summary>
        public async static Task<bool> IsOnline()
        {
            Logger.Info("Enter");
            await NetworkHelper.UpdateState();
            return state == NetworkStates.Online;
        }

        public static bool IsOnAirMode()
        {
            Logger.Info("Enter");
            return Service.IsOnAirMode();
        }

        public static NetworkStates GetLatestState()
        {
            Logger.Info("Enter");
            return state;
        }

        public async static Task UpdateState()
        {
            Logger.Info("Enter");
            if (!Service.IsOnline())
            {
                state = NetworkStates.InternetUnavailable;
            }
            else
            {
                state = await IsServerAvailableAsync();
            }
            Logger.Info("State: {0}", state);
        }

        /// <summary>
        /// Only WebException is caught. Any other exception from the ping propagates to the caller
        /// of UpdateState and leaves state unchanged.
        /// </summary>
        private async static Task<NetworkStates> IsServerAvailableAsync()
        {
            Logger.Info("Enter");
            try
            {
                var response = await Services.GetContentAsync("ping");
                if(response == null)
                {
                    Logger.Warn("ServerUnavailable!");
                    return NetworkStates.ServerUnavailable;
                }
                Logger.Info("Online");
                return NetworkStates.Online;
            }
            catch (WebException ex)
            {
                Logger.Warn(ex, "Web exception");
                if (UserHelper.IsUnauthorized(ex))
                {
                    Logger.Warn("Unauthorized");
                    // A successful re-login reports LoginRenewed rather than Online, so callers
                    // can tell that a new login took place.
                    if (await TryLoginAsync())
                    {
                        Logger.Warn("LoginRenewed");
                        return NetworkStates.LoginRenewed;
                    }
                    Logger.Warn("LoginNeeded");
                    return NetworkStates.LoginNeeded;
                }
                else
                {
                    // A refused connection may also come as an HttpRequestException inside.
                    if (ex.Status == WebExceptionStatus.ConnectFailure
                        || (ex.InnerException as HttpRequestException)?.HttpRequestError == HttpRequestError.ConnectionError)
                    {
                        Logger.Warn("Authorized but ServerUnavailable");
                        return NetworkStates.ServerUnavailable;
                    }
                    // Any web error other than a 401 or a refused connection, for example a
                    // timeout, counts as a slow connection.
                    Logger.Warn("Authorized but SlowConnection");
                    return NetworkStates.SlowConnection;
                }
            }
        }

        private async static Task<bool> TryLoginAsync()
        {
            Logger.Info("Enter");
            try
            {
                var username = PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_USERNAME);
                var password = PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_PASSWORD);
                // Both stored values must be non-empty. Otherwise it returns false without a
                // server call, which leads to LoginNeeded.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    Logger.Info("Login again");
                    Services.ResetTokens();
                    return await UserHelper.LoginAsync(username, password);
                }
                return false;
            }
            catch (WebException ex)
            {
                Logger.Warn(ex, "LoginAsync");
                return false;
            }
        }
    }
}
