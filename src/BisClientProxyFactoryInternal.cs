/*
 * Keeps one factory for the process that builds client proxies and files each under the value its
 * GetClientInstance returns, so BisClientProxy.DoDispose can take it out again. Creation and
 * removal share one lock.
 */
using System.Collections.Generic;

namespace BisClientProxyImpl
{
    /// <summary>
    /// Internal : Used by BisClientProxy for factory version of BisClientAssembly
    /// </summary>
    class BisClientProxyFactoryInternal
    {
        private static BisClientProxyFactoryInternal _Instance = null;

        /// <summary>
        /// Returns the same factory to every caller, since the field is only set while still null.
        /// </summary>
        public static BisClientProxyFactoryInternal Instance()
        {
            if (_Instance == null)
            {
                // Only the first of two concurrent first calls stores its factory.
                System.Threading.Interlocked.CompareExchange(ref _Instance, new BisClientProxyFactoryInternal(), null);
            }
            return _Instance;
        }

        object _ClientIdLock = new object();
        SortedList<long, BisClientProxy> _ClientInstances = new SortedList<long, BisClientProxy>();


        public BisClientProxyInterfaces.IClientProxy CreateNewClient()
        {
            lock (_ClientIdLock)
            { 
                 BisClientProxy client = new BisClientProxy();
                 // SortedList.Add throws on a key already present, so two clients reporting the
                 // same instance value cannot both be held.
                 _ClientInstances.Add(client.GetClientInstance(), client);
                return client;
            }
        }

        public BisClientProxyInterfaces.IClientProxy CreateNewClient(string remoteComputer)
        {
            lock (_ClientIdLock)
            { 
                BisClientProxy client = new BisClientProxy(remoteComputer);
                _ClientInstances.Add(client.GetClientInstance(), client);
                return client;
            }
        }

        public void RemoveClient(BisClientProxyInterfaces.IClientProxy client)
        {
            lock (_ClientIdLock)
            {
                long clientInstance = (client as BisClientProxy).GetClientInstance();
                // A key that is absent, as after an earlier removal, is left alone, so removing
                // twice does nothing.
                if (_ClientInstances.ContainsKey(clientInstance))
                {
                    _ClientInstances.Remove(clientInstance);
                }
            }
        }
    }
}
