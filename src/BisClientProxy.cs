using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Principal;
using System.Timers;
using Unity;
using CommonServiceLocator;
using Unity.ServiceLocation;
using Bis.Core;
using BisClientProxyInterfaces;
using BisClientProxyInterfaces.Authentication;
using BisClientProxyInterfaces.Entities;
using BisClientProxyInterfaces.Documents;
using BisClientProxyInterfaces.LogonData;
using Ixdalin.BIS.AlarmMessageProcessingNet;
using Ixdalin.BIS.CommonRequirementsInterfaces;

using CallBackDelegate = BisClientProxyImpl.CallBackDelegate;


namespace BisClientProxyImpl
{
    /// <summary>
    /// Owns one native IPC client, created in InitBisClientProxy and deleted in DoDispose, together
    /// with the entity, document, alarm and logon-data sub-proxies built on it. Authentication is
    /// served by this object itself.
    /// </summary>
    public class BisClientProxy : IClientProxy, IDisposable, IAuthenticationProxy
    {
        private AlarmMessagesProxy _proxyAlarmMessages;
        private EntitiesProxy _EntitiesProxy;
        private DocumentsProxy _DocumentsProxy;
  
        private IBisClientInterops _Interops = null;

        private string _RemoteComputer = null;

        private bool _IsLoggingOpenCloseEnabled = true;
        private bool _Disposed = false;

        /// <summary>
        /// The CallBackDelegate fields keep their delegates reachable for as long as native code
        /// may call them. They are released only in DoDispose.
        /// </summary>
        private CallBackDelegate _handlerIpAddedToIISAccessListPtr;

        public OnAddIpToIISAccessListConfirmed OnAddIpToIISAccessListConfirmedHandler { get; set; }

        #region Add Ip

        public delegate void OnIpAddedToIISAccessListInteropDelegate(uint transactionId);
        #endregion

        #region AutoReconnectFeature

        // Attributes used by the AutoReconnect feature
        private int _AutoReconnectPeriodSeconds = 0;
        private System.Timers.Timer _AutoReconnectTimer = new System.Timers.Timer();
        private ConnectionState _AutoReconnectState = ConnectionState.DISCONNECTED;
        private string _Computer = null;
        private string _Username = null;
        private string _Password = null;
        private string _ClientProxyIP = null;
        private int _TimeoutSeconds = 0;
        #endregion

        #region ConnectionStateCallBack
        private OnConnectionStateDelegate _OnConnectionStateDelegateHandler = null;
        private OnDisconnectionStateLoggOffDelegate onDisconnectionStateLoggOffDelegate = null;
        private OnBisServerStatusChangedDelegate onBisServerStatusChangedDelegate = null;

        #endregion

        #region OnIndicateDisconnection/OnIndicateBisServersDisconnected
        // Callbacks to be used when the BISServer indicates OnDisconnect/OnDisconnect on RMIProviderManager
        private delegate void OnIndicateDisconnectionDelegate([MarshalAs(UnmanagedType.LPWStr)] string DisconnectedSessionId);

        private delegate void OnIndicateBisServersDisconnectedDelegate();

        private CallBackDelegate OnIndicateDisconnectionptr;
        private CallBackDelegate OnIndicateBisServersDisconnectedptr;

        private delegate void OnIndicateBisConfigurationChangedDelegate();

        private CallBackDelegate OnIndicateBisConfigurationChangedptr;


        #endregion
        

