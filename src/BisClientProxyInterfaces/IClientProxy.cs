using BisClientProxyInterfaces.Authentication;
using BisClientProxyInterfaces.Documents;
using BisClientProxyInterfaces.Entities;
using BisClientProxyInterfaces.LogonData;
using Ixdalin.BIS.AlarmMessageProcessingNet;

namespace BisClientProxyInterfaces
{
    /// <summary>
    /// A client of the management server and its sub-proxies.
    /// </summary>
    public interface IClientProxy
    {
        IAuthenticationProxy Authentication { get; }

        IEntitiesProxy Entities { get; }

        IDocumentsProxy Documents { get; }

        IAlarmMessageProcessing AlarmMessages { get; }

        ILogonDataProxy LogonData { get; }

        /// <summary>
        /// Logs off and releases the native client.
        /// </summary>
        void Shutdown();
    }
}
