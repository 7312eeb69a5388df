namespace BisClientProxyInterfaces.Authentication
{
    /// <summary>
    /// Result of a logon, a credentials check or a password change.
    /// </summary>
    public class AuthenticationResult
    {
        public ELogonResult ELogonResult { get; set; }

        public string AuthorizationIdentifier { get; set; }
    }
}