        /// <summary>
        /// Constructor for Client Proxy
        /// </summary>
        /// <param name="remoteComputer">Remote Bis Manager DCOM Server. If null, uses local server</param>
        /// <param name="interops">DI Injection</param>
        /// <param name="expiryDuration">Entities expiry duration</param>
        public BisClientProxy(string remoteComputer, IBisClientInterops interops, double expiryDuration = 60000)
        {

            _RemoteComputer = remoteComputer;
            // Must run before anything below. It sets _Interops and creates the native client, and
            // the CallBackDelegate constructors that follow register callbacks through _Interops
            // immediately.
            InitBisClientProxy(interops);

            // Initializes Proxies
            _proxyAlarmMessages = new AlarmMessagesProxy(_RemoteComputer, interops);
            _EntitiesProxy = new EntitiesProxy(_RemoteComputer, interops, expiryDuration);
            _DocumentsProxy = new DocumentsProxy(_RemoteComputer, interops);
            _LogonDataProxy = new LogonDataProxy(_RemoteComputer, interops);
            _handlerIpAddedToIISAccessListPtr = new CallBackDelegate(new OnIpAddedToIISAccessListInteropDelegate(OnIpAddedToIISAccessList));
            // The two-argument CallBackDelegate passes the function pointer to the API at once.
            // Disposing it passes IntPtr.Zero so the API stops calling it.
            OnIndicateDisconnectionptr = new CallBackDelegate(new OnIndicateDisconnectionDelegate(OnIndicateDisconnection), _Interops.APISetOnIndicateDisconnection );
            OnIndicateBisServersDisconnectedptr = new CallBackDelegate(new OnIndicateBisServersDisconnectedDelegate(OnIndicateBisServersDisconnected), _Interops.APISetOnIndicateBisServersDisconnected);
            OnIndicateBisConfigurationChangedptr = new CallBackDelegate(new OnIndicateBisConfigurationChangedDelegate(OnIndicateBisConfigurationChanged), _Interops.APISetOnIndicateBisConfigurationChangedCallback);

        }

        /// <summary>
        /// Method for Bis Management Client App that have no ability to send the desired bisremotecomputer when BisClientProxy is created by
        /// the Bis Client Assembly
        /// </summary>
        /// <param name="interops"></param>
        /// <param name="expiryDuration"></param>
        public BisClientProxy(IBisClientInterops interops, double expiryDuration = 60000)
        {

            // This constructor never creates _LogonDataProxy, so LogonData returns null for
            // instances built this way. DoDispose checks it for null for that reason.
            _RemoteComputer = "(anonymous)";
            InitBisClientProxy(interops);

            // Initializes Proxies
            _proxyAlarmMessages = new AlarmMessagesProxy(_RemoteComputer, interops);
            _EntitiesProxy = new EntitiesProxy(_RemoteComputer, interops, expiryDuration);
            _DocumentsProxy = new DocumentsProxy(_RemoteComputer, interops);
            _handlerIpAddedToIISAccessListPtr = new CallBackDelegate(new OnIpAddedToIISAccessListInteropDelegate(OnIpAddedToIISAccessList));
            OnIndicateDisconnectionptr = new CallBackDelegate(new OnIndicateDisconnectionDelegate(OnIndicateDisconnection), _Interops.APISetOnIndicateDisconnection);
            OnIndicateBisServersDisconnectedptr = new CallBackDelegate(new OnIndicateBisServersDisconnectedDelegate(OnIndicateBisServersDisconnected), _Interops.APISetOnIndicateBisServersDisconnected);
            OnIndicateBisConfigurationChangedptr = new CallBackDelegate(new OnIndicateBisConfigurationChangedDelegate(OnIndicateBisConfigurationChanged), _Interops.APISetOnIndicateBisConfigurationChangedCallback);

        }

        /// <summary>
        /// Returns Client Instance
        /// </summary>
        /// <returns>Client Instance</returns>
        public Int64 GetClientInstance()
        {
            // The native client handle doubles as the key under which
            // BisClientProxyFactoryInternal stores this proxy.
            return _Interops.GetIpcClients().ToInt64();
        }


        /// <summary>
        /// IOC COnstructor for unit tests
        /// Initializes with local pc as remote server
        /// </summary>
        [InjectionConstructor]//DI map to this constructor
        public BisClientProxy() : this("(anonymous)", new BisClientInterops(), 60000D)
        {
  
        }

        /// <summary>
        /// Constructor for unit tests
        /// </summary>
        /// <param name="remoteComputer">Remote Bis Server</param>
        public BisClientProxy(string remoteComputer): this( remoteComputer, new BisClientInterops(), 60000D)
        {
         
        }

