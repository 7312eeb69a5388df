using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Bis.Core;
using Ixdalin.BIS.CommonRequirementsInterfaces;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using BisClientProxyInterfaces.Entities;
using BisClientProxyInterfaces;

namespace BisClientProxyImpl
{
    public class EntitiesProxy : IEntitiesProxy
    {
        /// <summary>
        /// A default-constructed identifier that SubscribeOpcCurrentValues compares against the
        /// reported address id to detect an address that could not be decoded.
        /// </summary>
        private static EntityIdentifier _NullIdentifier = new EntityIdentifier();
        #region Delegates for Entities
        /// <summary>
        /// Parameter types, their order and the MarshalAs settings must match the native callback
        /// signatures; LPWStr strings arrive as null-terminated UTF-16.
        /// </summary>
        private delegate void OnNbStateChangesBackDelegate([MarshalAs(UnmanagedType.U4)] uint nbStateChanges);

        // When it's a full artificial state list notification, deviceindex is -1
        // When it's a State list notification on a single address deviceindex is the 0 based index of the address next to "NbStateChanges notification
        // GroupId, DetectorId, SensorId may be 0xFFFFFFFF if notification is on a detector or a device (sensor is the only mandatoy field to build an adress)
        private delegate void OnStateChangeBackDelegate([MarshalAs(UnmanagedType.I4)] int deviceindex
                                                        , [MarshalAs(UnmanagedType.U4)]uint device
                                                        , [MarshalAs(UnmanagedType.U4)]uint group
                                                        , [MarshalAs(UnmanagedType.U4)]uint detector
                                                        , [MarshalAs(UnmanagedType.U4)]uint sensor
                                                        , [MarshalAs(UnmanagedType.U4)] uint state
                                                        , [MarshalAs(UnmanagedType.LPWStr)] string OpcCurrentValue);

        public delegate void OnLocationDetailsReceivedInteropDelegate(LocationDetailsMessage locationDetailsMessage);

        private delegate void OnNbDetectorsBackDelegate([MarshalAs(UnmanagedType.U4)] uint nbDetectors);

        // Called once per device according to nbDetectors count returned by "NbDetectors"
        private delegate void OnDetectorBackDelegate([MarshalAs(UnmanagedType.I4)] int detectorindex
                                                     , [MarshalAs(UnmanagedType.U4)] uint device
                                                     , [MarshalAs(UnmanagedType.U4)] uint group
                                                     , [MarshalAs(UnmanagedType.U4)] uint detector
                                                     , [MarshalAs(UnmanagedType.U4)] uint sensor
                                                     , [MarshalAs(UnmanagedType.LPWStr)] string qualifiedname
                                                     , [MarshalAs(UnmanagedType.LPWStr)] string detectorTypeId
                                                     , [MarshalAs(UnmanagedType.LPWStr)] string detectorTypeName
                                                     , [MarshalAs(UnmanagedType.LPWStr)] string description
                                                     , [MarshalAs(UnmanagedType.U4)] uint state
                                                     , [MarshalAs(UnmanagedType.LPWStr)] string OpcCurrentValue
                                                     , bool isSubscribed
                                                     );
        public delegate void OnLinkedDetectorsReceivedInteropDelegate(LinkedDevicesMessage linkedDevicesMessage);
        public delegate void OnDetectorTypesReceivedInteropDelegate([MarshalAs(UnmanagedType.LPWStr)] string detectorTypeXml);
        public delegate void OnStateListReceivedInteropDelegate([MarshalAs(UnmanagedType.LPWStr)]string stateListXml);
        public delegate void OnStatesReceivedInteropDelegate([MarshalAs(UnmanagedType.LPWStr)] string statesXml);
        public delegate void OnCommandsReceivedInteropDelegate([MarshalAs(UnmanagedType.LPWStr)] string commandsXml);
        private delegate void OnNbAddressesDetectorsBackDelegate([MarshalAs(UnmanagedType.U4)] uint nbDetectors);
        private delegate void OnAddressesDetectorCallBackDelegate([MarshalAs(UnmanagedType.I4)]int detectorindex,
                                                         [MarshalAs(UnmanagedType.U4)]uint device,
                                                         [MarshalAs(UnmanagedType.U4)]uint group,
                                                         [MarshalAs(UnmanagedType.U4)]uint detector,
                                                         [MarshalAs(UnmanagedType.U4)]uint sensor,
                                                         [MarshalAs(UnmanagedType.LPWStr)]string qualifiedname,
                                                         [MarshalAs(UnmanagedType.LPWStr)]string detectorTypeId,
                                                         [MarshalAs(UnmanagedType.LPWStr)]string detectorTypeName,
                                                         [MarshalAs(UnmanagedType.LPWStr)]string description);
        
        private delegate void OnOpcCurrentValueCallBackDelegate(bool rawValueSet, [MarshalAs(UnmanagedType.LPWStr)] string rawValue);
        private delegate void OnAddressIdBackDelegate([MarshalAs(UnmanagedType.U4)] uint device,
                                                      [MarshalAs(UnmanagedType.U4)] uint group,
                                                      [MarshalAs(UnmanagedType.U4)] uint detector,
                                                      [MarshalAs(UnmanagedType.U4)] uint sensor);

        #endregion

        #region Private fields
        private string _RemoteComputer;

        #region CallBack pointers to destroy

        private CallBackDelegate _OnNbStateChangesPtr = null;
        private CallBackDelegate _OnStateChangePtr = null;

        private CallBackDelegate _OnLocationDetailsReceived = null;

        private CallBackDelegate _OnNbDetectorsptr = null;
        private CallBackDelegate _OnDetectorptr = null;
        /// <summary>
        /// Lets an out-of-range detector index be logged once instead of on every callback; it is
        /// cleared by the next in-range index.
        /// </summary>
        private bool _IndexOutOfRangeNotified = false;

