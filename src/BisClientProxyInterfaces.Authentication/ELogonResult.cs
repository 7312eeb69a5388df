namespace BisClientProxyInterfaces.Authentication
{
    /// <summary>
    /// Result code of the native logon calls; any other code is a refusal.
    /// </summary>
    public enum ELogonResult : uint
    {
        RESULT_SUCCESS = 0
    }
}