        /// <summary>
        /// Initializes the Bis API, registers the logger for the service locator and creates the API client.
        /// </summary>
        /// <param name="interops">Bis API by default</param>
        public void InitBisClientProxy(IBisClientInterops interops)
        {

            // Stored before anything else, because every step below and every later call goes
            // through this instance.
            _Interops = interops;

            // Register the logger for the service locator
            UnityContainer container = new UnityContainer();
            container.RegisterInstance<IBISLogger>(BisLogger.Instance);
            // The locator provider is process-wide, so each new proxy replaces it with a fresh
            // container holding the same logger singleton.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

            //Create API Client in the DLL
            _Interops.APICreateIpcClients(_RemoteComputer);

        }


        #region IDisposable

        ~BisClientProxy()
        {
            // Runs the full teardown, including native calls. The _Disposed flag turns it into a
            // no-op if Dispose or Shutdown already ran.
            DoDispose();
        }

        /// <summary>
        /// Dispose IClientProxy interface object.
        /// </summary>
        public void Shutdown()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
        }
        private void DoDispose()
        {
            // Serialises Dispose, Shutdown, the finalizer and the reconnect tick. The _Disposed
            // check makes every call after the first do nothing.
            lock (this)
            {
                if (!_Disposed)
                {
                    // The timer is stopped and detached first so that AutoReconnect_Elapsed cannot
                    // start a reconnect while the client is being torn down.
                    if (_AutoReconnectTimer != null)
                    {
                        _AutoReconnectTimer.Stop();
                        _AutoReconnectTimer.Elapsed -= AutoReconnect_Elapsed;
                        _AutoReconnectTimer.Dispose();
                        _AutoReconnectTimer = null;
                    }

                    _OnConnectionStateDelegateHandler = null;

                    OnAddIpToIISAccessListConfirmedHandler = null;

                    _EntitiesProxy.DoDispose();
                    _DocumentsProxy.DoDispose();
                    _proxyAlarmMessages.DoDispose();
                    if (_LogonDataProxy != null)
                    {
                        _LogonDataProxy.DoDispose();
                    }

                    // Must come before _Disposed is set, since Logoff does nothing once it is
                    // true. Logoff handles the timer already being null here.
                    Logoff();

                    // Native callbacks are unregistered and their handles freed before the IPC
                    // client is disconnected and deleted.
                    OnIndicateDisconnectionptr.Dispose();
                    OnIndicateBisServersDisconnectedptr.Dispose();
                    OnIndicateBisConfigurationChangedptr.Dispose();
                    _handlerIpAddedToIISAccessListPtr.Dispose();
                    _Interops.APIDisconnectIpcClients();

                    // RemoveClient reads the native handle through GetClientInstance, so it has to
                    // run before APIDeleteIpcClients.
                    BisClientProxyFactoryInternal.Instance().RemoveClient(this);

                    _Interops.APIDeleteIpcClients();

                    _Disposed = true;

                }
            }
        }

        #endregion

        #region OnDisconnection/OnBISDisconnection Callback Functions

        /// <summary>
        /// Indicates  a Disconnect has been indicated by BIS.  
        /// </summary>
        public void OnIndicateDisconnection(string DisconnectedSessionId)
        {
            // Native callbacks can still arrive after disposal. They are ignored from then on.
            if (!_Disposed)
            {
                _EntitiesProxy.OnIndicateDisconnection(DisconnectedSessionId);
            }
        }
        /// <summary>
        /// Indicates BISServer OnDisconnectEvent.
        /// </summary>
        public void OnIndicateBisServersDisconnected()
        {
            if (!_Disposed)
            {
                _EntitiesProxy.OnIndicateBisServersDisconnected();
                _proxyAlarmMessages.OnIndicateBisServersDisconnected();
                // A subscribed logoff delegate takes precedence. Auto-reconnect starts only when
                // no such delegate is set and the period is above 0.
                if (onDisconnectionStateLoggOffDelegate != null)
                {
                    onDisconnectionStateLoggOffDelegate();
                }
                else if (_AutoReconnectPeriodSeconds > 0)
                {
                    // Indicate AutoReconnect
                    UpdateConnectionState(ConnectionState.INACTIVE);
                    // AutoReconnect_Elapsed stops the timer on each tick and starts it again after
                    // every failed attempt. Retries therefore continue one period apart until one
                    // succeeds.
                    _AutoReconnectTimer.Start();
                }
            }
        }

 