        private CallBackDelegate _OnLinkedDetectorsReceived = null;
        private CallBackDelegate _OnNbAddressesDetectorsReceived = null;
        private CallBackDelegate _OnAddressesDetectorReceived = null;
        private bool _IndexOutOfRangeAddressesDetectorNotified = false;
        private CallBackDelegate _OnDetectorTypesReceived = null;
        private CallBackDelegate _OnStateListReceived = null;
        private CallBackDelegate _OnStatesReceived = null;
        private CallBackDelegate _OnOpcCurrentValueptr;
        private double _OpcCurrentValuesExpiryDuration;
        private CallBackDelegate _OnAddressIdptr;
        #endregion

        #region Interops
        private IBisClientInterops _Interops;
        #endregion
        #region Destroyed dynamically according to received notification
        private LineConditionChangeNotification[]
            _LineConditionChangeNotifications;
        private OnLineConditionChangesDelegate _NotificationsHandler;
        #endregion

        private CallBackDelegate _OnCommandsReceived;
        private AsynchronObject<LocationDetails[]> _locationDetailsObject = new AsynchronObject<LocationDetails[]> {Description = "LocationDetails Object"};
        private AsynchronObject<Detector[]> _DetectorsObject = new AsynchronObject<Detector[]>{Description="Detectors Object"};
        /// <summary>
        /// Maps a detector id to its qualified name; OnDetector fills it and OnStateChange reads
        /// it. The default comparer orders the keys, so EntityIdentifier must be comparable.
        /// </summary>
        private SortedList<EntityIdentifier, string> _SubscribedDetectors = new SortedList<EntityIdentifier, string>();
        private AsynchronObject<Detector[]> _detectorsByLinksObject = new AsynchronObject<Detector[]>{Description="Detectors by links Object"};
        private AsynchronObject<Detector[]> _AddressesDetectorsObject = new AsynchronObject<Detector[]>{Description="Detectors by addresses Object"};
        private AsynchronObject<string> _detectorTypesObject = new AsynchronObject<string>{Description="Detector types object"};
        private AsynchronObject<string> _StateListObject = new AsynchronObject<string> { Description = "State List object" };
        private AsynchronObject<string> _StatesObject = new AsynchronObject<string> { Description = "States object" };
        /// <summary>
        /// Guards _ClientSubscribedEntitiesForOpcCurrentValues and serialises the OPC interop calls
        /// together with their waits on _EntityIdentifierObject and _OpcCurrentValueObject.
        /// </summary>
        private object _OpcCurrentValuesLock = new object();

        // This timer eventually expires a OPC Values Subscription
        // for which the client has disappeared without unsubscribing
        // (Crash on client side)
        private System.Timers.Timer _OpcCurrentValuesSubscribedEntitiesTimer = new System.Timers.Timer();

        /// <summary>
        /// Maps a session id to the entities that session subscribed for OPC current values.
        /// </summary>
        private SortedList<string, SubscribedEntities> _ClientSubscribedEntitiesForOpcCurrentValues
            = new SortedList<string, SubscribedEntities>();

        /// <summary>
        /// Maps an address to the time of its last subscribe or read, for the expiry timer; it is
        /// guarded by locking the dictionary itself.
        /// </summary>
        private IDictionary<string, DateTime> _SubscribedOpcCurrentValuesAddresses
            = new Dictionary<string, DateTime>();

        private AsynchronObject<string> _OpcCurrentValueObject = new AsynchronObject<string>{Description="Opc Current Value Object"};
        private AsynchronObject<EntityIdentifier> _EntityIdentifierObject = new AsynchronObject<EntityIdentifier> {Description="Entity Identifier Object"};
        private AsynchronObject<string> _CommandsObject = new AsynchronObject<string>{Description="Commands object"};
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// expiryDuration, in milliseconds, is both the timer interval and the age after which an
        /// OPC address subscription expires; the default of 60000 ms is one minute.
        /// </summary>
        public EntitiesProxy(string remoteComputer, IBisClientInterops interops, double expiryDuration = 60000)
        {
            _RemoteComputer = remoteComputer;
            // Only these four request objects get the remote computer name.
            _DetectorsObject.RemoteComputer = _RemoteComputer;
            _EntityIdentifierObject.RemoteComputer = _RemoteComputer;
            _locationDetailsObject.RemoteComputer = _RemoteComputer;
            _detectorsByLinksObject.RemoteComputer = _RemoteComputer;
            _Interops = interops;

            // Each CallBackDelegate pairs a handler with the interop setter that registers it.
            // Holding them in fields keeps them reachable until DoDispose disposes them.
            _OnAddressIdptr =
                new CallBackDelegate(new OnAddressIdBackDelegate(OnAddressId),
                                  _Interops.APISetOnAddressIdCallBack);
            _OnNbStateChangesPtr =
                new CallBackDelegate(new OnNbStateChangesBackDelegate(OnNbStateChanges),
                                  _Interops.APISetOnNbStateChangesCallBack);
            _OnStateChangePtr =
                new CallBackDelegate(new OnStateChangeBackDelegate(OnStateChange),
                                  _Interops.APISetOnStateChangeCallBack);
            _OnNbDetectorsptr =
                new CallBackDelegate(new OnNbDetectorsBackDelegate(OnNbDetectors),
                                  _Interops.APISetOnNbDetectorsCallBack);
            _OnDetectorptr =
                new CallBackDelegate(new OnDetectorBackDelegate(OnDetector),
                                  _Interops.APISetOnDetectorCallBack);
            _OnOpcCurrentValueptr =
                new CallBackDelegate(new OnOpcCurrentValueCallBackDelegate(OnOpcCurrentValue),
                                     _Interops.APISetOnOpcCurrentValueCallBack);
            _OnLocationDetailsReceived =
                new CallBackDelegate(new OnLocationDetailsReceivedInteropDelegate(OnLocationDetailsReceived),
                                     _Interops.APISetOnLocationDetailsCallBack);
            _OnLinkedDetectorsReceived =
                new CallBackDelegate(new OnLinkedDetectorsReceivedInteropDelegate(OnLinkedDetectorsReceived),
                                     _Interops.APISetOnLinkedDevicesCallBack);
            _OnNbAddressesDetectorsReceived =
                new CallBackDelegate(new OnNbAddressesDetectorsBackDelegate(OnNbAddressesDetectorsReceived),
                                  _Interops.APISetOnNbAddressesDetectorsCallBack);
            _OnAddressesDetectorReceived =
                new CallBackDelegate(new OnAddressesDetectorCallBackDelegate(OnAddressesDetectorsReceived),
                                  _Interops.APISetOnAddressesDetectorsCallBack);
            _OnDetectorTypesReceived =
                new CallBackDelegate(new OnDetectorTypesReceivedInteropDelegate(OnDetectorTypesReceived),
                                     _Interops.APISetOnDetectorTypesCallBack);

            _OnStateListReceived =
                new CallBackDelegate(new OnStateListReceivedInteropDelegate(OnStateListReceived),
                                     _Interops.APISetOnStateListCallBack);

            _OnStatesReceived =
                new CallBackDelegate(new OnStatesReceivedInteropDelegate(OnStatesReceived),
                                     _Interops.APISetOnStatesCallBack);

            _OnCommandsReceived =
                            new CallBackDelegate(new OnCommandsReceivedInteropDelegate(OnCommandsReceived),
                                                 _Interops.APISetOnCommandsCallBack);

            #region opcCurrentValues subscription timer

            _OpcCurrentValuesExpiryDuration = expiryDuration;
            _OpcCurrentValuesSubscribedEntitiesTimer.Interval = expiryDuration;
            _OpcCurrentValuesSubscribedEntitiesTimer.Elapsed += this.expiryTimer_Elapsed;
            // System.Timers.Timer raises Elapsed on a thread pool thread, so the expiry pass runs
            // concurrently with requests and relies on the two locks.
            _OpcCurrentValuesSubscribedEntitiesTimer.Start();

            #endregion
        }

