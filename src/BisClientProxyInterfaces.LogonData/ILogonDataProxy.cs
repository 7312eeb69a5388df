namespace BisClientProxyInterfaces.LogonData
{
    /// <summary>
    /// The logged-on operator's permission and divisions.
    /// </summary>
    public interface ILogonDataProxy
    {
        LogonData ReadLogonData();
    }
}