        #endregion



        #region  Proxy Interface Specific Sub Components

        /// <summary>
        /// Interface that provides methods to logon, logoff and trace the BIS connection state.
        /// </summary>
        public IAuthenticationProxy Authentication
        {
            get { return this; }
        }

        /// <summary>
        /// interface that provides methods that act on/with the following BIS entities: 
        /// areas, monitoring groups, cameras, macros, client commands, and input / outputs.
        /// </summary>
        public IEntitiesProxy Entities
        {
            get { return _EntitiesProxy;  }
        }

        /// <summary>
        /// interface that provides methods to download and process documents and images in BIS.
        /// </summary>
        public IDocumentsProxy Documents
        {
            get { return _DocumentsProxy; }
        }

        public IAlarmMessageProcessing AlarmMessages
        {
            get { return _proxyAlarmMessages; }
        }
        #endregion

        #region IAuthenticationProxy

        /// <summary>
        /// Sets the AutoReconnectPeriodSeconds attribute.
        /// </summary>
        public int AutoReconnectPeriodSeconds
        {
            set
            {
                // The interval is in milliseconds, e.g. 30 seconds gives 30000. Removing the
                // handler before adding it keeps repeated sets from subscribing it twice. The
                // timer itself is only started by a failed logon or a server disconnect.
                if (value > 0)
                {
                    // Add event handler for AutoReconnectTimer
                    _AutoReconnectTimer.Interval = (int)value * 1000;
                    _AutoReconnectTimer.Elapsed -= AutoReconnect_Elapsed;
                    _AutoReconnectTimer.Elapsed += AutoReconnect_Elapsed;             
                }
                else if (_AutoReconnectPeriodSeconds > 0)
                {
                    // Remove event handler for AutoReconnectTimer
                    _AutoReconnectTimer.Stop();
                    _AutoReconnectTimer.Elapsed -= AutoReconnect_Elapsed;
  
                }
            
                // Stores the attribute value
                _AutoReconnectPeriodSeconds = value;
            }
            
        }