        #region Lifecycle
        public void DoDispose()
        {
            // After this, the request objects are null. A later request fails when it locks one,
            // and a callback fails when it touches one.
            _detectorTypesObject = null;
            _StateListObject = null;
            _StatesObject = null;
            _OpcCurrentValueObject = null;
            _CommandsObject = null;
            _DetectorsObject = null;
            _detectorsByLinksObject = null;
            _AddressesDetectorsObject = null;
            _EntityIdentifierObject = null;
            _CommandsObject = null;
            _locationDetailsObject = null;

            // Explicitly release this managed delegate used as notificationsHandler for interop
            _NotificationsHandler = null;

            if (_OpcCurrentValuesSubscribedEntitiesTimer != null)
            {
                // The timer is stopped and unhooked before disposal, so it starts no further
                // expiry passes.
                _OpcCurrentValuesSubscribedEntitiesTimer.Stop();
                _OpcCurrentValuesSubscribedEntitiesTimer.Elapsed -= this.expiryTimer_Elapsed;
                _OpcCurrentValuesSubscribedEntitiesTimer.Dispose();
                _OpcCurrentValuesSubscribedEntitiesTimer = null;
            }


            _OnAddressIdptr.Dispose();
            _OnOpcCurrentValueptr.Dispose();
            _OnNbStateChangesPtr.Dispose();
            _OnStateChangePtr.Dispose();
            _OnNbDetectorsptr.Dispose();
            _OnDetectorptr.Dispose();
            _OnLocationDetailsReceived.Dispose();
            _OnLinkedDetectorsReceived.Dispose();
            _OnNbAddressesDetectorsReceived.Dispose();
            _OnAddressesDetectorReceived.Dispose();
            _OnDetectorTypesReceived.Dispose();
            _OnStateListReceived.Dispose();
            _OnStatesReceived.Dispose();
            _OnCommandsReceived.Dispose();
        }

        public void OnIndicateDisconnection(string DisconnectedSessionId)
        {
            lock (_OpcCurrentValuesLock)
            {
                // Only the local bookkeeping is dropped here; no interop unsubscribe is sent. The
                // address timestamps stay, and the expiry pass then finds no session holding them
                // and removes them from tracking.
                if (_ClientSubscribedEntitiesForOpcCurrentValues.ContainsKey(DisconnectedSessionId))
                {
                    _ClientSubscribedEntitiesForOpcCurrentValues.Remove(DisconnectedSessionId);
                }
            }
        }

        public void OnIndicateBisServersDisconnected()
        {
            lock (_OpcCurrentValuesLock)
            {
                // Clears local subscriptions for all sessions without interop unsubscribe calls;
                // the expiry pass later drops the tracked addresses.
                _ClientSubscribedEntitiesForOpcCurrentValues.Clear();
            }
        }

        #endregion

        #endregion

        #region IEntities Members
        #region Entities

        /// <summary>
        /// Callback function used by the interop to notify the proxy that state (condition) change notifications 
        /// has to be transmitted to the proxy implementor, here the BTP with the given number of state changes. 
        /// </summary>
        /// <param name="nbStateChanges">
        /// Number of Detectors that will be transmitted to the Detector State Machine
        /// </param>
        private void OnNbStateChanges(uint nbStateChanges)
        {
            // The buffer is sized by the count that precedes the indexed OnStateChange calls. Each
            // indexed call must be below this count, or the store below throws
            // IndexOutOfRangeException. Entries never sent stay null in the array passed to the
            // handler. The next count allocates a new array rather than reusing this one.
            _LineConditionChangeNotifications = new LineConditionChangeNotification[nbStateChanges];
        }
        
