/*
 * Client-side receiver of alarm messages, registered through
 * IAlarmMessageProcessing.SubscribeAlarmMessages. Each method takes the same parameters as the
 * matching interop delegate declared beside IAlarmMessageProcessingInterops.
 */
using System;
using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace Ixdalin.BIS.AlarmMessageProcessingNet
{
    /// <summary>
    /// What a subscribed client is told about alarm messages.
    /// </summary>
    public interface IAlarmMessageCallbacks
    {
        void OnAlarmMessageStateChanged(EAlarmMessageState oldState, EAlarmMessageState newState, AlarmMessage message,
                                        DateTime timeChanged, string user, string authorizationGroup);

        void OnAlarmMessageAcceptConfirmed(uint identifier, bool accepted);

        void OnAlarmMessageError(int errorCode);

        void OnAlarmMessagesDeleteConfirmed(uint transactionId, string identifiersNotDeleted);
    }
}
