/*
 * Declares the native alarm calls and the callback delegates whose function pointers those calls
 * take as IntPtr arguments. Every string parameter of the delegates is marked LPWStr, so it
 * arrives as null-terminated UTF-16. A delegate turned into such a pointer must stay referenced
 * for as long as native code may call it, since the pointer alone does not keep the delegate from
 * garbage collection. The subscription takes a state pointer and an error pointer, while the
 * accept and delete requests each take a confirm pointer of their own.
 */
using System;
using System.Runtime.InteropServices;
using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace Ixdalin.BIS.AlarmMessageProcessingNet
{
    public delegate void OnAlarmMessageStateChangedInteropDelegate(EAlarmMessageState oldState, EAlarmMessageState newState,
                                                                   AlarmMessage message, DateTime timeChanged,
                                                                   [MarshalAs(UnmanagedType.LPWStr)] string user,
                                                                   [MarshalAs(UnmanagedType.LPWStr)] string authorizationGroup);

    public delegate void OnAlarmMessageErrorInteropDelegate(int errorCode);

    public delegate void OnAlarmMessageAcceptConfirmedInteropDelegate(uint identifier, bool accepted);

    public delegate void OnAlarmMessagesDeleteConfirmedInteropDelegate(uint transactionId,
                                                                       [MarshalAs(UnmanagedType.LPWStr)] string identifiersNotDeleted);

    /// <summary>
    /// Native alarm message entry points; the first argument is the native client.
    /// </summary>
    public interface IAlarmMessageProcessingInterops
    {
        void APISubscribeAlarmMessages(IntPtr singleton, IntPtr callbackMessageState, IntPtr callbackError);

        void APIUnsubscribeAlarmMessages(IntPtr singleton);

        void APIAcceptAlarmMessageAsync(IntPtr singleton, uint identifier, string ipAddresses, IntPtr callbackAcceptConfirmed);

        void APIDeleteAcceptedAlarmMessage(IntPtr singleton, AlarmMessage message);

        /// <summary>
        /// Takes the identifiers as one string, unlike the uint array of
        /// IAlarmMessageProcessing.DeleteAlarmMessagesAsync.
        /// </summary>
        void APIDeleteAlarmMessagesAsync(IntPtr singleton, string identifiers, uint transactionId, IntPtr callbackDeleteConfirmed);

        void APISetAlarmMessageToWorkflow(IntPtr singleton, AlarmMessage message, string authorizationGroup);

        void APIFreeAlarmMessage(IntPtr singleton, uint identifier);
    }
}