        /// <summary>
        /// Auto-reconnect timer elapsed event
        /// </summary>
        private void AutoReconnect_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread. DoDispose takes the same lock, so a tick runs either wholly
            // before the teardown or after it, when _Disposed is set.
            lock (this)
            {
                if (!_Disposed)
                {
                    // Stopped first so that a slow connect attempt cannot overlap with the next tick.
                    _AutoReconnectTimer.Stop();
                    // Reconnects only from INACTIVE. If a manual logon has already reached CONNECTED,
                    // the tick does nothing.
                    if (_AutoReconnectState == ConnectionState.INACTIVE)
                    {
                        // Logging of attempts is turned off after a failure and back on after a
                        // success, so a long outage logs only the first retry. The same flag also
                        // silences the opening log lines of the logon, check and change-password
                        // calls.
                        if (_IsLoggingOpenCloseEnabled)
                        {
                            BisLogger.Instance.WriteNormal("{0} | Attempting reconnect (user '{1}', timeout: {2} seconds)...", _RemoteComputer, _Username, _TimeoutSeconds);
                        }

                        // Reuses the arguments stored by the last SynchronLogon. The timeout goes in
                        // milliseconds, e.g. 10 seconds becomes 10000.
                        ELogonResult logonResult = (ELogonResult)_Interops.APIConnectIpcClients(_Computer, _Username, _Password, _TimeoutSeconds * 1000, _ClientProxyIP);
                        if (logonResult == ELogonResult.RESULT_SUCCESS)
                        {
                            _IsLoggingOpenCloseEnabled = true;
                            UpdateConnectionState(ConnectionState.CONNECTED);
                        }
                        else
                        {
                            _IsLoggingOpenCloseEnabled = false;
                            // The state is already INACTIVE here, so UpdateConnectionState does not
                            // notify subscribers again on each failed retry.
                            _AutoReconnectTimer.Start();
                            UpdateConnectionState(ConnectionState.INACTIVE);
                        }
                    }
                }
            }
        }

        public string GetLoggedOnUserSessionId()
        {
            IntPtr returnIntPtr = _Interops.APIGetLoggedOnUserSessionId();
            // A null pointer gives a null string, and the Split below then throws.
            string retString = Marshal.PtrToStringUni(returnIntPtr);

            // separate the  string "{xxxxxxxx-yyyy-zzzz-wwww-xxxxxxxxxx}~973"
            char[] delimiters = "{}".ToCharArray();
            string[] splitString = retString.Split(delimiters);

            // Splitting "{A}~973" on the braces gives "", "A" and "~973", so index 1 is the text
            // between the braces and the suffix is dropped. Without a '{' there is no element 1
            // and this throws.
            return splitString[1];
        }

        /// <summary>
        /// Performs a BIS logon operation.
        /// </summary>
        /// <param name="computer">the name of the BIS management server to connect to. If null, the local computer is used.</param>
        /// <param name="username">the user name used to logon to BIS.</param>
        /// <param name="password">the password used to logon to BIS.</param>
        /// <param name="timeoutSeconds">the desired timeout for all BIS operations above 0.</param>
        /// <param name="IsEnableAutoReconnect">true to enable automatic reconnection after a network error.</param>
        /// <returns>a AuthenticationResult object that encapsulates the logon result and an authorization identifier.</returns>
        public AuthenticationResult SynchronLogon(string computer, 
                    string username, 
                    string password, 
                    int timeoutSeconds, 
                    string clientproxyIP = "",
                    bool IsEnableAutoReconnect = true)
        {

            // Stays null, and is returned as null, once the proxy is disposed.
            AuthenticationResult authenticationResult = null;

            if (!_Disposed)
            {
                // Stores the attributes
                _Computer = computer;
                _Username = username;
                _Password = password;
                _TimeoutSeconds = timeoutSeconds;
                _ClientProxyIP = clientproxyIP;


                authenticationResult = new AuthenticationResult();
              

                if (_IsLoggingOpenCloseEnabled)
                {
                    BisLogger.Instance.WriteNormal("{0} | SynchronLogon (user '{1}', timeout: {2} seconds)...", _RemoteComputer, username, timeoutSeconds);
                }

                // Stopped so that a pending reconnect tick cannot race this logon.
                _AutoReconnectTimer.Stop();

                authenticationResult.ELogonResult = (ELogonResult)_Interops.APIConnectIpcClients(computer, username, password, timeoutSeconds * 1000, _ClientProxyIP);

                authenticationResult.AuthorizationIdentifier = string.Empty;
                if (authenticationResult.ELogonResult == ELogonResult.RESULT_SUCCESS)
                {
                    // update the connection state
                    UpdateConnectionState(ConnectionState.CONNECTED);
                }
                else
                {
                    // Moving to INACTIVE is what AutoReconnect_Elapsed requires. Attempts actually
                    // happen only if AutoReconnectPeriodSeconds has attached the Elapsed handler.
                    if (IsEnableAutoReconnect)
                    {
                        // enable autoreconnect
                        _AutoReconnectTimer.Start();

                        // update the connection state (at last)
                        UpdateConnectionState(ConnectionState.INACTIVE);
                    }
                }

                // The result is logged even while open/close logging is turned off.
                BisLogger.Instance.WriteNormal("{0} | SynchronLogon Result: {1}", _RemoteComputer, authenticationResult.ELogonResult.ToString());

            }

            return authenticationResult;
        }


    
        /// <summary>
        /// Checks the user credentials.
        /// </summary>
        /// <param name="computer">the name of the BIS management server to connect to. If null, the local computer is used.</param>
        /// <param name="username">the user name used to logon to BIS.</param>
        /// <param name="password">the password used to logon to BIS.</param>
        /// <param name="timeoutSeconds">the desired timeout for all BIS operations above 0.</param>
        /// <returns>a AuthenticationResult object that encapsulates the logon result and an authorization identifier.</returns>
        public AuthenticationResult CheckUserAuthentication(string computer,
                    string username,
                    string password,
                    int timeoutSeconds,
                    string clientProxyIP = "")
        {
            AuthenticationResult authenticationResult = null;

            if (!_Disposed)
            {
                authenticationResult = new AuthenticationResult();


                if (_IsLoggingOpenCloseEnabled)
                {
                    BisLogger.Instance.WriteNormal("{0} | CheckUserAuthentication (user '{1}', timeout: {2} seconds)...", computer, username, timeoutSeconds);
                }

                // A pending reconnect is paused during the check and resumed after it.
                // Credentials and connection state are left unchanged.
                bool isReconnecting = _AutoReconnectTimer.Enabled;
                _AutoReconnectTimer.Stop();

              authenticationResult.ELogonResult = (ELogonResult)_Interops.APICheckUserAuthentication(computer, username, password, timeoutSeconds * 1000, clientProxyIP);

                if (isReconnecting)
                {
                    _AutoReconnectTimer.Start();
                }

            

                authenticationResult.AuthorizationIdentifier = string.Empty;
   
                BisLogger.Instance.WriteNormal("{0} | CheckUserAuthentication Result: {1}", computer, authenticationResult.ELogonResult.ToString());

            }

            return authenticationResult;
        }


        /// <summary>
        /// Changes user password
        /// </summary>
        /// <param name="computer">the name of the BIS management server to connect to. If null, the local computer is used.</param>
        /// <param name="username">the user name used to logon to BIS.</param>
        /// <param name="oldPassword">the old password</param>
        /// <param name="newPassword">the new password</param>
        /// <param name="timeoutSeconds">the desired timeout for all BIS operations above 0.</param>
        /// <returns>a AuthenticationResult object that encapsulates the logon result and an authorization identifier.</returns>
        public AuthenticationResult ChangePassword(string computer,
                    string username,
                    string oldPassword,
                    string newPassword, 
                    int timeoutSeconds,
                    string clientProxyIP="")
        {
            AuthenticationResult authenticationResult = null;

            if (!_Disposed)
            {
                authenticationResult = new AuthenticationResult();


                if (_IsLoggingOpenCloseEnabled)
                {
                    BisLogger.Instance.WriteNormal("{0} | ChangePassword (user '{1}', timeout: {2} seconds)...", computer, username, timeoutSeconds);
                }

                // As in CheckUserAuthentication, any pending reconnect is paused and resumed.
                bool isReconnecting = _AutoReconnectTimer.Enabled;
                _AutoReconnectTimer.Stop();

                authenticationResult.ELogonResult = (ELogonResult)_Interops.APIChangePassword(computer, username, oldPassword, newPassword, timeoutSeconds * 1000, clientProxyIP);

                if (isReconnecting)
                {
                    _AutoReconnectTimer.Start();
                }



                authenticationResult.AuthorizationIdentifier = string.Empty;

                BisLogger.Instance.WriteNormal("{0} | ChangePassword Result: {1}", computer, authenticationResult.ELogonResult.ToString());

            }

            return authenticationResult;
        }

        /// <summary>
        /// Updates ConnectionState and calls OnConnectionState Delegate if exists
        /// </summary>
        private void UpdateConnectionState(ConnectionState state)
        {
            if (!_Disposed)
            {
                // Subscribers are called only on an actual change. The new state is stored after
                // the handler returns, so a handler that throws leaves the old state in place.
                if (_AutoReconnectState != state)
                {
                    // Notify a OnConnectionStateDelegate instance if subscribed
                    if (_OnConnectionStateDelegateHandler != null)
                    {
                        _OnConnectionStateDelegateHandler(state);
                    }

                    // Stores the connection state
                    _AutoReconnectState = state;
                }
            }
        }
        /// <summary>
        /// Performs a BIS logoff operation.
        /// </summary>
        public void Logoff()
        {
            if (!_Disposed)
            {
                // Disable the auto-reconnect feature
                _AutoReconnectPeriodSeconds = 0;
                // DoDispose sets the timer to null before it calls Logoff. The handler is detached
                // as the setter does, so a later failed logon starts no reconnect.
                if (_AutoReconnectTimer != null)
                {
                    _AutoReconnectTimer.Stop();
                    _AutoReconnectTimer.Elapsed -= AutoReconnect_Elapsed;
                }

                _Interops.APIDisconnectIpcClients();


            }
        }
        /// <summary>
        /// Performs a BIS emergency logoff operation.
        /// </summary>
        public void EmergencyLogoff()
        {
            // Unlike Logoff, this leaves the auto-reconnect period as it is and reports INACTIVE
            // to subscribers.
            if (!_Disposed)
            {
                _Interops.APIDisconnectIpcClients();

                UpdateConnectionState(ConnectionState.INACTIVE);
            }
        }
        /// <summary>
        /// Registers a callback function for tracing the BIS connection state.
        /// </summary>
        /// <remarks>
        /// Notifies the OnConnectionState delegate whenever the BIS connection state changes.
        /// 
        /// This delegate is called by BIS client assembly when the connection state changes.
        /// </remarks>
        /// <param name="handler">an OnConnectionState delegate.</param>
        public void SubscribeConnectionState(OnConnectionStateDelegate handler)
        {
            if (!_Disposed)
            {
                // Only one subscriber is kept. A new handler replaces the old one, and null
                // removes it.
                _OnConnectionStateDelegateHandler = handler;
            }
        }

        /// <summary>
        /// Loggoff BIS and restart Authentication object to its factory state
        /// </summary>
        /// <param name="handler"></param>
        public void LogoffOnBISDisconnected(OnDisconnectionStateLoggOffDelegate handler)
        {
            if (!_Disposed)
            {
                // While set, a server disconnect calls this handler instead of starting
                // auto-reconnect.
                onDisconnectionStateLoggOffDelegate = handler;
            };
        }

            #region IP To IIS AccessList

            /// <summary>
            /// Add IP address to IIS access list.
            /// </summary>
            /// <param name="transactionId">Transaction ID</param>
            /// <param name="ipAddress">IP address to add</param>
            public void AddIpToIISAccessListAsync(uint transactionId, string ipAddress)
            {
                if (!_Disposed)
                {
                    AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AuthenticationPxy ", "Add IP to IIS access list",
                         AlarmMessagesTracer.AddArg(null, "IP address", ipAddress));

                    // The request is asynchronous. Completion arrives through
                    // OnIpAddedToIISAccessList with the same transaction id.
                    _Interops.APIAddIpToIISAccessListAsync(ipAddress, transactionId, _handlerIpAddedToIISAccessListPtr.CallBack);

                    // Written as soon as the request call returns, before any confirmation comes
                    // back.
                    AlarmMessagesTracer.Instance.WriteRemoteAMCallback(null, _RemoteComputer, null, "AuthenticationPxy ", "IP address added to IIS access list",
                                            AlarmMessagesTracer.AddArg(null, "IP address", ipAddress));
                }
            }

            public void OnIpAddedToIISAccessList(uint transactionId)
            {
                if (!_Disposed)
                {
                    // Forward event to registered delegates. Read once, since DoDispose may clear it.
                    OnAddIpToIISAccessListConfirmed handler = OnAddIpToIISAccessListConfirmedHandler;
                    if (handler != null)
                    {
                        handler(transactionId);
                    }
                }
            }


            #endregion

            #region BIS Server Status

        /// <summary>
        /// Registers a callback function for tracing the BIS server status which has changed.
        /// </summary>
        /// <param name="handler">an OnBisServerstatus delegate.</param>
        public void SubscribeBisServerStatus(OnBisServerStatusChangedDelegate handler)
        {
            if (!_Disposed)
            {
                onBisServerStatusChangedDelegate = handler;
            }
        }

        /// <summary>
        /// Called when the bis configuration has changed.
        /// </summary>
        public void OnIndicateBisConfigurationChanged()
        {
            // A configuration change reaches the status subscriber as BIS_CONFIGURATION_CHANGED.
            // No _Disposed check is made here.
            if (onBisServerStatusChangedDelegate != null)
            {
                onBisServerStatusChangedDelegate(BisServerStatus.BIS_CONFIGURATION_CHANGED);
            }
        }

        #endregion


        /// <summary>
        /// Stays null when the constructor without remoteComputer is used.
        /// </summary>
        private LogonDataProxy _LogonDataProxy;
        public ILogonDataProxy LogonData { get { return _LogonDataProxy; } }


        #endregion

    }
}
