namespace BisClientProxyInterfaces.Authentication
{
    public delegate void OnConnectionStateDelegate(ConnectionState state);

    public delegate void OnDisconnectionStateLoggOffDelegate();

    public delegate void OnBisServerStatusChangedDelegate(BisServerStatus status);

    public delegate void OnAddIpToIISAccessListConfirmed(uint transactionId);

    /// <summary>
    /// Logon, logoff and the connection to the management server.
    /// </summary>
    public interface IAuthenticationProxy
    {
        /// <summary>
        /// Called with the transaction id once an address is on the web access list.
        /// </summary>
        OnAddIpToIISAccessListConfirmed OnAddIpToIISAccessListConfirmedHandler { get; set; }

        /// <summary>
        /// Period of the reconnect attempts; 0 turns them off.
        /// </summary>
        int AutoReconnectPeriodSeconds { set; }

        string GetLoggedOnUserSessionId();

        AuthenticationResult SynchronLogon(string computer, string username, string password, int timeoutSeconds,
                                           string clientproxyIP = "", bool IsEnableAutoReconnect = true);

        AuthenticationResult CheckUserAuthentication(string computer, string username, string password, int timeoutSeconds,
                                                     string clientProxyIP = "");

        AuthenticationResult ChangePassword(string computer, string username, string oldPassword, string newPassword,
                                            int timeoutSeconds, string clientProxyIP = "");

        void Logoff();

        void EmergencyLogoff();

        void SubscribeConnectionState(OnConnectionStateDelegate handler);

        void LogoffOnBISDisconnected(OnDisconnectionStateLoggOffDelegate handler);

        void AddIpToIISAccessListAsync(uint transactionId, string ipAddress);

        void SubscribeBisServerStatus(OnBisServerStatusChangedDelegate handler);
    }
}
