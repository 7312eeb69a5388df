/*
 * Server status passed to an OnBisServerStatusChangedDelegate; its single value reports a
 * configuration change.
 */
namespace BisClientProxyInterfaces.Authentication
{
    public enum BisServerStatus
    {
        BIS_CONFIGURATION_CHANGED
    }
}
