// Stand-in for the native client library BisClientProxyNative.dll and the management server behind
// it, neither of which can be had here. It overrides the API... calls that BisClientInterops makes,
// answers each from a small in-memory model that its caller fills through the public members, and
// calls the registered callbacks as the native side does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BisClientProxyInterfaces;
using BisClientProxyInterfaces.Authentication;
using BisClientProxyInterfaces.LogonData;
using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace BisClientProxyImpl.Stubs
{
    /// <summary>
    /// Native client library and server in one: clients, sessions, detectors, alarms and logon data.
    /// </summary>
    public class NativeClientStandIn : BisClientInterops.BISClientAPIBisClientInterops
    {
        /// <summary>
        /// Code returned for refused credentials.
        /// </summary>
        private const uint LogonRefused = 1;

        /// <summary>
        /// Milliseconds after which an asynchronous request is answered.
        /// </summary>
        private const int AnswerDelayMilliseconds = 50;

        private const string IndicateDisconnection = "IndicateDisconnection";
        private const string IndicateBisServersDisconnected = "IndicateBisServersDisconnected";
        private const string ConfigurationChanged = "ConfigurationChanged";
        private const string AddressId = "AddressId";
        private const string OpcCurrentValue = "OpcCurrentValue";
        private const string NbDetectors = "NbDetectors";
        private const string DetectorCallBack = "Detector";
        private const string NbStateChanges = "NbStateChanges";
        private const string StateChange = "StateChange";
        private const string LocationDetailsCallBack = "LocationDetails";
        private const string LinkedDevices = "LinkedDevices";
        private const string NbAddressesDetectors = "NbAddressesDetectors";
        private const string AddressesDetectors = "AddressesDetectors";
        private const string DetectorTypes = "DetectorTypes";
        private const string StateList = "StateList";
        private const string States = "States";
        private const string Commands = "Commands";
        private const string UserData = "UserData";
        private const string DivisionCallBack = "Division";
        private const string AlarmStateChanged = "AlarmStateChanged";
        private const string AlarmError = "AlarmError";

        private static long _LastHandle;
        private int _LastSession;
        private readonly object _Lock = new object();
        private readonly Dictionary<IntPtr, Dictionary<string, IntPtr>> _Callbacks = new Dictionary<IntPtr, Dictionary<string, IntPtr>>();
        private readonly Dictionary<IntPtr, IntPtr> _SessionStrings = new Dictionary<IntPtr, IntPtr>();
        private readonly Dictionary<IntPtr, string> _LoggedOnUsers = new Dictionary<IntPtr, string>();
        private readonly Dictionary<IntPtr, HashSet<string>> _SubscribedNames = new Dictionary<IntPtr, HashSet<string>>();

        #region Model

        /// <summary>
        /// Known users and their passwords.
        /// </summary>
        public Dictionary<string, string> Users { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The server's detectors; FullName is the qualified name.
        /// </summary>
        public List<Detector> Detectors { get; } = new List<Detector>();

        /// <summary>
        /// Qualified names of the detectors on each link.
        /// </summary>
        public Dictionary<string, List<string>> Links { get; } = new Dictionary<string, List<string>>();

        public List<LocationDetails> Locations { get; } = new List<LocationDetails>();

        /// <summary>
        /// Description of each line condition.
        /// </summary>
        public Dictionary<uint, string> StateDescriptions { get; } = new Dictionary<uint, string>();

        /// <summary>
        /// Command names of each detector type id.
        /// </summary>
        public Dictionary<string, List<string>> CommandsByDetectorType { get; } = new Dictionary<string, List<string>>();

        public string PermissionName { get; set; }

        public string PermissionId { get; set; }

        public List<Division> Divisions { get; } = new List<Division>();

        public Dictionary<uint, EAlarmMessageState> Alarms { get; } = new Dictionary<uint, EAlarmMessageState>();

        #endregion

        #region What the server did

        /// <summary>
        /// Handles of the clients that exist.
        /// </summary>
        public HashSet<IntPtr> Clients { get; } = new HashSet<IntPtr>();

        /// <summary>
        /// Session string ("{id}~n") of each connected client.
        /// </summary>
        public Dictionary<IntPtr, string> Sessions { get; } = new Dictionary<IntPtr, string>();

        public List<string> IisAccessList { get; } = new List<string>();

        /// <summary>
        /// OPC current value subscriptions: session id and address.
        /// </summary>
        public HashSet<Tuple<string, EntityIdentifier>> OpcSubscriptions { get; } = new HashSet<Tuple<string, EntityIdentifier>>();

        /// <summary>
        /// Each executed command: the address and the command XML.
        /// </summary>
        public List<Tuple<EntityIdentifier, string>> ExecutedCommands { get; } = new List<Tuple<EntityIdentifier, string>>();

        /// <summary>
        /// Saved files by entity id: file name and content.
        /// </summary>
        public Dictionary<uint, Tuple<string, byte[]>> Files { get; } = new Dictionary<uint, Tuple<string, byte[]>>();

        /// <summary>
        /// Number of callback pointers registered by all clients.
        /// </summary>
        public int CallbackCount
        {
            get
            {
                lock (_Lock)
                {
                    return _Callbacks.Values.Sum(callbacks => callbacks.Count);
                }
            }
        }

        #endregion

        #region Plays the server's side

        /// <summary>
        /// The server goes down: every connection ends and each client is told.
        /// </summary>
        public void DisconnectServer()
        {
            lock (_Lock)
            {
                foreach (IntPtr client in Clients)
                {
                    EndSession(client);
                }
            }
            CallAll(IndicateBisServersDisconnected);
        }

        /// <summary>
        /// A user session ends: its OPC subscriptions are dropped and each client is told.
        /// </summary>
        public void DisconnectSession(string sessionId)
        {
            lock (_Lock)
            {
                OpcSubscriptions.RemoveWhere(subscription => subscription.Item1 == sessionId);
            }
            CallAll(IndicateDisconnection, sessionId);
        }

        /// <summary>
        /// The server configuration changes.
        /// </summary>
        public void ChangeConfiguration()
        {
            CallAll(ConfigurationChanged);
        }

        /// <summary>
        /// The devices report a new line condition: each client that subscribed one of these
        /// detectors gets its changes, closed by the change with index -1.
        /// </summary>
        public void SetLineCondition(uint lineCondition, params string[] qualifiedNames)
        {
            List<Detector> changed = qualifiedNames.Select(FindDetector).Where(d => d != null).ToList();
            changed.ForEach(d => d.LineCondition = lineCondition);
            foreach (IntPtr client in ClientsSnapshot())
            {
                List<Detector> subscribed;
                lock (_Lock)
                {
                    HashSet<string> names;
                    subscribed = _SubscribedNames.TryGetValue(client, out names) ? changed.Where(d => names.Contains(d.FullName)).ToList() : new List<Detector>();
                }
                if (subscribed.Count > 0)
                {
                    Call(client, NbStateChanges, (uint)subscribed.Count);
                    for (int i = 0; i < subscribed.Count; i++)
                    {
                        EntityIdentifier id = subscribed[i].EntityIdentifier;
                        Call(client, StateChange, i, id.Device, id.Group, id.Detector, id.Sensor, lineCondition, subscribed[i].OpcCurrentValue);
                    }
                    Call(client, StateChange, -1, 0u, 0u, 0u, 0u, 0u, null);
                }
            }
        }

        /// <summary>
        /// A new alarm message comes in and is sent to the subscribed clients.
        /// </summary>
        public void RaiseAlarm(uint identifier)
        {
            lock (_Lock)
            {
                Alarms[identifier] = EAlarmMessageState.EALARM_MESSAGE_STATE_NEW;
            }
            NotifyAlarm(identifier, EAlarmMessageState.EALARM_MESSAGE_STATE_NEW, EAlarmMessageState.EALARM_MESSAGE_STATE_NEW, string.Empty, string.Empty);
        }

        #endregion

        #region Clients and logon

        public override IntPtr APICreateIpcClients(string remoteComputer)
        {
            IntPtr client = new IntPtr(Interlocked.Increment(ref _LastHandle));
            lock (_Lock)
            {
                Clients.Add(client);
            }
            return client;
        }

        public override uint APIConnectIpcClients(IntPtr ipcClients, string computer, string username, string password, int timeoutSeconds, string clientProxyIP = "")
        {
            lock (_Lock)
            {
                if (!IsPassword(username, password))
                {
                    return LogonRefused;
                }
                EndSession(ipcClients);
                string session = "{" + Guid.NewGuid() + "}~" + (++_LastSession);
                Sessions[ipcClients] = session;
                _SessionStrings[ipcClients] = Marshal.StringToHGlobalUni(session);
                _LoggedOnUsers[ipcClients] = username;
                return (uint)ELogonResult.RESULT_SUCCESS;
            }
        }

        public override uint APICheckUserAuthentication(IntPtr ipcClients, string computer, string username, string password, int timeoutSeconds, string clientProxyIP = "")
        {
            lock (_Lock)
            {
                return IsPassword(username, password) ? (uint)ELogonResult.RESULT_SUCCESS : LogonRefused;
            }
        }

        public override uint APIChangePassword(IntPtr ipcClients, string computer, string username, string oldPassword, string newPassword, int timeoutSeconds, string clientProxyIP = "")
        {
            lock (_Lock)
            {
                if (!IsPassword(username, oldPassword))
                {
                    return LogonRefused;
                }
                Users[username] = newPassword;
                return (uint)ELogonResult.RESULT_SUCCESS;
            }
        }

        public override IntPtr APIGetLoggedOnUserSessionId(IntPtr ipcClients)
        {
            lock (_Lock)
            {
                IntPtr session;
                return _SessionStrings.TryGetValue(ipcClients, out session) ? session : IntPtr.Zero;
            }
        }

        public override void APIDisconnectIpcClients(IntPtr ipcClients)
        {
            lock (_Lock)
            {
                EndSession(ipcClients);
            }
        }

        public override void APIDeleteIpcClients(IntPtr ipcClients)
        {
            lock (_Lock)
            {
                EndSession(ipcClients);
                Clients.Remove(ipcClients);
                _SubscribedNames.Remove(ipcClients);
            }
        }

        public override void APIAddIpToIISAccessListAsync(IntPtr IpcClients, string ipAddress, uint transactionId, IntPtr callbackIpAdded)
        {
            lock (_Lock)
            {
                IisAccessList.Add(ipAddress);
            }
            Later(() => Invoke(callbackIpAdded, transactionId));
        }

        public override bool APIIsMultiBisFeatureLicensed(IntPtr ipcClients)
        {
            // A licence answer: the stand-in never grants the feature.
            return false;
        }

        #endregion

        #region Callback registration

        public override void APISetOnIndicateDisconnection(IntPtr instance, IntPtr funct)
        {
            Register(instance, IndicateDisconnection, funct);
        }

        public override void APISetOnIndicateBisServersDisconnected(IntPtr instance, IntPtr funct)
        {
            Register(instance, IndicateBisServersDisconnected, funct);
        }

        public override void APISetOnIndicateBisConfigurationChangedCallback(IntPtr instance, IntPtr funct)
        {
            Register(instance, ConfigurationChanged, funct);
        }

        public override void APISetOnAddressIdCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, AddressId, funct);
        }

        public override void APISetOnOpcCurrentValueCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, OpcCurrentValue, funct);
        }

        public override void APISetOnNbDetectorsCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, NbDetectors, funct);
        }

        public override void APISetOnDetectorCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, DetectorCallBack, funct);
        }

        public override void APISetOnNbStateChangesCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, NbStateChanges, funct);
        }

        public override void APISetOnStateChangeCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, StateChange, funct);
        }

        public override void APISetOnLocationDetailsCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, LocationDetailsCallBack, funct);
        }

        public override void APISetOnLinkedDevicesCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, LinkedDevices, funct);
        }

        public override void APISetOnNbAddressesDetectorsCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, NbAddressesDetectors, funct);
        }

        public override void APISetOnAddressesDetectorsCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, AddressesDetectors, funct);
        }

        public override void APISetOnDetectorTypesCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, DetectorTypes, funct);
        }

        public override void APISetOnStateListCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, StateList, funct);
        }

        public override void APISetOnStatesCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, States, funct);
        }

        public override void APISetOnCommandsCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, Commands, funct);
        }

        public override void APISetOnUserDataCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, UserData, funct);
        }

        public override void APISetOnDivisionCallBack(IntPtr instance, IntPtr funct)
        {
            Register(instance, DivisionCallBack, funct);
        }

        #endregion

        #region Detectors, locations and states

        public override bool APISubscribeDetectorQualifiedNames(IntPtr ipcClients, string[] displaynames)
        {
            var found = new List<Detector>();
            var alreadySubscribed = new List<bool>();
            lock (_Lock)
            {
                HashSet<string> names;
                if (!_SubscribedNames.TryGetValue(ipcClients, out names))
                {
                    names = _SubscribedNames[ipcClients] = new HashSet<string>();
                }
                foreach (Detector detector in displaynames.Select(FindDetector).Where(d => d != null))
                {
                    found.Add(detector);
                    alreadySubscribed.Add(!names.Add(detector.FullName));
                }
            }
            Call(ipcClients, NbDetectors, (uint)found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                Detector d = found[i];
                EntityIdentifier id = d.EntityIdentifier;
                Call(ipcClients, DetectorCallBack, i, id.Device, id.Group, id.Detector, id.Sensor, d.FullName, d.DetectorTypeId,
                     d.DetectorTypeName, d.ShortInfo, d.LineCondition, d.OpcCurrentValue, alreadySubscribed[i]);
            }
            return true;
        }

        public override bool APIGetLocationDetailsMessage(IntPtr singleton, string[] divisions, string authorization)
        {
            var message = new LocationDetailsMessage { LocationDetailsList = Locations.Where(l => divisions.Contains(l.Division)).ToList() };
            Call(singleton, LocationDetailsCallBack, message);
            return true;
        }

        public override bool APIGetLinkedDevicesMessage(IntPtr singleton, string[] links, string authorization)
        {
            List<string> names;
            var message = new LinkedDevicesMessage
            {
                Detectors = links.SelectMany(link => Links.TryGetValue(link, out names) ? names : new List<string>())
                                 .Select(FindDetector).Where(d => d != null).ToList()
            };
            Call(singleton, LinkedDevices, message);
            return true;
        }

        public override bool APIGetAddressesDetectors(IntPtr singleton, string[] addresses)
        {
            List<Detector> found = addresses.Select(FindDetector).Where(d => d != null).ToList();
            Call(singleton, NbAddressesDetectors, (uint)found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                Detector d = found[i];
                EntityIdentifier id = d.EntityIdentifier;
                Call(singleton, AddressesDetectors, i, id.Device, id.Group, id.Detector, id.Sensor, d.FullName, d.DetectorTypeId, d.DetectorTypeName, d.ShortInfo);
            }
            return true;
        }

        public override bool APIGetDetectorTypes(IntPtr ipcClients)
        {
            var xml = new XElement("DetectorTypes", Detectors.GroupBy(d => d.DetectorTypeId).Select(type =>
                          new XElement("DetectorType", new XAttribute("Id", type.Key), new XAttribute("Name", type.First().DetectorTypeName))));
            Call(ipcClients, DetectorTypes, xml.ToString());
            return true;
        }

        public override bool APIGetStateList(IntPtr ipcClients)
        {
            var xml = new XElement("StateList", StateDescriptions.Select(state =>
                          new XElement("State", new XAttribute("LineCondition", state.Key), new XAttribute("Name", state.Value))));
            Call(ipcClients, StateList, xml.ToString());
            return true;
        }

        public override bool APIGetStates(IntPtr ipcClients)
        {
            var xml = new XElement("States", Detectors.Select(d =>
                          new XElement("State", new XAttribute("Address", d.FullName), new XAttribute("LineCondition", d.LineCondition))));
            Call(ipcClients, States, xml.ToString());
            return true;
        }

        #endregion

        #region OPC current values

        public override SubscribeResult APISubscribeOpcCurrentValues(IntPtr ipcClients, string loggedOnUserSessionId, string address)
        {
            Detector detector = FindDetector(address);
            EntityIdentifier id = detector == null ? new EntityIdentifier() : detector.EntityIdentifier;
            if (detector != null)
            {
                lock (_Lock)
                {
                    OpcSubscriptions.Add(Tuple.Create(loggedOnUserSessionId, id));
                }
            }
            Call(ipcClients, AddressId, id.Device, id.Group, id.Detector, id.Sensor);
            return SubscribeResult.esSuccess;
        }

        public override bool APIReadOpcCurrentValue(IntPtr instance, uint device, uint group, uint detector, uint sensor)
        {
            Detector found = FindDetector(new EntityIdentifier { Device = device, Group = group, Detector = detector, Sensor = sensor });
            Call(instance, OpcCurrentValue, found != null, found == null ? null : found.OpcCurrentValue);
            return found != null;
        }

        public override bool APIUnsubscribeOpcCurrentValues(IntPtr ipcClients, string loggedOnUserSessionId, uint device, uint group, uint detector, uint sensor)
        {
            lock (_Lock)
            {
                return OpcSubscriptions.Remove(Tuple.Create(loggedOnUserSessionId, new EntityIdentifier { Device = device, Group = group, Detector = detector, Sensor = sensor }));
            }
        }

        #endregion

        #region Commands

        public override bool APIGetCommandsXMLForDetectors(IntPtr ipcClients, uint[] addressIdentifiers)
        {
            List<Detector> detectors = FindDetectors(addressIdentifiers);
            if (detectors == null)
            {
                return false;
            }
            List<string> names;
            var xml = new XElement("Commands", detectors.Select(d => d.DetectorTypeId).Distinct()
                          .SelectMany(type => CommandsByDetectorType.TryGetValue(type, out names) ? names : new List<string>())
                          .Distinct().Select(name => new XElement("Command", new XAttribute("Name", name))));
            Call(ipcClients, Commands, xml.ToString());
            return true;
        }

        public override bool APIExecuteCommand(IntPtr IpcClients, uint[] addressIdentifiers, string CommandXml)
        {
            List<Detector> detectors = FindDetectors(addressIdentifiers);
            // Nothing is executed unless every address is known.
            if (detectors == null || detectors.Count * 4 != addressIdentifiers.Length)
            {
                return false;
            }
            lock (_Lock)
            {
                detectors.ForEach(d => ExecutedCommands.Add(Tuple.Create(d.EntityIdentifier, CommandXml)));
            }
            return true;
        }

        #endregion

        #region Documents and logon data

        public override void APISaveFileAsync(IntPtr IpcClients, string fileName, byte[] fileContent, uint identifier, uint transactionId, IntPtr callbackFileSaved)
        {
            lock (_Lock)
            {
                Files[identifier] = Tuple.Create(fileName, (byte[])fileContent.Clone());
            }
            Later(() => Invoke(callbackFileSaved, transactionId));
        }

        public override bool APIReadLogonData(IntPtr ipcClients)
        {
            Call(ipcClients, UserData, PermissionName, PermissionId, Divisions.Count);
            for (int i = 0; i < Divisions.Count; i++)
            {
                Division d = Divisions[i];
                Call(ipcClients, DivisionCallBack, i, d.Name, d.Identifier, d.InternalIdentifier, d.IsCommonDivision, d.Color.B, d.Color.G, d.Color.R);
            }
            return true;
        }

        #endregion

        #region Alarm messages

        public override void APISubscribeAlarmMessages(IntPtr singleton, IntPtr callbackMessageState, IntPtr callbackError)
        {
            Register(singleton, AlarmStateChanged, callbackMessageState);
            Register(singleton, AlarmError, callbackError);
        }

        public override void APIUnsubscribeAlarmMessages(IntPtr singleton)
        {
            Register(singleton, AlarmStateChanged, IntPtr.Zero);
            Register(singleton, AlarmError, IntPtr.Zero);
        }

        public override void APIAcceptAlarmMessageAsync(IntPtr singleton, uint identifier, string ipAddresses, IntPtr callbackAcceptConfirmed)
        {
            Later(() =>
            {
                bool accepted = MoveAlarm(identifier, EAlarmMessageState.EALARM_MESSAGE_STATE_NEW, EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED, singleton, string.Empty);
                Invoke(callbackAcceptConfirmed, identifier, accepted);
            });
        }

        public override void APIDeleteAcceptedAlarmMessage(IntPtr singleton, AlarmMessage message)
        {
            MoveAlarm(message.Identifier, EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED, EAlarmMessageState.EALARM_MESSAGE_STATE_DELETED, singleton, string.Empty);
        }

        public override void APISetAlarmMessageToWorkflow(IntPtr singleton, AlarmMessage message, string authorizationGroup)
        {
            MoveAlarm(message.Identifier, EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED, EAlarmMessageState.EALARM_MESSAGE_STATE_TO_WORKFLOW, singleton, authorizationGroup);
        }

        public override void APIFreeAlarmMessage(IntPtr singleton, uint identifier)
        {
            MoveAlarm(identifier, EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED, EAlarmMessageState.EALARM_MESSAGE_STATE_NEW, singleton, string.Empty);
        }

        public override void APIDeleteAlarmMessagesAsync(IntPtr singleton, string identifiers, uint transactionId, IntPtr callbackDeleteConfirmed)
        {
            Later(() =>
            {
                var notDeleted = new List<string>();
                foreach (string text in identifiers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    uint identifier;
                    if (!uint.TryParse(text, out identifier) || !MoveAlarm(identifier, null, EAlarmMessageState.EALARM_MESSAGE_STATE_DELETED, singleton, string.Empty))
                    {
                        notDeleted.Add(text);
                    }
                }
                Invoke(callbackDeleteConfirmed, transactionId, string.Join(";", notDeleted));
            });
        }

        /// <summary>
        /// Moves a known alarm that is in state from (null: in any other state) to state to and tells
        /// the subscribed clients.
        /// </summary>
        private bool MoveAlarm(uint identifier, EAlarmMessageState? from, EAlarmMessageState to, IntPtr client, string authorizationGroup)
        {
            string user;
            EAlarmMessageState state;
            lock (_Lock)
            {
                if (!Alarms.TryGetValue(identifier, out state) || state == to || (from != null && state != from))
                {
                    return false;
                }
                Alarms[identifier] = to;
                _LoggedOnUsers.TryGetValue(client, out user);
            }
            NotifyAlarm(identifier, state, to, user ?? string.Empty, authorizationGroup);
            return true;
        }

        private void NotifyAlarm(uint identifier, EAlarmMessageState oldState, EAlarmMessageState newState, string user, string authorizationGroup)
        {
            CallAll(AlarmStateChanged, oldState, newState, new AlarmMessage { Identifier = identifier }, DateTime.Now, user, authorizationGroup);
        }

        #endregion

        #region Helpers

        private bool IsPassword(string username, string password)
        {
            string known;
            return username != null && Users.TryGetValue(username, out known) && known == password;
        }

        /// <summary>
        /// Ends the connection of a client and frees its session string. Called under the lock.
        /// </summary>
        private void EndSession(IntPtr client)
        {
            IntPtr session;
            if (_SessionStrings.TryGetValue(client, out session))
            {
                Marshal.FreeHGlobal(session);
                _SessionStrings.Remove(client);
            }
            Sessions.Remove(client);
            _LoggedOnUsers.Remove(client);
        }

        private IntPtr[] ClientsSnapshot()
        {
            lock (_Lock)
            {
                return Clients.ToArray();
            }
        }

        private Detector FindDetector(string qualifiedName)
        {
            lock (_Lock)
            {
                return Detectors.FirstOrDefault(d => d.FullName == qualifiedName);
            }
        }

        private Detector FindDetector(EntityIdentifier identifier)
        {
            lock (_Lock)
            {
                return Detectors.FirstOrDefault(d => identifier.Equals(d.EntityIdentifier));
            }
        }

        /// <summary>
        /// The known detectors at addresses given as device, group, detector and sensor in a row;
        /// null for no array.
        /// </summary>
        private List<Detector> FindDetectors(uint[] addressIdentifiers)
        {
            if (addressIdentifiers == null)
            {
                return null;
            }
            var found = new List<Detector>();
            for (int i = 0; i + 3 < addressIdentifiers.Length; i += 4)
            {
                Detector detector = FindDetector(new EntityIdentifier
                {
                    Device = addressIdentifiers[i],
                    Group = addressIdentifiers[i + 1],
                    Detector = addressIdentifiers[i + 2],
                    Sensor = addressIdentifiers[i + 3]
                });
                if (detector != null)
                {
                    found.Add(detector);
                }
            }
            return found;
        }

        /// <summary>
        /// Keeps a client's callback pointer under its name; IntPtr.Zero unregisters it.
        /// </summary>
        private void Register(IntPtr client, string name, IntPtr funct)
        {
            lock (_Lock)
            {
                Dictionary<string, IntPtr> callbacks;
                if (!_Callbacks.TryGetValue(client, out callbacks))
                {
                    callbacks = _Callbacks[client] = new Dictionary<string, IntPtr>();
                }
                if (funct == IntPtr.Zero)
                {
                    callbacks.Remove(name);
                    if (callbacks.Count == 0)
                    {
                        _Callbacks.Remove(client);
                    }
                }
                else
                {
                    callbacks[name] = funct;
                }
            }
        }

        /// <summary>
        /// Calls the client's callback of that name, if one is registered.
        /// </summary>
        private void Call(IntPtr client, string name, params object[] args)
        {
            IntPtr funct = IntPtr.Zero;
            lock (_Lock)
            {
                Dictionary<string, IntPtr> callbacks;
                if (_Callbacks.TryGetValue(client, out callbacks))
                {
                    callbacks.TryGetValue(name, out funct);
                }
            }
            if (funct != IntPtr.Zero)
            {
                Invoke(funct, args);
            }
        }

        /// <summary>
        /// Calls the callback of that name of every client that registered one.
        /// </summary>
        private void CallAll(string name, params object[] args)
        {
            foreach (IntPtr client in ClientsSnapshot())
            {
                Call(client, name, args);
            }
        }

        /// <summary>
        /// For a pointer made by Marshal.GetFunctionPointerForDelegate the runtime hands back the
        /// delegate it was made from, so the call reaches the proxy without marshalling.
        /// </summary>
        private static void Invoke(IntPtr funct, params object[] args)
        {
            Marshal.GetDelegateForFunctionPointer(funct, typeof(MulticastDelegate)).DynamicInvoke(args);
        }

        /// <summary>
        /// Answers on another thread after the request has returned, as the native side does.
        /// </summary>
        private static void Later(Action answer)
        {
            Task.Run(async () =>
            {
                await Task.Delay(AnswerDelayMilliseconds);
                answer();
            });
        }

        #endregion
    }
}
