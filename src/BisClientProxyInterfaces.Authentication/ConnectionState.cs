/*
 * Connection state passed to handlers registered through SubscribeConnectionState.
 */
namespace BisClientProxyInterfaces.Authentication
{
    public enum ConnectionState
    {
        CONNECTED,
        DISCONNECTED,
        INACTIVE
    }
}
