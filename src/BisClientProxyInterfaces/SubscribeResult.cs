namespace BisClientProxyInterfaces
{
    /// <summary>
    /// Result of an OPC current value subscription.
    /// </summary>
    public enum SubscribeResult
    {
        eFailed,
        esSuccess,
        esUnableToDecodeAddress,
        esNoValueProviderFound
    }
}
