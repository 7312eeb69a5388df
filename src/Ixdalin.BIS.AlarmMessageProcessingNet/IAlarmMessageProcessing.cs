using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace Ixdalin.BIS.AlarmMessageProcessingNet
{
    /// <summary>
    /// Alarm message processing of a client: subscribe, accept, delete, workflow and free.
    /// </summary>
    public interface IAlarmMessageProcessing
    {
        void SubscribeAlarmMessages(IAlarmMessageCallbacks callbacks);

        void UnsubscribeAlarmMessages();

        void AcceptAlarmMessageAsync(uint identifier, string ipAddresses);

        void DeleteAcceptedAlarmMessage(AlarmMessage message);

        void DeleteAlarmMessagesAsync(uint[] identifiers, uint transactionId);

        void SetAlarmMessageToWorkflow(AlarmMessage message, string authorizationGroup);

        void FreeAlarmMessage(uint identifier);
    }
}
