/*
 * Declares the native-facing operations a BIS client proxy uses, on top of the alarm message
 * processing operations it inherits. Many members register a native function pointer as a callback
 * (the APISetOn... methods), and others send a request whose data comes back through those
 * callbacks rather than through the return value. LogonDataProxy shows the order this needs: it
 * registers the user-data and division callbacks first, then calls APIReadLogonData and waits for
 * the callbacks to fill the result.
 */
using Ixdalin.BIS.AlarmMessageProcessingNet;
using BisClientProxyInterfaces;

namespace BisClientProxyImpl
{
    public interface IBisClientInterops : IAlarmMessageProcessingInterops
    {
        /// <summary>
        /// Connect, authentication check and password change all take the target computer,
        /// credentials, a timeout in seconds and the client proxy IP. They report their outcome as
        /// a uint code rather than a bool.
        /// </summary>
        uint APIConnectIpcClients(string computer, string username, string password,
                                    int timeoutSeconds, string clientProxyIP);                          
       
        uint APICheckUserAuthentication(string computer, string username, string password,
                                    int timeoutSeconds, string clientProxyIP);

        uint APIChangePassword(string computer, string username,
                                    string oldPassword, string newPassword, int timeoutSeconds,
                                    string clientProxyIP);


        /// <summary>
        /// Creating, fetching, disconnecting and deleting the IPC clients are separate calls.
        /// Creation takes the remote computer and returns a native handle.
        /// </summary>
        System.IntPtr APICreateIpcClients(string remoteComputer);

        System.IntPtr GetIpcClients();

        void APIDisconnectIpcClients();

        void APIDeleteIpcClients();

        System.IntPtr APIGetLoggedOnUserSessionId();

        bool APIReadOpcCurrentValue(uint device, uint group, uint detector, uint sensor);

        /// <summary>
        /// Each funct is a native function pointer, so the managed delegate behind it has to stay
        /// reachable for as long as the native side may call it.
        /// </summary>
        void APISetOnAddressIdCallBack(System.IntPtr funct);

        void APISetOnIndicateBisServersDisconnected(System.IntPtr funct);

        void APISetOnIndicateDisconnection(System.IntPtr funct);

        void APISetOnOpcCurrentValueCallBack(System.IntPtr funct);

        /// <summary>
        /// Subscribing takes the session id and an address string and returns a SubscribeResult.
        /// Unsubscribing instead needs the numeric device, group, detector and sensor parts.
        /// </summary>
        SubscribeResult APISubscribeOpcCurrentValues(string loggedOnUserSessionId, 
                                    string address);

        bool APIUnsubscribeOpcCurrentValues(string loggedOnUserSessionId, uint device, uint group, uint detector, uint sensor);

        bool APIRequestSubdevices(string rootDevice, bool recursive);

        void APISetOnNbDevicesCallBack(System.IntPtr funct);

        bool APISubscribeDetectorQualifiedNames(string[] displaynames);

        bool APIIsMultiBisFeatureLicensed();

        void APISetOnNbDetectorsCallBack(System.IntPtr funct);

        void APISetOnDetectorCallBack(System.IntPtr funct);

        void APISetOnNbStateChangesCallBack(System.IntPtr funct);

        void APISetOnStateChangeCallBack(System.IntPtr funct);

        bool APIExecuteCommand(uint[] addressIdentifiers, string CommandXml);

        /// <summary>
        /// The two Async methods take a transactionId and a completion function pointer on each
        /// call, rather than a callback registered beforehand.
        /// </summary>
        void APIAddIpToIISAccessListAsync(string ipAddress, uint transactionId, System.IntPtr callbackIpAdded);

        void APISaveFileAsync(string fileName, byte[] fileContent, uint identifier, uint transactionId, System.IntPtr callbackFileSaved);

        /// <summary>
        /// LogonDataProxy treats a false return as no data and does not wait for the user-data and
        /// division callbacks.
        /// </summary>
        bool APIReadLogonData();

        void APISetOnUserDataCallBack(System.IntPtr funct);

        void APISetOnDivisionCallBack(System.IntPtr funct);


        void APISetOnLocationDetailsCallBack(System.IntPtr funct);

        bool APIGetLocationDetailsMessage(string[] divisions, string authorization);

        void APISetOnLinkedDevicesCallBack(System.IntPtr funct);

        bool APIGetLinkedDevicesMessage(string[] links, string authorization);

        bool APIGetAddressesDetectors(string[] addresses);

        void APISetOnAddressesDetectorsCallBack(System.IntPtr funct);

        void APISetOnNbAddressesDetectorsCallBack(System.IntPtr funct);

        void APISetOnDetectorTypesCallBack(System.IntPtr funct);

        bool APIGetDetectorTypes();

        void APISetOnStateListCallBack(System.IntPtr funct);

        bool APIGetStateList();

        void APISetOnStatesCallBack(System.IntPtr funct);

        bool APIGetStates();

        void APISetOnCommandsCallBack(System.IntPtr funct);

        bool APIGetCommandsXMLForDetectors(uint[] addressIdentifiers);

        void APISetOnIndicateBisConfigurationChangedCallback(System.IntPtr func);
    }
}