        private void OnStateChange(int deviceindex
                                   , uint device
                                   , uint group
                                   , uint detector
                                   , uint sensor
                                   , uint state, string opcCurrentValue)
        {
            // Index -1 closes the batch, and everything stored since the last count goes to the
            // handler. Without a handler the batch is dropped.
            if (-1 == deviceindex)
            {
                if (null != _NotificationsHandler)
                {
                    // If the received event came from the BisServer, the entries in the buffer have to be 
                    // transmitted to the ESM
                    // Note that for the ESMBTP Module, the InfoCode is not used
                    _NotificationsHandler(_LineConditionChangeNotifications, 0);
                }
            }
            else
            {
                // Call Back from the machine
                _LineConditionChangeNotifications[deviceindex] = new LineConditionChangeNotification
                    {
                        Device = device,
                        Group = group,
                        Detector = detector,
                        Sensor = sensor,
                        NewLineCondition = state,
                        OpcCurrentValue = opcCurrentValue
                    };

                // A qualified name is known only for detectors already received through
                // OnDetector; otherwise QualifiedName is left unset.
                var key = new EntityIdentifier(_LineConditionChangeNotifications[deviceindex]);
                
                // Try to add a qualified name to the notification object
                if (_SubscribedDetectors.ContainsKey(key))
                {
                    _LineConditionChangeNotifications[deviceindex].QualifiedName = _SubscribedDetectors[key];
                }
            }

        }

        public LocationDetails[] GetLocationDetails(string[] divisions, string authorization)
        {
            LocationDetails[] result = null;

            // Each request locks its own AsynchronObject, so only one request of this kind is
            // pending at a time. Clearing it first keeps a previous result from being returned.
            // The wait happens only when the interop accepted the request; otherwise null is
            // returned.
            lock (_locationDetailsObject)
            {
                _locationDetailsObject.SetObject(null);
                if (_Interops.APIGetLocationDetailsMessage(divisions, authorization))
                {
                    result = _locationDetailsObject.WaitForResult();
                }
            }
            return result;
        }

        private void OnLocationDetailsReceived(LocationDetailsMessage locationDetailsMessage)
        {
            // A null message is logged and does not call OnObjectReady, so the waiting request is
            // not released from here. By contrast, OnStateListReceived, OnStatesReceived and
            // OnCommandsReceived signal even on null and hand the caller null. ToArray stores a
            // new array rather than the message's own list.
            if (locationDetailsMessage != null)
            {
                // copy the array
                _locationDetailsObject.SetObject(locationDetailsMessage.LocationDetailsList.ToArray()); 

                // indicate the notification was received
                _locationDetailsObject.OnObjectReady();
            }
            else
            {
                BisLogger.Instance.WriteError("Error in OnLocationDetailsReceived, locationDetailsMessage is null");
            } 
        }

