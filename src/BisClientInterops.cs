/*
 * Wraps a native client library so managed code can create an IPC connection object, log on to a
 * BIS server and then request devices, detectors, states, commands, locations, logon data and
 * alarm messages. The nested class declares the native entry points and exposes each one through a
 * virtual instance method. The outer class holds a single native handle, obtained from
 * APICreateIpcClients, and passes it as the first argument of every forwarded call. When that
 * handle is IntPtr.Zero, each outer method returns 0, false, IntPtr.Zero or
 * SubscribeResult.eFailed, or just returns, without reaching native code. APIDeleteIpcClients
 * resets the handle, so after deletion the same fallback results apply until a new handle is
 * created.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using Bis.Core;
using Ixdalin.BIS.AlarmMessageProcessingNet;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using BisClientProxyInterfaces;

namespace BisClientProxyImpl
{
    /// <summary>
    /// Implements both interfaces on top of one stored native handle and one instance of the nested
    /// class. Every instance method here only checks the handle and then delegates. Marshaling,
    /// array lengths and unmanaged copies all happen one level down, in the nested class.
    /// </summary>
    public class BisClientInterops : IBisClientInterops, IAlarmMessageProcessingInterops
    {
        #region Internal AlarmMessage interface

        /// <summary>
        /// Holds the DllImport declarations for BisClientProxyNative.dll, plus one virtual wrapper
        /// per entry point. Most wrappers forward their arguments unchanged; the array wrappers add
        /// the element count, and APISaveFileAsync copies bytes into unmanaged memory. Every
        /// wrapper is virtual and the outer constructor accepts an instance of this class, so a
        /// derived class can override any native call.
        /// </summary>
        public class BISClientAPIBisClientInterops : IAlarmMessageProcessingInterops
        {
            #region Import Methods
            
            /// <summary>
            /// Returns an opaque native handle that the other handle-taking entry points expect as
            /// their first argument; managed code never reads through it. Every string parameter
            /// marked LPWStr in this region is marshaled as a null-terminated UTF-16 string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"CreateIpcClients")]
            public static extern System.IntPtr CreateIpcClients([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string remoteComputer);

            /// <summary>
            /// Returns a uint status. The outer class documents a value above zero as success and
            /// returns 0 itself when no handle exists, so 0 is the shared failure value. The
            /// timeout is passed as a plain int number of seconds, and clientProxyIP is passed as
            /// an ordinary wide string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"ConnectIpcClients")]
            public static extern uint ConnectIpcClients(
                                        System.IntPtr ipcClients,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string computer,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string username,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string password,
                                        int TimeoutSeconds,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string clientProxyIP);
                                        
            /// <summary>
            /// Uses the same parameter list and the same uint status convention as
            /// ConnectIpcClients.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"CheckUserAuthentication")]
            public static extern uint CheckUserAuthentication(
                                        System.IntPtr ipcClients,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string computer,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string username,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string password,
                                        int TimeoutSeconds,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string clientProxyIP); 

            /// <summary>
            /// Takes the old and new password as separate wide strings; in all other respects it
            /// follows the ConnectIpcClients convention of handle, computer, user, timeout and
            /// optional proxy address.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"ChangePassword")]
            public static extern uint ChangePassword(
                                        System.IntPtr ipcClients,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string computer,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string username,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string oldPassword,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string newPassword,
                                        int TimeoutSeconds,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string clientProxyIP);                                
                                        
            /// <summary>
            /// Returns a raw native pointer rather than a marshaled managed string. The outer class
            /// passes it to its caller unchanged, and returns IntPtr.Zero instead when no handle
            /// exists.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"GetLoggedOnUserSessionId")]
            public static extern System.IntPtr GetLoggedOnUserSessionId(System.IntPtr ipcClients);

            /// <summary>
            /// The SubscribeResult return is marshaled by value as the enum's underlying integer.
            /// The outer class substitutes SubscribeResult.eFailed when no handle exists.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SubscribeOpcCurrentValues")]
            public static extern SubscribeResult SubscribeOpcCurrentValues(
                                        System.IntPtr ipcClients,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string loggedOnUserSessionId,
                                       [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string address);

            /// <summary>
            /// This declaration has no MarshalAs on the return, so the bool is read as a 4-byte
            /// Win32 BOOL and any nonzero native value comes back as true. The same default applies
            /// to every bool-returning entry point in this region. The four uint coordinates are
            /// passed by value.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"ReadOpcCurrentValue")]
            public static extern bool ReadOpcCurrentValue(System.IntPtr instance, uint device, uint group, uint detector, uint sensor);

            /// <summary>
            /// Identifies the value to drop by the same four uint coordinates that
            /// ReadOpcCurrentValue takes, and adds the session id string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"UnsubscribeOpcCurrentValues")]
            public static extern bool UnsubscribeOpcCurrentValues(
                                        System.IntPtr ipcClients,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string loggedOnUserSessionId,
                                        uint device,
                                        uint group,
                                        uint detector,
                                        uint sensor);

            /// <summary>
            /// DisconnectIpcClients and DeleteIpcClients are separate entry points. The outer class
            /// keeps its handle after a disconnect and clears it only after a delete.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"DisconnectIpcClients")]
            public static extern void DisconnectIpcClients(System.IntPtr ipcClients);

            /// <summary>
            /// After this call the outer class treats the handle as gone; it passes this pointer to
            /// native code again only after a new APICreateIpcClients call.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"DeleteIpcClients")]
            public static extern void DeleteIpcClients(System.IntPtr ipcClients);

            /// <summary>
            /// Each SetOn...CallBack entry point takes the handle and a raw function pointer.
            /// Managed code here passes the pointer through untouched and holds no reference to any
            /// delegate it may have come from.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnAddressIdCallBack")]
            public static extern void SetOnAddressIdCallBack(System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnDeviceCallBack")]
            public static extern void SetOnDeviceCallBack(System.IntPtr instance, System.IntPtr funct);

            /// <summary>
            /// Passes the full address name as one wide string. The bool result is the only direct
            /// answer; this declaration returns no identifier.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestAddressId")]
            public static extern bool RequestAddressId(System.IntPtr instance, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string addressFullName);

            /// <summary>
            /// The disconnection and servers-disconnected notifications are registered through
            /// separate entry points, each with its own function pointer.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnIndicateDisconnection")]
            public static extern void SetOnIndicateDisconnection(System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnIndicateBisServersDisconnected")]
            public static extern void SetOnIndicateBisServersDisconnected(System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnOpcCurrentValueCallBack")]
            public static extern void SetOnOpcCurrentValueCallBack(System.IntPtr instance, System.IntPtr funct);

            /// <summary>
            /// These six logging entry points are private. They are reached only through the
            /// delegates that InitDebuggingAndDelegates assigns to the logger singletons.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"InitDebugging")]
            static extern void InitDebugging([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string name);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteDebug")]
            static extern void WriteDebug([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string line);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteNormal")]
            static extern void WriteNormal([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string line);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteWarning")]
            static extern void WriteWarning([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string line);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteError")]
            static extern void WriteError([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string line);

            /// <summary>
            /// Takes six wide strings. The first two are declared in the opposite order from
            /// WriteRemoteAMCallback, so whoever calls the matching tracer handler must order them
            /// to fit the declaration.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteRemoteAMProcessing")]
            static extern void WriteRemoteAMProcessing
                                        ([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string consumerBIS,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string providerBIS,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string moduleAbbr,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string className,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string method,
                                        [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string parameters);

            /// <summary>
            /// Uses the same six-string shape as WriteRemoteAMProcessing, with providerBIS first
            /// and consumerBIS second.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"WriteRemoteAMCallback")]
            static extern void WriteRemoteAMCallback
                                        ([global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string providerBIS,
                                         [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string consumerBIS,
                                         [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string moduleAbbr,
                                         [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string className,
                                         [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string method,
                                         [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string parameters);

            /// <summary>
            /// This entry point is public, unlike InitDebugging; the outer class still reaches it
            /// only through CloseDebuggingAndDelegates, which also clears the handlers.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"CloseDebugging")]
            public static extern void CloseDebugging();

            /// <summary>
            /// The recursive flag has no MarshalAs, so it is marshaled as a 4-byte BOOL, with true
            /// sent as 1.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestSubdevices")]
            public static extern bool RequestSubdevices(System.IntPtr ipcClients, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string rootDevice, bool recursive);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnNbDevicesCallBack")]
            public static extern void SetOnNbDevicesCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// The string array is marshaled as a native array of UTF-16 string pointers. The
            /// native side receives no length with that pointer, so nbElements carries it
            /// separately. The wrapper always fills nbElements from displaynames.Length.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SubscribeDetectorQualifiedNames")]
            public static extern bool SubscribeDetectorQualifiedNames(System.IntPtr ipcClients, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] displaynames, int nbElements);
            
            /// <summary>
            /// Returns only a bool. The outer class returns false when no handle exists, so that
            /// case reads the same as an unlicensed server.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"IsMultiBisFeatureLicensed")]
            public static extern bool IsMultiBisFeatureLicensed(System.IntPtr ipcClients);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnNbDetectorsCallBack")]
            public static extern void SetOnNbDetectorsCallBack(global::System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnDetectorCallBack")]
            public static extern void SetOnDetectorCallBack(global::System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnNbStateChangesCallBack")]
            public static extern void SetOnNbStateChangesCallBack(global::System.IntPtr instance, System.IntPtr funct);

            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnStateChangeCallBack")]
            public static extern void SetOnStateChangeCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// A uint[] is blittable, so the marshaler passes a pointer to its first element.
            /// nbidentifiers must match the array length, and the wrapper guarantees this by
            /// passing Length.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestCommandsXMLForDetectors")]
            public static extern bool RequestCommandsXMLForDetectors(System.IntPtr IpcClients, uint[] addressIdentifiers, int nbidentifiers);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnCommandsCallBack")]
            public static extern void SetOnCommandsCallBack(global::System.IntPtr instance, System.IntPtr funct);

            /// <summary>
            /// Uses the same array-plus-count convention as RequestCommandsXMLForDetectors and adds
            /// the command XML as one wide string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"ExecuteCommand")]
            public static extern bool ExecuteCommand(System.IntPtr IpcClients, uint[] addressIdentifiers, int nbidentifiers, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string CommandXml);
            
            /// <summary>
            /// Returns nothing, so callbackIpAdded is the only way a result can come back.
            /// transactionId is passed alongside that pointer.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"AddIpToIISAccessListAsync")]
            public static extern void AddIpToIISAccessListAsync(System.IntPtr IpcClients, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string ipAddress, uint transactionId, System.IntPtr callbackIpAdded);

            /// <summary>
            /// Takes the file as a raw pointer plus an explicit uint length instead of a managed
            /// array. For that reason the wrapper first copies the byte array into unmanaged
            /// memory.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SaveFileAsync")]
            public static extern void SaveFileAsync(System.IntPtr IpcClients, [MarshalAs(UnmanagedType.LPWStr)] string fileName, System.IntPtr file, uint length, uint identifier, uint transactionId, System.IntPtr callbackFileSaved);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnLocationDetailsCallBack")]
            public static extern void SetOnLocationDetailsCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// The first parameter is named singleton here but receives the same handle that the
            /// ipcClients parameters receive. The divisions array follows the array-plus-count
            /// convention.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestLocationTree")]
            public static extern bool RequestLocationTree(global::System.IntPtr singleton, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] divisions, int nbDivisions, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string authorization); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnLinkedDevicesCallBack")]
            public static extern void SetOnLinkedDevicesCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// Follows the same shape as RequestLocationTree, with link names instead of divisions
            /// and the same trailing authorization string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestDevicesForLinks")]
            public static extern bool RequestDevicesForLinks(global::System.IntPtr singleton, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] links, int nbLinks, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string authorization); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnNbAddressesDetectorsCallBack")]
            public static extern void SetOnNbAddressesDetectorsCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnAddressesDetectorsCallBack")]
            public static extern void SetOnAddressesDetectorsCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// Takes an address string array plus a count. It has no authorization argument, unlike
            /// the location and link requests.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestDetectorsForAddresses")]
            public static extern bool RequestDetectorsForAddresses(global::System.IntPtr singleton, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] addresses, int nbAddresses); 
            
            /// <summary>
            /// Takes only the handle. The bool result is the only direct answer, and
            /// SetOnDetectorTypesCallBack registers the pointer that native code is given for this
            /// kind of data.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestDetectorTypes")]
            public static extern bool RequestDetectorTypes(global::System.IntPtr ipcClients); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnDetectorTypesCallBack")]
            public static extern void SetOnDetectorTypesCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnIndicateBisConfigurationChanged")]
            public static extern void SetOnIndicateBisConfigurationChanged(global::System.IntPtr instance, System.IntPtr funct);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestStateList")]
            public static extern bool RequestStateList(global::System.IntPtr ipcClients); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnStateListCallBack")]
            public static extern void SetOnStateListCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"RequestStates")]
            public static extern bool RequestStates(global::System.IntPtr ipcClients); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnStatesCallBack")]
            public static extern void SetOnStatesCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            /// <summary>
            /// Registers two function pointers in one call, one for message state and one for
            /// errors. The other data kinds use separate SetOn entry points instead.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SubscribeAlarmMessages")]
            public static extern void SubscribeAlarmMessages(global::System.IntPtr singleton, System.IntPtr callbackMessageState, System.IntPtr callbackError);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"UnsubscribeAlarmMessages")]
            public static extern void UnsubscribeAlarmMessages(global::System.IntPtr singleton);
            
            /// <summary>
            /// Returns nothing, so callbackAcceptConfirmed is the only result path. The identifier
            /// and the address string are passed by value.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"AcceptAlarmMessageAsync")]
            public static extern void AcceptAlarmMessageAsync(global::System.IntPtr singleton, uint identifier, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string ipAddresses, System.IntPtr callbackAcceptConfirmed);
            
            /// <summary>
            /// AlarmMessage is passed by value using its default marshaling, so its managed layout
            /// must match what the native entry point expects.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"DeleteAcceptedAlarmMessage")]
            public static extern void DeleteAcceptedAlarmMessage(global::System.IntPtr singleton, AlarmMessage message);
            
            /// <summary>
            /// The identifiers arrive as a single wide string rather than as an array with a count,
            /// unlike the command and detector requests.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"DeleteAlarmMessagesAsync")]
            public static extern void DeleteAlarmMessagesAsync(global::System.IntPtr singleton, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string identifiers, uint transactionId, System.IntPtr callbackDeleteConfirmed);
            
            /// <summary>
            /// Uses the same by-value AlarmMessage marshaling as DeleteAcceptedAlarmMessage, plus
            /// an authorization group string.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetAlarmMessageToWorkflow")]
            public static extern void SetAlarmMessageToWorkflow(global::System.IntPtr singleton, AlarmMessage message, [global::System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.LPWStr)] string authorizationGroup);
            
            /// <summary>
            /// Identifies the message by its uint identifier only, without passing an AlarmMessage
            /// value.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"FreeAlarmMessage")]
            public static extern void FreeAlarmMessage(global::System.IntPtr singleton, uint identifier);
            
            /// <summary>
            /// Takes only the handle; SetOnUserDataCallBack registers the pointer that native code
            /// is given for user data.
            /// </summary>
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"ReadLogonData")]
            public static extern bool ReadLogonData(global::System.IntPtr ipcClients); 
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnUserDataCallBack")]
            public static extern void SetOnUserDataCallBack(global::System.IntPtr instance, System.IntPtr funct);
            
            [global::System.Runtime.InteropServices.DllImportAttribute(@"BisClientProxyNative.dll", EntryPoint = @"SetOnDivisionCallBack")]
            public static extern void SetOnDivisionCallBack(global::System.IntPtr instance, System.IntPtr funct);

            #endregion

            #region Internal API implementation

            /// <summary>
            /// The wrappers from here on are instance methods over static externs. They keep no
            /// state of their own; all state lives in the outer class's handle field.
            /// </summary>
            public virtual System.IntPtr APICreateIpcClients(string remoteComputer)
            {
                // The remote computer string is passed as given. An empty or null string is
                // interpreted by native code, not checked here.
                return CreateIpcClients(remoteComputer);
            }

            /// <summary>
            /// Connect to Bis
            /// </summary>
            /// <param name="ipcClients">The ipc clients.</param>
            /// <param name="computer">The computer.</param>
            /// <param name="username">The username.</param>
            /// <param name="password">The password.</param>
            /// <param name="timeoutSeconds">The timeoutSeconds.</param>
            /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
            /// <returns></returns>
            public virtual uint APIConnectIpcClients(System.IntPtr ipcClients, string computer, string username, string password, int timeoutSeconds, string clientProxyIP = "")
            {
                // The default of an empty string for clientProxyIP applies only when a direct
                // caller of this class leaves it out. The outer class always passes its own
                // argument explicitly.
                return ConnectIpcClients(ipcClients, computer, username, password, timeoutSeconds, clientProxyIP);
            }
            
            /// <summary>
            /// Check a user has log on privileges into Bis
            /// </summary>
            /// <param name="ipcClients">The ipc clients.</param>
            /// <param name="computer">The computer.</param>
            /// <param name="username">The username.</param>
            /// <param name="password">The password.</param>
            /// <param name="timeoutSeconds">The timeoutSeconds.</param>
            /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
            /// <returns></returns>
            public virtual uint APICheckUserAuthentication(System.IntPtr ipcClients, string computer, string username, string password, int timeoutSeconds, string clientProxyIP = "")
            {
                // Returns the native status unchanged, so the meaning of a nonzero value is the
                // same as for APIConnectIpcClients.
                return CheckUserAuthentication(ipcClients, computer, username, password, timeoutSeconds, clientProxyIP);
            }

            /// <summary>
            /// Change the user password.  If already connected to Bis, call APIDisconnectIpcClients first to unregister any currently logged  on user from Bis.
            /// </summary>
            /// <param name="ipcClients">The ipc clients.</param>
            /// <param name="computer">The computer.</param>
            /// <param name="username">The username.</param>
            /// <param name="oldPassword">The oldpassword.</param>
            /// <param name="newPassword">The newpassword.</param>
            /// <param name="timeoutSeconds">The timeoutSeconds.</param>
            /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
            /// <returns></returns>
            public virtual uint APIChangePassword(System.IntPtr ipcClients, string computer, string username, string oldPassword, string newPassword, int timeoutSeconds, string clientProxyIP = "")
            {
                // Returns the native status unchanged. No check here enforces the disconnect-first
                // rule from the summary; it is left to the caller.
                return ChangePassword(ipcClients, computer, username, oldPassword, newPassword, timeoutSeconds, clientProxyIP);
            }

            public virtual System.IntPtr APIGetLoggedOnUserSessionId(System.IntPtr ipcClients)
            {
                // The pointer is returned without being read or converted.
                return GetLoggedOnUserSessionId(ipcClients);
            }

            public virtual SubscribeResult APISubscribeOpcCurrentValues(System.IntPtr ipcClients, string loggedOnUserSessionId, string address)
            {
                // The SubscribeResult value comes straight from native code; only the outer class
                // substitutes eFailed.
                return SubscribeOpcCurrentValues(ipcClients, loggedOnUserSessionId, address);
            }

            public virtual bool APIReadOpcCurrentValue(System.IntPtr instance, uint device, uint group, uint detector, uint sensor)
            {
                // The parameter is named instance, but the outer class passes its stored IPC
                // handle here.
                return ReadOpcCurrentValue(instance, device, group, detector, sensor);
            }

            public virtual bool APIUnsubscribeOpcCurrentValues(System.IntPtr ipcClients, string loggedOnUserSessionId, uint device, uint group, uint detector, uint sensor)
            {
                return UnsubscribeOpcCurrentValues(ipcClients, loggedOnUserSessionId, device, group, detector, sensor);
            }

            public virtual void APIDisconnectIpcClients(System.IntPtr ipcClients)
            {
                // Leaves the handle valid for a later APIDeleteIpcClients call.
                DisconnectIpcClients(ipcClients);
            }

            public virtual void APIDeleteIpcClients(System.IntPtr ipcClients)
            {
                // Clears nothing itself. The outer class resets its stored copy of the handle
                // after this returns.
                DeleteIpcClients(ipcClients);
            }

            public virtual void APISetOnAddressIdCallBack(System.IntPtr instance, System.IntPtr funct)
            {
                // The function pointer is forwarded as is. Keeping whatever it points to alive for
                // as long as native code may call it is up to the caller.
                SetOnAddressIdCallBack(instance, funct);
            }
            
            public virtual void APISetOnDeviceCallBack(System.IntPtr instance, System.IntPtr funct)
            {
                SetOnDeviceCallBack(instance, funct);
            }

            public virtual bool APIRequestAddressId(IntPtr instance, string addressFullName)
            {
                // The bool comes back as a 4-byte BOOL. This method returns no identifier.
                return RequestAddressId(instance, addressFullName);
            }

            public virtual void APISetOnIndicateDisconnection(System.IntPtr instance, System.IntPtr funct)
            {
                SetOnIndicateDisconnection(instance, funct);
            }

            public virtual void APISetOnIndicateBisServersDisconnected(System.IntPtr instance, System.IntPtr funct)
            {
                SetOnIndicateBisServersDisconnected(instance, funct);
            }

            public virtual void APISetOnOpcCurrentValueCallBack(System.IntPtr instance, System.IntPtr funct)
            {
                SetOnOpcCurrentValueCallBack(instance, funct);
            }

            #endregion

            #region Internal debug methods

            /// <summary>
            /// Initializes debugging with name. It calls external InitDebugging methods and sets TraceLogger delegates to external methods
            /// </summary>
            /// <param name="name">The name.</param>
            public static void InitDebuggingAndDelegates(string name)
            {
                // The native logger is initialized before any handler is installed, so the first
                // trace routed through a handler reaches an already initialized native log.
                InitDebugging(name);

                // Assigning the private static extern methods creates delegates held by the
                // BisLogger singleton. From here on, debug, normal, warning and error traces
                // raised through those handlers are written by the native library as UTF-16
                // strings.
                BisLogger.Instance.TraceDebugHandler = WriteDebug;
                BisLogger.Instance.TraceNormalHandler = WriteNormal;
                BisLogger.Instance.TraceWarningHandler = WriteWarning;
                BisLogger.Instance.TraceErrorHandler = WriteError;

                // The alarm-message tracer singleton gets its two handlers the same way. Calling
                // InitDebuggingAndDelegates again just replaces all six delegates with equivalent
                // ones.
                AlarmMessagesTracer.Instance.WriteRemoteAMProcesingHandler = WriteRemoteAMProcessing;
                AlarmMessagesTracer.Instance.WriteRemoteAMCallbackHandler = WriteRemoteAMCallback;
            }

            /// <summary>
            /// Closes debugging. Calls CloseDebugging and also deletes all delegates on TraceLogger
            /// </summary>
            public static void CloseDebuggingAndDelegates()
            {
                // Closes the native log first and clears the handlers afterwards. This undoes
                // InitDebuggingAndDelegates step by step.
                CloseDebugging();

                // Setting each handler to null drops the delegate that InitDebuggingAndDelegates
                // created for it.
                BisLogger.Instance.TraceDebugHandler = null;
                BisLogger.Instance.TraceNormalHandler = null;
                BisLogger.Instance.TraceWarningHandler = null;
                BisLogger.Instance.TraceErrorHandler = null;

                // Clears the two tracer handlers that were set at the end of
                // InitDebuggingAndDelegates.
                AlarmMessagesTracer.Instance.WriteRemoteAMProcesingHandler = null;
                AlarmMessagesTracer.Instance.WriteRemoteAMCallbackHandler = null;
            }

            #endregion

            #region Internal Data Information Methods

            public virtual bool APIRequestSubdevices(IntPtr instance, string rootDevice, bool recursive)
            {
                // rootDevice and recursive go through unchanged; recursive is sent as a 4-byte
                // BOOL.
                return RequestSubdevices(instance, rootDevice, recursive);
            }

            public virtual void APISetOnNbDevicesCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnNbDevicesCallBack(instance, funct);
            }

            public virtual bool APISubscribeDetectorQualifiedNames(IntPtr ipcClients, string[] displaynames)
            {
                // Takes the count from the array itself, so callers cannot pass a mismatched
                // length; for three display names, nbElements is 3. A null array throws
                // NullReferenceException on Length before any native call.
                return SubscribeDetectorQualifiedNames(ipcClients, displaynames, displaynames.Length);
            }

            public virtual bool APIIsMultiBisFeatureLicensed(IntPtr ipcClients)
            {
                // Returns the native answer directly; the outer class decides what a missing
                // handle means.
                return IsMultiBisFeatureLicensed(ipcClients);
            }

            public virtual void APISetOnNbDetectorsCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnNbDetectorsCallBack(instance, funct);
            }

            public virtual void APISetOnDetectorCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnDetectorCallBack(instance, funct);
            }

            public virtual void APISetOnNbStateChangesCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnNbStateChangesCallBack(instance, funct);
            }

            public virtual void APISetOnStateChangeCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnStateChangeCallBack(instance, funct);
            }
            #endregion

            #region Internal Command Methods

            public virtual bool APIGetCommandsXMLForDetectors(IntPtr ipcClients, uint[] addressIdentifiers)
            {
                // The count comes from addressIdentifiers.Length; for four identifiers, 4 is
                // passed. A null array fails on Length before reaching native code.
                return RequestCommandsXMLForDetectors(ipcClients, addressIdentifiers, addressIdentifiers.Length);
            }

            public virtual void APISetOnCommandsCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnCommandsCallBack(instance, funct);
            }

            public virtual bool APIExecuteCommand(IntPtr IpcClients, uint[] addressIdentifiers, string CommandXml)
            {
                // Uses the same length rule as APIGetCommandsXMLForDetectors. CommandXml is sent
                // as one UTF-16 string alongside the identifier array.
                return ExecuteCommand(IpcClients, addressIdentifiers, addressIdentifiers.Length, CommandXml);
            }

            #endregion

            #region Internal Web Access Methods

            public virtual void APIAddIpToIISAccessListAsync(IntPtr IpcClients, string ipAddress, uint transactionId, System.IntPtr callbackIpAdded)
            {
                // Forwards all four arguments unchanged. The call returns before any callback
                // result is known.
                AddIpToIISAccessListAsync(IpcClients, ipAddress, transactionId, callbackIpAdded);
            }

            /// <summary>
            /// SaveFileAsync takes a raw pointer plus a length, so the bytes are copied into a
            /// block from AllocHGlobal. Marshal.SizeOf(typeof(byte)) is 1, so the block is exactly
            /// fileContent.Length bytes; a 1024-byte file gets 1024 bytes.
            /// </summary>
            public virtual void APISaveFileAsync(IntPtr IpcClients, string fileName, byte[] fileContent, uint identifier, uint transactionId, IntPtr callbackFileSaved)
            {
                //copy the file content
                IntPtr unmanagedFileContent = Marshal.AllocHGlobal((Marshal.SizeOf(typeof(byte)) * fileContent.Length));
                
                // The allocation sits before the try, so a failed AllocHGlobal leaves nothing to
                // free. A failure in the copy or in the native call still reaches the finally
                // block.
                try
                {
                    // Copies every byte from index 0 into the unmanaged block.
                    Marshal.Copy(fileContent,0,unmanagedFileContent,fileContent.Length);
                    // Array Length is never negative, so the cast to uint keeps the value
                    // unchanged. It is passed together with the pointer so that native code knows
                    // where the block ends.
                    SaveFileAsync(IpcClients, fileName, unmanagedFileContent, (uint)fileContent.Length, identifier, transactionId, callbackFileSaved);
                }
                finally
                {
                    // Free the unmanaged memory.
                    Marshal.FreeHGlobal(unmanagedFileContent);
                }
            }

            #endregion

            #region Internal Location Methods
 
            public virtual void APISetOnLocationDetailsCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnLocationDetailsCallBack(instance, funct);
            }

            public virtual bool APIGetLocationDetailsMessage(System.IntPtr singleton, string[] divisions, string authorization)
            {
                // The division count comes from divisions.Length. A null array throws
                // NullReferenceException before the native call.
                return RequestLocationTree(singleton, divisions, divisions.Length, authorization); 
            }

            
            #endregion

            #region Internal Linked Devices Methods
 
            public virtual void APISetOnLinkedDevicesCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnLinkedDevicesCallBack(instance, funct);
            }

            public virtual bool APIGetLinkedDevicesMessage(System.IntPtr singleton, string[] links, string authorization)
            {
                // Uses the same length rule for links. The authorization string is forwarded
                // unchanged.
                return RequestDevicesForLinks(singleton, links, links.Length, authorization); 
            }

            
            #endregion

            #region Internal Detectors Methods


            public virtual void APISetOnNbAddressesDetectorsCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnNbAddressesDetectorsCallBack(instance, funct);
            }

            public virtual void APISetOnAddressesDetectorsCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnAddressesDetectorsCallBack(instance, funct);
            }

            public virtual bool APIGetAddressesDetectors(System.IntPtr singleton, string[] addresses)
            {
                // The address count comes from addresses.Length. For example, two addresses
                // produce nbAddresses 2.
                return RequestDetectorsForAddresses(singleton, addresses, addresses.Length); 
            }

            public virtual bool APIGetDetectorTypes(System.IntPtr ipcClients)
            {
                // Takes only the handle. Any data must come back through the pointer registered
                // with APISetOnDetectorTypesCallBack.
                return RequestDetectorTypes(ipcClients);
            }

            public virtual void APISetOnDetectorTypesCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnDetectorTypesCallBack(instance, funct);
            }
            #endregion

            #region Internal Configuration Methods

            public virtual void APISetOnIndicateBisConfigurationChangedCallback(IntPtr instance, IntPtr funct)
            {
                SetOnIndicateBisConfigurationChanged(instance, funct);
            }

            #endregion

            #region Internal StateDescription Methods

            public virtual bool APIGetStateList(System.IntPtr ipcClients)
            {
                // APIGetStateList and APIGetStates call two different native entry points, each
                // paired with its own SetOn registration.
                return RequestStateList(ipcClients);
            }

            public virtual void APISetOnStateListCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnStateListCallBack(instance, funct);
            }
            
            public virtual bool APIGetStates(System.IntPtr ipcClients)
            {
                return RequestStates(ipcClients);
            }

            public virtual void APISetOnStatesCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnStatesCallBack(instance, funct);
            }

            #endregion

            #region Internal Alarm Message Methods

            public virtual void APISubscribeAlarmMessages(IntPtr singleton, IntPtr callbackMessageState, IntPtr callbackError)
            {
                // Both function pointers are handed over in a single native call.
                SubscribeAlarmMessages(singleton, callbackMessageState, callbackError);
            }

            public virtual void APIUnsubscribeAlarmMessages(IntPtr singleton)
            {
                UnsubscribeAlarmMessages(singleton);
            }

            public virtual void APIAcceptAlarmMessageAsync(IntPtr singleton, uint identifier, string ipAddresses, IntPtr callbackAcceptConfirmed)
            {
                // This method returns void, so the only result path is callbackAcceptConfirmed.
                AcceptAlarmMessageAsync(singleton, identifier, ipAddresses, callbackAcceptConfirmed);
            }

            public virtual void APIDeleteAcceptedAlarmMessage(IntPtr singleton, AlarmMessage message)
            {
                // The AlarmMessage value is marshaled by value at the native boundary.
                DeleteAcceptedAlarmMessage(singleton, message);
            }

            public virtual void APIDeleteAlarmMessagesAsync(IntPtr singleton, string identifiers, uint transactionId, IntPtr callbackDeleteConfirmed)
            {
                // identifiers is one string; splitting or parsing it happens on the native side.
                DeleteAlarmMessagesAsync(singleton, identifiers, transactionId, callbackDeleteConfirmed);
            }

            public virtual void APISetAlarmMessageToWorkflow(IntPtr singleton, AlarmMessage message, string authorizationGroup)
            {
                SetAlarmMessageToWorkflow(singleton, message, authorizationGroup);
            }

            public virtual void APIFreeAlarmMessage(IntPtr singleton, uint identifier)
            {
                // Passes only the identifier to native code.
                FreeAlarmMessage(singleton, identifier);
            }

            #endregion
            
            #region Internal Logon Data Methods

            public virtual bool APIReadLogonData(System.IntPtr ipcClients)
            {
                // Returns the native bool directly. The outer class returns false when no handle
                // exists.
                return ReadLogonData(ipcClients);
            }

            public virtual void APISetOnUserDataCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnUserDataCallBack(instance, funct);
            }

            #endregion

            #region Internal Division Methods

            public virtual void APISetOnDivisionCallBack(IntPtr instance, IntPtr funct)
            {
                SetOnDivisionCallBack(instance, funct);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Receives every outer call after the handle check. In the code shown it is assigned only
        /// in the constructor.
        /// </summary>
        private BISClientAPIBisClientInterops _interops;

        /// <summary>
        /// Initializes a new instance of the <see cref="BisClientInterops"/> class.
        /// </summary>
        public BisClientInterops():this(new BISClientAPIBisClientInterops())
        {
        }

        /// <summary>
        /// The native handle from APICreateIpcClients. IntPtr.Zero means none exists, and every
        /// forwarding method checks for it before calling native code. APIDeleteIpcClients sets it
        /// back to IntPtr.Zero.
        /// </summary>
        private IntPtr _ipcClients=IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="BisClientInterops"/> class.
        /// </summary>
        public BisClientInterops(BISClientAPIBisClientInterops nativedll)
        {
            // The supplied object is stored without a null check. The parameterless constructor
            // passes a new default instance of the nested class.
            _interops = nativedll;
        }

        #region IBisClientInterops methods

        /// <summary>
        /// Creates the ipc clients.
        /// </summary>
        /// <param name="remoteComputer">The remote computer.</param>
        /// <returns>
        /// IpcClient pointer
        /// </returns>
        public virtual IntPtr APICreateIpcClients(string remoteComputer)
        {
            // The result is stored even when native creation yields IntPtr.Zero. In that case
            // every later forwarding method keeps taking its early-return path.
            _ipcClients=_interops.APICreateIpcClients(remoteComputer);

            return _ipcClients;
        }

        /// <summary>
        /// Gets the ipc clients.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetIpcClients()
        {
            // Returns IntPtr.Zero before creation and after deletion; otherwise it returns the
            // handle the other methods use.
            return _ipcClients;
        }

        /// <summary>
        /// Connects to BIS AMG
        /// </summary>
        /// <param name="computer">The computer (localhost, *, or server path)</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="timeoutSeconds">The timeout in seconds.</param>
        /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
        /// <returns>
        /// returns > 0 on success
        /// </returns>
        public uint APIConnectIpcClients(string computer, string username, string password, int timeoutSeconds, string clientProxyIP)
        {
            // Returns 0 when no handle has been created. Per the summary, 0 is also the native
            // failure value, so a caller that connects before creating sees an ordinary failure
            // and no exception.
            if (_ipcClients == IntPtr.Zero)
            {
                return 0;
            }

            // Both clientProxyIP and the timeout are forwarded explicitly, so the nested class's
            // default of an empty string is not used on this path.
            return _interops.APIConnectIpcClients(_ipcClients, computer, username, password,timeoutSeconds,clientProxyIP);
        }
        
        /// <summary>
        /// Check a user has log on privileges into Bis
        /// </summary>
        /// <param name="computer">The computer (localhost, *, or server path)</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="timeoutSeconds">The timeout in seconds.</param>
        /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
        /// <returns>
        /// returns > 0 on success
        /// </returns>
        public uint APICheckUserAuthentication(string computer, string username, string password, int timeoutSeconds, string clientProxyIP)
        {
            // Uses the same no-handle result of 0 as APIConnectIpcClients.
            if (_ipcClients == IntPtr.Zero)
            {
                return 0;
            }
            return _interops.APICheckUserAuthentication(_ipcClients, computer, username, password, timeoutSeconds,clientProxyIP);
        }

        /// <summary>
        /// Change the user password.  If already connected to Bis, call APIDisconnectIpcClients first to unregister any currently logged  on user from Bis.
        /// </summary>
        /// <param name="computer">The computer. (localhost, *, or server path)</param>
        /// <param name="username">The username</param>
        /// <param name="oldPassword">The oldpassword</param>
        /// <param name="newPassword">The newpassword</param>
        /// <param name="timeoutSeconds">The timeout in seconds.</param>
        /// <param name="clientProxyIP">An optional ip adress to identify the bis proxy</param>
        /// <returns>
        /// returns > 0 on success
        /// </returns>
        public uint APIChangePassword(string computer, string username, string oldPassword, string newPassword,int timeoutSeconds, string clientProxyIP)
        {
            // Returns 0 without a handle. When a handle exists, the disconnect-first rule from the
            // summary is still not checked here.
            if (_ipcClients == IntPtr.Zero)
            {
                return 0;
            }
            return _interops.APIChangePassword(_ipcClients, computer, username, oldPassword, newPassword,timeoutSeconds,clientProxyIP);
        }

        
        /// <summary>
        /// Gets the logged on user session id.
        /// </summary>
        /// <returns></returns>
        public virtual IntPtr APIGetLoggedOnUserSessionId()
        {
            // A zero result can mean either that no handle exists or that native code itself
            // returned a null pointer; the two cases are not distinguished here.
            if (_ipcClients == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            return _interops.APIGetLoggedOnUserSessionId(_ipcClients);
        }

        /// <summary>
        /// Subscribes the opc current values.
        /// </summary>
        /// <param name="loggedOnUserSessionId">The logged on user session id.</param>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public virtual SubscribeResult APISubscribeOpcCurrentValues(string loggedOnUserSessionId, string address)
        {
            // Without a handle this returns eFailed, so callers get a valid SubscribeResult value
            // rather than an exception.
            if (_ipcClients == IntPtr.Zero)
            {
                return SubscribeResult.eFailed;
            }
            return _interops.APISubscribeOpcCurrentValues(_ipcClients, loggedOnUserSessionId, address);
        }

        /// <summary>
        /// Reads the OPC current value.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="group">The group.</param>
        /// <param name="detector">The detector.</param>
        /// <param name="sensor">The sensor.</param>
        /// <returns></returns>
        public virtual bool APIReadOpcCurrentValue(uint device, uint group, uint detector, uint sensor)
        {
            // Returns false without a handle, the same value as a failed native read.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIReadOpcCurrentValue(_ipcClients, device, group, detector, sensor);
        }

        /// <summary>
        /// Unsubscribes the opc current values.
        /// </summary>
        /// <param name="loggedOnUserSessionId">The logged on user session id.</param>
        /// <param name="device">The device.</param>
        /// <param name="group">The group.</param>
        /// <param name="detector">The detector.</param>
        /// <param name="sensor">The sensor.</param>
        /// <returns></returns>
        public virtual bool APIUnsubscribeOpcCurrentValues(string loggedOnUserSessionId, uint device, uint group, uint detector, uint sensor)
        {
            // Uses the same no-handle result of false as APIReadOpcCurrentValue.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIUnsubscribeOpcCurrentValues(_ipcClients, loggedOnUserSessionId, device, group, detector, sensor);
        }

        /// <summary>
        /// Disconnects from BIS AMG
        /// </summary>
        public virtual void APIDisconnectIpcClients()
        {
            // Returns silently without a handle, so calling this twice, or before creation, does
            // nothing.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            // Leaves _ipcClients unchanged, so APIDeleteIpcClients can still release the handle
            // afterwards.
            _interops.APIDisconnectIpcClients(_ipcClients);
        }

        /// <summary>
        /// Deletes the ipc clients.
        /// </summary>
        public virtual void APIDeleteIpcClients()
        {
            // A second call finds IntPtr.Zero and returns at once, so the native delete runs at
            // most once for each created handle.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            // The native delete runs before the field is cleared, so it still receives the live
            // handle.
            _interops.APIDeleteIpcClients(_ipcClients);

            // Once the field is cleared, every later forwarding method takes its early-return path
            // until APICreateIpcClients runs again.
            _ipcClients = IntPtr.Zero;
        }

        /// <summary>
        /// Sets the on address id call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnAddressIdCallBack(global::System.IntPtr funct)
        {
            // Without a handle the function pointer is dropped silently. Callbacks therefore take
            // effect only when registered after APICreateIpcClients has returned a nonzero handle.
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnAddressIdCallBack(_ipcClients,funct);
        }

        /// <summary>
        /// Sets the on indicate disconnection.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnIndicateDisconnection(global::System.IntPtr funct)
        {
            // Uses the same silent drop without a handle as the other SetOn methods.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnIndicateDisconnection(_ipcClients, funct);
        }

        /// <summary>
        /// Sets the on indicate bis servers disconnected.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnIndicateBisServersDisconnected(global::System.IntPtr funct)
        {
            // Registered separately from the single-disconnection notification above; each one
            // needs its own call.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnIndicateBisServersDisconnected(_ipcClients, funct);
        }


        /// <summary>
        /// Sets the on opc current value call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnOpcCurrentValueCallBack(System.IntPtr funct)
        {
            // Registered on the stored handle; if that handle is IntPtr.Zero, no registration
            // happens.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnOpcCurrentValueCallBack(_ipcClients, funct);
        }

        #endregion

        #region Internal debug methods

        /// <summary>
        /// Initializes debugging with name
        /// </summary>
        /// <param name="name">The name.</param>
        public static void InitDebugging(string name)
        {
            // This method is static and touches no handle, so it works before APICreateIpcClients
            // and is shared by all instances.
            BISClientAPIBisClientInterops.InitDebuggingAndDelegates(name);
        }

        /// <summary>
        /// Closes debugging.
        /// </summary>
        public static void CloseDebugging()
        {
            // Static as well; it undoes InitDebugging for the whole process, not for one instance.
            BISClientAPIBisClientInterops.CloseDebuggingAndDelegates();
        }
        #endregion

        #region Internal Data Information Methods

        /// <summary>
        /// Requests the subdevices.
        /// </summary>
        /// <param name="rootDevice">The root device.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        public virtual bool APIRequestSubdevices(string rootDevice, bool recursive)
        {
            // Returns false without a handle, the same value as a rejected native request.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIRequestSubdevices(_ipcClients, rootDevice, recursive);
        }

        /// <summary>
        /// Sets the on nb devices call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnNbDevicesCallBack(System.IntPtr funct)
        {
            // Returns silently without a handle; the pointer is not stored anywhere for a later
            // retry.
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnNbDevicesCallBack(_ipcClients,funct);
        }

        /// <summary>
        /// Subscribes the detector qualified names.
        /// </summary>
        /// <param name="displaynames">The displaynames.</param>
        /// <returns></returns>
        public virtual bool APISubscribeDetectorQualifiedNames(string[] displaynames)
        {
            // Checks the handle first, so without one even a null array returns false instead of
            // throwing in the nested wrapper.
            if (_ipcClients==IntPtr.Zero)
            {
                return false;
            }
            return _interops.APISubscribeDetectorQualifiedNames(_ipcClients,displaynames);
        }

        /// <summary>
        /// Determines if the remote Bis is licensed to receive Multi BIS connections
        /// </summary>
        /// <returns></returns>
        public virtual bool APIIsMultiBisFeatureLicensed()
        {
            // Returns false without a handle, which reads the same as an unlicensed result.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIIsMultiBisFeatureLicensed(_ipcClients);
        }

        /// <summary>
        /// Sets the on nb detectors call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnNbDetectorsCallBack(System.IntPtr funct)
        {
            // Like every SetOn method here, it registers nothing while the handle is IntPtr.Zero.
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnNbDetectorsCallBack(_ipcClients,funct);
        }

        /// <summary>
        /// Sets the on detector call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnDetectorCallBack(System.IntPtr funct)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnDetectorCallBack(_ipcClients,funct);
        }

        /// <summary>
        /// Sets the on nb state changes call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnNbStateChangesCallBack(System.IntPtr funct)
        {
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnNbStateChangesCallBack(_ipcClients,funct);
        }

        /// <summary>
        /// Sets the on state change call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnStateChangeCallBack(System.IntPtr funct)
        {
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnStateChangeCallBack(_ipcClients,funct);
        }


        #endregion

        #region Internal Command Methods

        /// <summary>
        /// Requests the commands XML for detectors.
        /// </summary>
        /// <param name="addressIdentifiers">The address identifiers.</param>
        /// <returns></returns>
        public virtual bool APIGetCommandsXMLForDetectors(uint[] addressIdentifiers)
        {
            // The handle check comes before the array's Length is read, so a null array without a
            // handle returns false and does not throw.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetCommandsXMLForDetectors(_ipcClients, addressIdentifiers);
        }

        /// <summary>
        /// Sets the on commands call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnCommandsCallBack(System.IntPtr funct)
        {
            // This one is not virtual, unlike most methods here, so a subclass cannot override it.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnCommandsCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="addressIdentifiers">The address identifiers.</param>
        /// <param name="CommandXml">The cmd XML.</param>
        /// <returns></returns>
        public virtual bool APIExecuteCommand(uint[] addressIdentifiers, string CommandXml)
        {
            // Returns false without a handle; with a handle, the nested wrapper supplies the array
            // length.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIExecuteCommand(_ipcClients, addressIdentifiers, CommandXml);
        }

        #endregion

        #region Internal Web Access Methods

        /// <summary>
        /// Adds the ip to IIS access list async.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <param name="callbackIpAdded">The callback ip added.</param>
        public virtual void APIAddIpToIISAccessListAsync(string ipAddress, uint transactionId, System.IntPtr callbackIpAdded)
        {
            // Returns silently without a handle. In that case no callback is ever invoked for this
            // transactionId from this call.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APIAddIpToIISAccessListAsync(_ipcClients, ipAddress, transactionId, callbackIpAdded);
        }

        /// <summary>
        /// Saves the file async.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileContent">Content of the file.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <param name="callbackFileSaved">The callback file saved.</param>
        public virtual void APISaveFileAsync(string fileName, byte[] fileContent, uint identifier, uint transactionId, System.IntPtr callbackFileSaved)
        {
            // Checks the handle before any allocation, so no unmanaged memory is taken when no
            // handle exists.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            // The nested wrapper performs the copy to unmanaged memory and frees that memory.
            _interops.APISaveFileAsync(_ipcClients, fileName, fileContent, identifier, transactionId, callbackFileSaved);
        }

        #endregion

        #region Internal Logon Data Methods

        /// <summary>
        /// Reads the logon data.
        /// </summary>
        /// <returns></returns>
        public virtual bool APIReadLogonData()
        {
            // Returns false without a handle, the same value as a failed native read.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIReadLogonData(_ipcClients);
        }

        /// <summary>
        /// Sets the on userdata call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnUserDataCallBack(System.IntPtr funct)
        {
            // The pointer is dropped when no handle exists.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnUserDataCallBack(_ipcClients, funct);
        }

        #endregion

        #region Internal Division Methods

        /// <summary>
        /// Sets the on division call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnDivisionCallBack(System.IntPtr funct)
        {
            // Uses the same silent return as the other callback setters.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnDivisionCallBack(_ipcClients, funct);
        }
        #endregion

        #region Internal Location Methods

        /// <summary>
        /// Gets the location details message.
        /// </summary>
        /// <param name="divisions">The divisions.</param>
        /// <param name="authorization">The authorization.</param>
        /// <returns></returns>
        public virtual bool APIGetLocationDetailsMessage(string[] divisions, string authorization)
        {
            // Passes the division array unchanged; the nested wrapper adds its length.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetLocationDetailsMessage(_ipcClients, divisions, authorization); 
        }

        /// <summary>
        /// Sets the on location details call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnLocationDetailsCallBack(System.IntPtr funct)
        {
            // The pointer is registered only when a handle exists.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnLocationDetailsCallBack(_ipcClients, funct);
        }
        #endregion

        #region Internal Linked Devices Methods

        /// <summary>
        /// Sets the on linked devices call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnLinkedDevicesCallBack(System.IntPtr funct)
        {
            // Not virtual, so overriding is possible only in the nested class.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnLinkedDevicesCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Gets the linked devices message.
        /// </summary>
        /// <param name="links">The links.</param>
        /// <param name="authorization">The authorization.</param>
        /// <returns></returns>
        public bool APIGetLinkedDevicesMessage(string[] links, string authorization)
        {
            // Returns false without a handle; otherwise the nested wrapper adds the link count.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetLinkedDevicesMessage(_ipcClients, links, authorization);
        }
        #endregion

        #region Internal Detectors Methods

        /// <summary>
        /// Sets the on nb addresses detectors call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public virtual void APISetOnNbAddressesDetectorsCallBack(System.IntPtr funct)
        {
            // Uses the same handle check and silent return as the other SetOn methods.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnNbAddressesDetectorsCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Sets the on addresses detectors call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnAddressesDetectorsCallBack(System.IntPtr funct)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnAddressesDetectorsCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Gets the addresses detectors.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <returns></returns>
        public bool APIGetAddressesDetectors(string[] addresses)
        {
            // Returns false without a handle, before addresses.Length is read.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetAddressesDetectors(_ipcClients, addresses);
        }

        /// <summary>
        /// Sets the on detector types call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnDetectorTypesCallBack(System.IntPtr funct)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnDetectorTypesCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Gets the detector types.
        /// </summary>
        /// <returns></returns>
        public bool APIGetDetectorTypes()
        {
            // Returns false without a handle; otherwise it asks native code for the detector
            // types.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetDetectorTypes(_ipcClients);
        }

        #endregion

        #region Internal StateDescription Methods

        /// <summary>
        /// Sets the on state list call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnStateListCallBack(System.IntPtr funct)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnStateListCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Gets the state list.
        /// </summary>
        /// <returns></returns>
        public bool APIGetStateList()
        {
            // The state list and the states are requested through separate methods, each with its
            // own SetOn registration.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetStateList(_ipcClients);
        }

        /// <summary>
        /// Sets the on states call back.
        /// </summary>
        /// <param name="funct">The funct.</param>
        public void APISetOnStatesCallBack(System.IntPtr funct)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnStatesCallBack(_ipcClients, funct);
        }

        /// <summary>
        /// Gets the states.
        /// </summary>
        /// <returns></returns>
        public bool APIGetStates()
        {
            // Returns false without a handle.
            if (_ipcClients == IntPtr.Zero)
            {
                return false;
            }
            return _interops.APIGetStates(_ipcClients);
        }
        #endregion

        #region Internal Configuration Methods

        /// <summary>
        /// Sets the on indicate bis configuration changed callback.
        /// </summary>
        /// <param name="func">The func.</param>
        public void APISetOnIndicateBisConfigurationChangedCallback(IntPtr func)
        {
            // The configuration-changed pointer is registered only when a handle exists.
            if (_ipcClients==IntPtr.Zero)
            {
                return;
            }
            _interops.APISetOnIndicateBisConfigurationChangedCallback(_ipcClients,func);
        }
        #endregion

        #region Internal Alarm Message Methods

        /// <summary>
        /// Subscribes the alarm messages.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="callbackMessageState">State of the callback message.</param>
        /// <param name="callbackError">The callback error.</param>
        public void APISubscribeAlarmMessages(IntPtr singleton, IntPtr callbackMessageState, IntPtr callbackError)
        {
            // Returns silently without a handle, so neither callback pointer is registered.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            // Forwards the stored handle together with both callback pointers in one call.
            _interops.APISubscribeAlarmMessages(_ipcClients, callbackMessageState, callbackError);
        }

        /// <summary>
        /// Unsubscribes the alarm messages.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        public void APIUnsubscribeAlarmMessages(IntPtr singleton)
        {
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APIUnsubscribeAlarmMessages(_ipcClients);
        }

        /// <summary>
        /// API the accept alarm message async.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="ipAddresses">The ip addresses.</param>
        /// <param name="callbackAcceptConfirmed">The callback accept confirmed.</param>
        public void APIAcceptAlarmMessageAsync(IntPtr singleton, uint identifier, string ipAddresses, IntPtr callbackAcceptConfirmed)
        {
            // Returns without a handle, and in that case callbackAcceptConfirmed is never handed
            // to native code.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            // The stored handle is passed as the first native argument, followed by the
            // identifier, the address string and the callback pointer.
            _interops.APIAcceptAlarmMessageAsync(_ipcClients, identifier, ipAddresses, callbackAcceptConfirmed);
        }

        /// <summary>
        /// Deletes the accepted alarm message.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="message">The message.</param>
        public void APIDeleteAcceptedAlarmMessage(IntPtr singleton, AlarmMessage message)
        {
            // Without a handle the message is not passed to native code.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APIDeleteAcceptedAlarmMessage(_ipcClients, message);
        }

        /// <summary>
        /// Deletes the alarm messages async.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="identifiers">The identifiers.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <param name="callbackDeleteConfirmed">The callback delete confirmed.</param>
        public void APIDeleteAlarmMessagesAsync(IntPtr singleton, string identifiers, uint transactionId, IntPtr callbackDeleteConfirmed)
        {
            // Returns silently without a handle; the transactionId and callback are then never
            // passed on.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APIDeleteAlarmMessagesAsync(_ipcClients, identifiers, transactionId, callbackDeleteConfirmed);
        }

        /// <summary>
        /// Sets the alarm message to workflow.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="message">The message.</param>
        /// <param name="authorizationGroup">The authorization group.</param>
        public void APISetAlarmMessageToWorkflow(IntPtr singleton, AlarmMessage message, string authorizationGroup)
        {
            // The message and the authorization group are forwarded only when a handle exists.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APISetAlarmMessageToWorkflow(_ipcClients, message, authorizationGroup);
        }

        /// <summary>
        /// Frees the alarm message.
        /// </summary>
        /// <param name="singleton">The singleton.</param>
        /// <param name="identifier">The identifier.</param>
        public void APIFreeAlarmMessage(IntPtr singleton, uint identifier)
        {
            // Returns silently without a handle, so no native release call is made for the
            // identifier.
            if (_ipcClients == IntPtr.Zero)
            {
                return;
            }
            _interops.APIFreeAlarmMessage(_ipcClients, identifier);
        }

        #endregion
    }
}