        public Detector[]
            SubscribeDetectorQualifiedNames(OnLineConditionChangesDelegate notificationsHandler, string[] displaynames)
        {
            // The handler is stored outside the lock and whatever the outcome of the subscribe, so
            // the last caller's handler receives all later state change batches.
            Detector[] result = null;

            // Note that _DetectorsObject is locked before it is set to null and
            // APISubscribeDetectorQualifiedNames is called, so a second caller cannot clear it
            // while this one receives its detectors
            _NotificationsHandler = notificationsHandler;
            lock (_DetectorsObject)
            {
                // Clearing to null is what lets OnNbDetectors allocate a fresh array for this
                // request.
                _DetectorsObject.SetObject(null);
                if (_Interops.APISubscribeDetectorQualifiedNames(displaynames))
                {
                    result = _DetectorsObject.WaitForResult();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true if the multi BIS feature is licensed
        /// </summary>
        /// <returns>true if the multi BIS feature is licensed</returns>
        public bool IsMultiBisFeatureLicensed()
        { 
            return _Interops.APIIsMultiBisFeatureLicensed();
        }
        
        private void OnNbDetectors(uint nbDetectors)
        {
            // The array is allocated only when the request has cleared the object, so a repeated
            // count within the same request does not replace a partly filled array. A count of
            // zero completes at once, since no OnDetector call follows to signal.
            if (_DetectorsObject.GetObject() == null)
            {
                _DetectorsObject.SetObject(new Detector[nbDetectors]);

                if (nbDetectors == 0)
                {
                    _DetectorsObject.OnObjectReady();
                }
            }
            
        }

        private void OnDetector(int detectorindex, uint device, uint group, uint detector, uint sensor, string qualifiedname, string detectorTypeId, string detectorTypeName, string description, uint state, string opcCurrentValue, bool isSubscribed)
        {
                var aDetector = new Detector();

                aDetector.EntityIdentifier = new EntityIdentifier
                                                 {
                                                     Device = device,
                                                     Group = group,
                                                     Detector = detector,
                                                     Sensor = sensor
                                                 };
                aDetector.FullName = qualifiedname;
                aDetector.DetectorTypeId = detectorTypeId;
                aDetector.DetectorTypeName = detectorTypeName;
                aDetector.ShortInfo = description;
                aDetector.LineCondition = state;
                aDetector.OpcCurrentValue = opcCurrentValue; 

                // Completion is signalled when the last index arrives, not when all entries are
                // filled, so entries never sent stay null in the result. Out-of-range indices are
                // logged once, until an in-range index clears the flag.
                if (detectorindex < _DetectorsObject.GetObject().Length)
                {
                    // Clear the flag
                    _IndexOutOfRangeNotified = false;

                    // Store object at the right place
                    _DetectorsObject.GetObject()[detectorindex] = aDetector;
                    // The qualified name of every received detector is kept for OnStateChange;
                    // nothing in this class removes entries.
                    _SubscribedDetectors[aDetector.EntityIdentifier] = qualifiedname;

                    // SubscriptionState is set before OnObjectReady below, so the waiting request
                    // sees it.
                    if (!isSubscribed)
                        aDetector.SubscriptionState = ESubscriptionState.esNotSubscribed;
                    else
                        aDetector.SubscriptionState = ESubscriptionState.esAlreadySubscribed;

                    // If last detector, notify that all detectors hav been received
                    if (_DetectorsObject.GetObject().Length == detectorindex + 1)
                    {
                        _DetectorsObject.OnObjectReady();
                    }
                }
                else if (!_IndexOutOfRangeNotified)
                {
                    // Set the flag, log and don't loop
                    BisLogger.Instance.WriteError(
                        "{0} | detector index '{1}' is higher as the array size '{2}'",
                        _RemoteComputer, detectorindex, _DetectorsObject.GetObject().Length);
                    _IndexOutOfRangeNotified = true;
                }
        }

        public Detector[] GetDetectorsByLinks(string[] links, string authorization)
        {
            Detector[] result = null;

            lock (_detectorsByLinksObject)
            {
                _detectorsByLinksObject.SetObject(null);
                if (_Interops.APIGetLinkedDevicesMessage(links, authorization))
                {
                    result = _detectorsByLinksObject.WaitForResult();
                }
            }
            return result;
        }

        private void OnLinkedDetectorsReceived(LinkedDevicesMessage linkedDevicesMessage)
        {
            if (linkedDevicesMessage != null)
            {
                // copy the array
                _detectorsByLinksObject.SetObject(linkedDevicesMessage.Detectors.ToArray());

                // indicate the notification was received
                _detectorsByLinksObject.OnObjectReady();
            }
            else
            {
                BisLogger.Instance.WriteError("Error in OnLinkedDevicesReceived, linkedDevicesMessage is null");
            }
        }

        public Detector[] GetDetectorsByAddresses(string[] addresses)
        {
            Detector[] result = null;
            lock (_AddressesDetectorsObject)
            {
                // Clearing to null is what lets OnNbAddressesDetectorsReceived allocate a fresh
                // array for this request.
                _AddressesDetectorsObject.SetObject(null);
                if (_Interops.APIGetAddressesDetectors(addresses))
                {
                    result = _AddressesDetectorsObject.WaitForResult();
                }
            }
            return result;
        }

        private void OnNbAddressesDetectorsReceived(uint nbDetectors)
        {
            if (_AddressesDetectorsObject.GetObject() == null)
            {
                _AddressesDetectorsObject.SetObject(new Detector[nbDetectors]);

                if (nbDetectors == 0)
                {
                    _AddressesDetectorsObject.OnObjectReady();
                }
            }
        }

        /// <summary>
        /// Detectors Addresses notification
        /// </summary>
        private void OnAddressesDetectorsReceived(int detectorindex,
                                                  uint device,
                                                  uint group,
                                                  uint detector,
                                                  uint sensor,
                                                  string qualifiedname,
                                                  string detectorTypeId,
                                                  string detectorTypeName,
                                                  string description)
        {
            var aDetector = new Detector();

            aDetector.EntityIdentifier = new EntityIdentifier
                {
                    Device = device,
                    Group = group,
                    Detector = detector,
                    Sensor = sensor
                };
            aDetector.FullName = qualifiedname;
            aDetector.DetectorTypeId = detectorTypeId;
            aDetector.DetectorTypeName = detectorTypeName;
            aDetector.ShortInfo = description;

            // Same rules as OnDetector: completion comes with the last index, unsent entries stay
            // null, and out-of-range indices are logged once per run.
            if (detectorindex < _AddressesDetectorsObject.GetObject().Length)
            {
                // Clear the flag
                _IndexOutOfRangeAddressesDetectorNotified = false;

                // Store object at the right place
                _AddressesDetectorsObject.GetObject()[detectorindex] = aDetector;

                // If last detector, nofity that all detectors hav been received
                if (_AddressesDetectorsObject.GetObject().Length == detectorindex + 1)
                {
                    _AddressesDetectorsObject.OnObjectReady();
                }
            }
            else if (!_IndexOutOfRangeAddressesDetectorNotified)
            {
                // Set the flag, log and don't loop
                BisLogger.Instance.WriteError(
                    "{0} | OnAddressesDetectorsReceived detector index '{1}' is higher as the array size '{2}'",
                    _RemoteComputer, detectorindex, _AddressesDetectorsObject.GetObject().Length);
                _IndexOutOfRangeAddressesDetectorNotified = true;
            }
        }

        /// <summary>
        /// Gets all detector types as a Xml string
        /// </summary>
        /// <returns>Xml</returns>
        public string GetAllDetectorTypesAsXml()
        {
            string result = null;

            lock (_detectorTypesObject)
            {
                _detectorTypesObject.SetObject(null);
                if (_Interops.APIGetDetectorTypes())
                {
                    result = _detectorTypesObject.WaitForResult();
                }
            }

            return result;
        }

        private void OnDetectorTypesReceived(string detectorTypeXml)
        {
            if (detectorTypeXml != null)
            {
                _detectorTypesObject.SetObject(detectorTypeXml);
                
                // indicate the notification was received
                _detectorTypesObject.OnObjectReady();
            }
            else
            {
                BisLogger.Instance.WriteError("Error in OnDetectorTypesReceived, detectorTypeXml is null");
            }
        }

        /// <summary>
        /// Gets all state list as a Xml string
        /// </summary>
        /// <returns>Xml</returns>
        public string GetAllStateListAsXml()
        {
            string result = null;

            lock (_StateListObject)
            {
                _StateListObject.SetObject(null);
                if (_Interops.APIGetStateList())
                {
                    result = _StateListObject.WaitForResult();
                }
            }

            return result;
        }

        private void OnStateListReceived(string stateListXml)
        {
            // A null string is logged but still signalled, so GetAllStateListAsXml returns null
            // instead of staying blocked.
            if (stateListXml != null)
            {
                _StateListObject.SetObject(stateListXml);
            }
            else
            {
                BisLogger.Instance.WriteError("Error in OnStateListReceived, stateListXml is null");
            }

            // indicate the notification was received
            _StateListObject.OnObjectReady();
        }

        /// <summary>
        /// Gets all state as a Xml string
        /// </summary>
        /// <returns>Xml</returns>
        public string GetAllStatesAsXml()
        {
            string result = null;

            lock (_StatesObject)
            {
                _StatesObject.SetObject(null);
                if (_Interops.APIGetStates())
                {
                    result = _StatesObject.WaitForResult();
                }
            }

            return result;
        }

        private void OnStatesReceived(string statesXml)
        {
            // A null string is logged but still signalled, so GetAllStatesAsXml returns null.
            if (statesXml != null)
            {
                _StatesObject.SetObject(statesXml);
            }
            else
            {
                BisLogger.Instance.WriteError("Error in OnStatesReceived, statesXml is null");
            }

            // indicate the notification was received
            _StatesObject.OnObjectReady();
        }

        /// <summary>
        /// Subscribes OPC Current Values Notifications for an address
        /// </summary>
        /// <param name="loggedOnUserSessionId">Session Id of the caller</param>
        /// <param name="address">
        /// Address of the value to subscribe OPC Current Notifications
        /// </param>
        /// <returns>
        /// Subscription success
        /// </returns>
        public SubscribeResult  SubscribeOpcCurrentValues(string loggedOnUserSessionId, string address)
        {
            // The address timestamp is set before the interop call and whatever its result, so
            // every requested address is later checked by the expiry timer.
            lock (_SubscribedOpcCurrentValuesAddresses)
            {
                if (!_SubscribedOpcCurrentValuesAddresses.ContainsKey(address))
                {
                    _SubscribedOpcCurrentValuesAddresses.Add(address, DateTime.Now);
                }
                else
                {
                    _SubscribedOpcCurrentValuesAddresses[address] = DateTime.Now;
                }
            }

            lock (_OpcCurrentValuesLock)
            {
                SubscribeResult result =
                    _Interops.APISubscribeOpcCurrentValues(loggedOnUserSessionId, address);

                // If subscription has been
                //  - transmitted to Bis(es) server(s)
                //  - and validated on the Bis server(s), 
                // Adds the (sessionId, address) subscription to the subscription list
                // for later unsubscribe and automatic subscription clean up
                // 
                if (SubscribeResult.esSuccess == result)
                {
                    if (!_ClientSubscribedEntitiesForOpcCurrentValues.ContainsKey(loggedOnUserSessionId))
                    {
                        _ClientSubscribedEntitiesForOpcCurrentValues.Add(loggedOnUserSessionId,
                                                                         new SubscribedEntities());
                    }
                    SubscribedEntities subscribedEntities =
                        _ClientSubscribedEntitiesForOpcCurrentValues[loggedOnUserSessionId];

                    // The identifier comes from OnAddressId, which the interop calls after a
                    // successful subscribe. A null result maps to esNoValueProviderFound and the
                    // default identifier maps to esUnableToDecodeAddress.
                    EntityIdentifier addressId = _EntityIdentifierObject.WaitForResult();

                    if (addressId != null)
                    {
                        if (!_NullIdentifier.Equals(addressId))
                        {
                            subscribedEntities.SubscribeEntity(addressId, address);
                            return SubscribeResult.esSuccess;
                        }
                        else
                        {
                            BisLogger.Instance.WriteDebug(
                                "{0} | SubscribeOpcCurrentValues: identifier is Null Identifier !", _RemoteComputer);
                            return SubscribeResult.esUnableToDecodeAddress;
                        }
                    }
                    else
                    {
                        BisLogger.Instance.WriteWarning(
                            "{0} | SubscribeOpcCurrentValues for '{1}' returned null !", _RemoteComputer, address);
                        return SubscribeResult.esNoValueProviderFound;
                    }
                }
                else
                {
                    BisLogger.Instance.WriteDebug(
                        "{0} | SubscribeOpcCurrentValues failed !", _RemoteComputer);
                    return result;
                }
            }
        }
          
        /// <summary>
        /// Reads a OPC Current Value. 
        /// Notice: This will activate subscription if not already done.
        /// Reason is that the subscription for current may be a publish subscribe while read expects a 
        /// synchronous behavior
        /// </summary>
        /// <param name="loggedOnUserSessionId">
        /// Session identifier of the caller
        /// </param>
        /// <param name="address">
        /// Address of the value to read
        /// </param>
        /// <returns>
        /// OPC current value
        /// </returns>
        /// <exception cref="Exception">
        /// Address subscription has failed
        /// </exception>
        public string ReadOpcCurrentValue(string loggedOnUserSessionId, string address)
        {
            string result = null;
            // Held for the whole read, so one caller's subscribe, identifier lookup and wait on
            // _OpcCurrentValueObject are not interleaved with another caller's.
            lock (_OpcCurrentValuesLock)
            {
                // If no loggedOnUserSessionId has not found the address
                // or no subscription has already been done for the address
                // for the user, do it
                if (!_ClientSubscribedEntitiesForOpcCurrentValues.ContainsKey(loggedOnUserSessionId) ||
                    _ClientSubscribedEntitiesForOpcCurrentValues[loggedOnUserSessionId].FindEntity(address) == null)
                {
                    // Monitor locks are reentrant, so SubscribeOpcCurrentValues can take
                    // _OpcCurrentValuesLock again on this thread. It also takes
                    // _SubscribedOpcCurrentValuesAddresses while this lock is held, which is the
                    // same order the expiry timer uses.
                    SubscribeResult res = // uses _EntityIdentifierObject
                        SubscribeOpcCurrentValues(loggedOnUserSessionId, address);

                    // A failed subscribe surfaces as an Exception whose message is the
                    // SubscribeResult name, e.g. "esNoValueProviderFound".
                    if (SubscribeResult.esSuccess != res)
                        throw new Exception(res.ToString());
                }

                if (_ClientSubscribedEntitiesForOpcCurrentValues.ContainsKey(loggedOnUserSessionId))
                {
                    IEntityIdentifier id =
                        _ClientSubscribedEntitiesForOpcCurrentValues[loggedOnUserSessionId].FindEntity(address);

                    if (id != null)
                    {
                        _Interops.APIReadOpcCurrentValue(id.Device, id.Group, id.Detector, id.Sensor);

                        // This is null when the interop reports the value as not set. The result
                        // also stays null when no identifier is found for the address.
                        result = _OpcCurrentValueObject.WaitForResult();
                    }
                }
            } // end lock

            // Updates Last read date/time
            lock (_SubscribedOpcCurrentValuesAddresses)
            {
                // Only an address already tracked gets its time refreshed; the read itself never
                // adds one, though the subscribe above does.
                if (_SubscribedOpcCurrentValuesAddresses.ContainsKey(address))
                {
                    _SubscribedOpcCurrentValuesAddresses[address] = DateTime.Now;
                }
            }
            return result;
        }
        

        public bool UnsubscribeOpcCurrentValues(string loggedOnUserSessionId, string address)
        {
            bool ret = false;
            lock (_OpcCurrentValuesLock)
            {
                if (_ClientSubscribedEntitiesForOpcCurrentValues.ContainsKey(loggedOnUserSessionId))
                {
                    SubscribedEntities subscribedEntities =
                        _ClientSubscribedEntitiesForOpcCurrentValues[loggedOnUserSessionId];

                    IEntityIdentifier id = subscribedEntities.FindEntity(address);

                    if (id != null)
                    {
                        ret = _Interops.APIUnsubscribeOpcCurrentValues(loggedOnUserSessionId, id.Device, id.Group,
                                   id.Detector, id.Sensor);
                    }

                    // The local entry is removed even if the interop unsubscribe returned false.
                    // ret reports only the interop result, and it is false when the session or the
                    // address is unknown.
                    subscribedEntities.UnsubscribeEntity(address);

                    // An emptied session is removed from the list.
                    if (subscribedEntities.NbEntities == 0)
                    {
                        _ClientSubscribedEntitiesForOpcCurrentValues.Remove(loggedOnUserSessionId);
                    }
                }
            }
            return ret;
        }

        private void expiryTimer_Elapsed(object sender,
                                         System.Timers.ElapsedEventArgs e)
        {
            DateTime currentTime = DateTime.Now;
            // the following ToList is mandatory
            // it prevents a situation when at the end of the while
            // loop, we execute .Remove() and then smaller the input list
            // for .All()
            // _OpcCurrentValuesLock comes first, in the order ReadOpcCurrentValue takes both
            // locks, and it guards the session list that expiredUnsubscribe walks
            lock (_OpcCurrentValuesLock)
            lock (_SubscribedOpcCurrentValuesAddresses)
            {
                // Addresses whose last subscribe or read is older than the expiry duration are
                // unsubscribed for every session holding them. An address stays tracked until all
                // those unsubscribes succeed, so a failed one is retried on the next tick. The
                // check only runs once per interval, so an address can live up to about twice the
                // duration. With the default 60000 ms, an address touched just after a tick is
                // 59.9 s old at the next tick and is dropped at the one after, near 120 s.
                _SubscribedOpcCurrentValuesAddresses
                    .Where(x => (currentTime - x.Value) >
                        TimeSpan.FromMilliseconds
                                (_OpcCurrentValuesExpiryDuration))
                    .ToList()
                    .ForEach(x =>
                    {
                        // UnsubscribeOpcCurrentValues takes _OpcCurrentValuesLock again on this
                        // thread; Monitor locks are reentrant, so this does not block.
                        if (expiredUnsubscribe(x.Key))
                        {
                            _SubscribedOpcCurrentValuesAddresses.Remove(x.Key);
                        }
                    });
            }
        }

        private bool expiredUnsubscribe(string address)
        {
            // ToList is needed because UnsubscribeOpcCurrentValues may remove a session from the
            // sorted list while it is being walked. All stops at the first failed unsubscribe,
            // which leaves the remaining sessions for the next tick. All also returns true when no
            // session holds the address, so such an address is simply dropped from tracking.
            return _ClientSubscribedEntitiesForOpcCurrentValues
                                     .Where(x => x.Value.FindEntity(address) != null)
                                     .ToList()
                                     .All(x => UnsubscribeOpcCurrentValues(x.Key, address));
        }

        /// <summary>
        /// Callback function for Reading an OPC item Value
        /// </summary>
        /// <param name="rawValueSet">
        /// True when returned item value is valid.
        /// When false item value is not set or in error, look for logs
        /// </param>
        /// <param name="rawValue">
        /// Current OPC value as raw value
        /// (csv list of sensor values)
        /// </param>
        public void OnOpcCurrentValue(bool rawValueSet, string rawValue)
        {
            // Sets the value
            if (rawValueSet)
            {
                // indicate OPC values are read
                _OpcCurrentValueObject.SetObject(rawValue);
            }
            else
            {
                // When the interop flags the value as not set, the result is null. OnObjectReady
                // below runs in both cases, so the reader is always released.
                _OpcCurrentValueObject.SetObject(null);
            }

            // Allows the requester to proceed
            _OpcCurrentValueObject.OnObjectReady();
        }

        public void OnAddressId(uint device, uint group, uint detector, uint sensor)
        {
            // The reported ids are published whatever their values; SubscribeOpcCurrentValues
            // treats the default identifier as an address that could not be decoded.
            _EntityIdentifierObject.SetObject(new EntityIdentifier
            {
                Device = device,
                Group = group,
                Detector = detector,
                Sensor = sensor
            });
            _EntityIdentifierObject.OnObjectReady();
        }

        /// <summary>
        /// Extracts device group detector sensor ids out of each
        /// address in the input array
        /// </summary>
        /// <param name="addresses">
        /// Enumeration to extract groups, devices, detectors and sensors
        /// </param>
        /// <returns>
        /// <para>Array as follow</para>
        /// its index where sensor index in the type and id of the enumeration item
        /// <para>range(0) = address[0].Device</para>
        /// <para>range(1) = address[0].Group</para>
        /// <para>range(2) = address[0].Detector</para>
        /// <para>range(3) = address[0].Sensor</para>
        /// <para>range(4) = address[1].Device</para>
        /// <para>...</para>
        /// </returns>
        uint[] GetAddressIdsParts(Entity[] addresses)
        {
            // Four entries per entity, in device, group, detector, sensor order, so two entities
            // give eight values. A null array throws.
            var res = new uint[addresses.Length * 4];
            int i = 0;
            foreach (var entity in addresses)
            {
                res[i++] = entity.EntityIdentifier.Device;
                res[i++] = entity.EntityIdentifier.Group;
                res[i++] = entity.EntityIdentifier.Detector;
                res[i++] = entity.EntityIdentifier.Sensor;
            }

            return res;
        }

        /// <summary>
        /// Extracts device group detector sensor ids out of each address 
        /// entry in the input array. The return value is null when an
        /// address id is missing or invalid.
        /// </summary>
        /// <param name="inputAddrIds">
        /// Ids of addresses to extract groups, devices, detectors and sensors
        /// </param>
        /// <returns>
        /// <para>Array as follows</para>
        /// its index where sensor index in the type and id of the enumeration item
        /// <para>range(0) = first deviceId of the address0</para>
        /// <para>range(1) = first groupId of the address0</para>
        /// <para>range(2) = first detectorId of the address0</para>
        /// <para>range(3) = first sensorId of the address0</para>
        /// <para>range(4) = deviceId of the address1</para>
        /// <para>...</para>
        /// </returns>
        uint[] GetAddressIdsParts(string[] inputAddrIds)
        {
            try
            {
                // Any invalid entry makes the whole result null, not just that entry. An empty
                // array gives an empty result.
                if (inputAddrIds == null)
                {
                    BisLogger.Instance.WriteError("GetAddressIdsParts - Validate failed: Input address id list is empty");
                    return null;
                }

                var outputAddress = new uint[inputAddrIds.Length * 4];
                
                int counter = 0;
                foreach (var addrId in inputAddrIds)
                {
                    #region Syntax checks: 4 dot separated parts for each detector id
                    if (string.IsNullOrEmpty(addrId))
                    {
                        BisLogger.Instance.WriteError("GetAddressIdsParts - Validate failed: address id is null");
                        return null; 
                    }

                    string[] parts = addrId.Split(new [] { '.' });

                    if (parts.Length != 4)
                    {
                        BisLogger.Instance.WriteError("GetAddressIdsParts - Validate failed: Invalid address id {0}", addrId);
                        return null; 
                    }

                    // For each address component, ensure that the component can be parsed to uint
                    foreach (string part in parts)
                    {
                        uint id;

                        // Each part must fit a uint, from 0 to 4294967295. An empty part as in
                        // "1..3.4", "-1" or letters make the result null.
                        if (!uint.TryParse(part, out id)) 
                        {
                            BisLogger.Instance.WriteError("GetAddressIdsParts - Validate failed: Invalid address field '{0}' in address '{1}'", part, addrId);
                            return null;
                        }

                        outputAddress[counter++] = id;
                    }
                    #endregion
                }

                return outputAddress;
            }
            catch (Exception e)
            {
                // Unexpected exceptions also give null, reported on the console rather than
                // through BisLogger.
                Console.WriteLine("GetAddressIdsParts - exception caught {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Executes a command on a set of detectors
        /// </summary>
        /// <param name="detectors">
        /// Set of detectors the execution is requested for
        /// </param>
        /// <param name="command"> 
        /// Command to execute
        /// </param>
        /// <returns>
        /// Indicates whether the request has succeeded or not
        /// </returns>
        public bool ExecuteCommand(Detector[] detectors, ICommandValue command)
        {
            // The flat array holds four ids per detector, in the order
            // GetAddressIdsParts(Entity[]) builds it.
            uint[] addresses =GetAddressIdsParts(detectors);

            return _Interops.APIExecuteCommand(addresses, command.CommandXml);
        }

        /// <summary>
        /// Executes a command on a set of addresses ID
        /// </summary>
        /// <param name="addressIds">
        /// Set of AddressID on which the Commands are to be executed
        /// </param>
        /// <param name="command">
        /// Command to execute
        /// </param>
        /// <returns>
        /// Indicates whether the request has succeeded or not
        /// </returns>
        public bool ExecuteCommandForAddressIds(string[] addressIds, ICommandValue command)
        {
            // addresses is null when any id is invalid, and it is passed on unchanged.
            uint[] addresses = GetAddressIdsParts(addressIds);

            return _Interops.APIExecuteCommand(addresses, command.CommandXml);
        }

        /// <summary>
        /// Gets the Commands XML for set of addressIds
        /// </summary>
        /// <param name="addressIds">set of addressIds on which the Commands XML to be fetched</param>
        /// <returns>Commands XML if it exists or null if it does not exists.</returns>
        public string GetCommandsXMLForAddressIds(string[] addressIds)
        {
            string result = null;

            lock (_CommandsObject)
            {
                _CommandsObject.SetObject(null);
                uint[] addresses = GetAddressIdsParts(addressIds);

                if (_Interops.APIGetCommandsXMLForDetectors(addresses))
                {
                    result = _CommandsObject.WaitForResult();
                }
            }
            return result;
        }
        private void OnCommandsReceived(string commandsXml)
        {
           // A null string is logged but still signalled, so GetCommandsXMLForAddressIds returns
           // null.
           if (commandsXml != null)
           {
               _CommandsObject.SetObject(commandsXml);
           }
           else
           {
               BisLogger.Instance.WriteError("Error in OnCommandsReceived, commandsXml is null");
           }
           // indicate the notification was received
           _CommandsObject.OnObjectReady();
        }

        #endregion
        #endregion
    }
}
