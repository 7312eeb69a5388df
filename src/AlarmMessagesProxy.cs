using Ixdalin.BIS.AlarmMessageProcessingNet;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using System;
using System.Collections.Generic;

namespace BisClientProxyImpl
{
  /// <summary>
  /// Implementation of the IAlarmMessageProcessing interface that forwards the calls of external clients to the interop layer.
  /// </summary>
  public class AlarmMessagesProxy : IAlarmMessageProcessing, IAlarmMessageCallbacks
  {
    /// <summary>
    /// Interops object to invoke background calls
    /// </summary>
    private IBisClientInterops _Interops;

    /// <summary>
    /// Interface on callback client side to be called on new alarms.
    /// </summary>
    private IAlarmMessageCallbacks _callbacks;

    /// <summary>
    /// Pointer to the callback handler for alarm message state changed events.
    /// </summary>
    private CallBackDelegate _handlerAlarmMessageStateChangedPtr;

    /// <summary>
    /// Pointer to the callback handler of an alarm message error.
    /// </summary>
    private CallBackDelegate _handlerAlarmMessageErrorPtr;

    /// <summary>
    /// Pointer to the callback handler for alarm message accept event.
    /// </summary>
    private CallBackDelegate _handlerAlarmMessageAcceptConfirmedPtr;

    /// <summary>
    /// Pointer to the callback handler for alarm message delete event.
    /// </summary>
    private CallBackDelegate _handlerAlarmMessagesDeleteConfirmedPtr;

    /// <summary>
    /// List of alarm messages accepted by the client.
    /// </summary>
    private List<uint> _acceptedAlarmMessages;

    /// <summary>
    /// Remote computer name
    /// </summary>
    string _RemoteComputer;

    /// <summary>
    /// Constructor of alarm message proxy class. Initializes the BIS client.
    /// </summary>
    /// <param name="remoteComputer">Name of the remote computer</param>
    internal AlarmMessagesProxy(string remoteComputer, IBisClientInterops interops)
    {
      _RemoteComputer = remoteComputer;
      _Interops = interops;
      _callbacks = null;
      // The delegates are kept in fields so the native layer's function pointers stay valid for
      // the proxy's lifetime; DoDispose frees them only after unsubscribing.
      _handlerAlarmMessageStateChangedPtr = new CallBackDelegate(new OnAlarmMessageStateChangedInteropDelegate(this.OnAlarmMessageStateChanged));
      _handlerAlarmMessageErrorPtr = new CallBackDelegate(new OnAlarmMessageErrorInteropDelegate(this.OnAlarmMessageError));
      _handlerAlarmMessageAcceptConfirmedPtr = new CallBackDelegate(new OnAlarmMessageAcceptConfirmedInteropDelegate(this.OnAlarmMessageAcceptConfirmed));
      _handlerAlarmMessagesDeleteConfirmedPtr = new CallBackDelegate(new OnAlarmMessagesDeleteConfirmedInteropDelegate(this.OnAlarmMessagesDeleteConfirmed));
      // Holds identifiers this client asked to accept; Delete, Free and SetToWorkflow refuse any
      // identifier not listed here. Every access is guarded by locking the list itself.
      _acceptedAlarmMessages = new List<uint>();
    }

    /// <summary>
    /// Called by the call proxy to free up all resources that have been used by the alarm message system.
    /// </summary>
    internal void DoDispose()
    {
      // Unsubscribe from the alarm message system.
      UnsubscribeAlarmMessages();

      // Dispose alarm messages callbacks
      _handlerAlarmMessageStateChangedPtr.Dispose();
      // Disposal follows UnsubscribeAlarmMessages so the native side no longer holds the
      // state-changed and error pointers when they are released.
      _handlerAlarmMessageErrorPtr.Dispose();
      _handlerAlarmMessageAcceptConfirmedPtr.Dispose();
      _handlerAlarmMessagesDeleteConfirmedPtr.Dispose();
    }

    /// <summary>
    /// After a server disconnect, no earlier acceptance is kept, and the callbacks are dropped
    /// without calling into the interop layer.
    /// </summary>
    internal void OnIndicateBisServersDisconnected()
    {
      lock (_acceptedAlarmMessages)
      {
        _acceptedAlarmMessages.Clear();
      }
      _callbacks = null;
    }

    #region IAlarmMessageProcessing Members
    /// <summary>
    /// The system subscribes the callback and sends the pending alarms that have not been accepted by the client.
    /// </summary>
    public void SubscribeAlarmMessages(IAlarmMessageCallbacks callbacks)
    {
      Bis.Core.BisLogger.Instance.WriteNormal("{0} | AlarmMessagesProxy | SubscribeAlarmMessages", _RemoteComputer);
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Subscribe for alarm messages", null);

      // A second subscribe keeps the first callbacks and does not register again with the interop
      // layer.
      if (_callbacks != null)
      {
        // already subscribed
        return;
      }

      // Callbacks are set before the native subscribe so state changes arriving during the call
      // are relayed instead of dropped by the null check.
      _callbacks = callbacks;

      // invoke the subscribe function of the c interoperability
      _Interops.APISubscribeAlarmMessages(IntPtr.Zero, _handlerAlarmMessageStateChangedPtr.CallBack, _handlerAlarmMessageErrorPtr.CallBack);
    }

    /// <summary>
    /// Unsubscribe client from alarm messages
    /// </summary>
    public void UnsubscribeAlarmMessages()
    {
      Bis.Core.BisLogger.Instance.WriteNormal("{0} | AlarmMessagesProxy | UnsubscribeAlarmMessages", _RemoteComputer);
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Unsubscribe for alarm messages", null);

      // Without a subscription the native unsubscribe is skipped, so DoDispose can run after a
      // disconnect or a prior unsubscribe.
      if (_callbacks == null)
      {
        // already unsubscribed
        return;
      }

      // invoke the unsubscribe function of the c interoperability
      _Interops.APIUnsubscribeAlarmMessages(IntPtr.Zero);

      // Cleared only after the native call returns; callbacks arriving meanwhile still reach the
      // client.
      _callbacks = null;
    }

    /// <summary>
    /// An asynchronous call to accept the alarm message with the specific identifier 
    /// that is sent back with the callback method onAlarmMessageAcceptConfirmed of IAlarmMessageCallbacks.
    /// </summary>
    /// <param name="identifier">Identifier of the alarm message to accept</param>
    public void AcceptAlarmMessageAsync(uint identifier, string ipAddresses)
    {
      // The identifier is traced as int, so values above int.MaxValue show as negative numbers,
      // e.g. 4294967295 appears as -1.
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Accept alarm message", Bis.Core.AlarmMessagesTracer.AddArg(
                                                                                                                                                       Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)identifier), 
                                                                                                                                                       "IP addresses", ipAddresses));

      // The identifier is recorded before the request is sent, not on confirmation, so a refusal
      // that comes back at once finds it; a rejected accept removes it again in
      // OnAlarmMessageAcceptConfirmed. Duplicates can be added if the same identifier is
      // accepted twice.
      lock (_acceptedAlarmMessages)
      {
        _acceptedAlarmMessages.Add(identifier);
      }

      // use an asynchronous invocation here, because the callback will come back to the client!
      _Interops.APIAcceptAlarmMessageAsync(IntPtr.Zero, identifier, ipAddresses, _handlerAlarmMessageAcceptConfirmedPtr.CallBack);
    }

    /// <summary>
    /// Delete the alarm message without forwarding it to the workflow module
    /// </summary>
    /// <param name="message">Message to delete</param>
    public void DeleteAcceptedAlarmMessage(AlarmMessage message)
    {
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Delete accepted alarm message", Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)message.Identifier));

      // check whether the message was accepted before, act accordingly
      lock (_acceptedAlarmMessages)
      {
        // Only identifiers still recorded as accepted may be deleted; others raise
        // InvalidOperationException and nothing is sent to the server.
        if (!_acceptedAlarmMessages.Contains(message.Identifier))
        {
          Bis.Core.BisLogger.Instance.WriteError("{0} | AlarmMessagesProxy | DeleteAcceptedAlarmMessage | Message has not been accepted before!", _RemoteComputer);
          throw new InvalidOperationException(
                    String.Format( "{0} | The message '{1}' could not be deleted because it was not accepted before.", _RemoteComputer, message.Identifier));
        }
      }

      // The native call is made outside the lock so a slow server does not block callbacks that
      // need the list.
      _Interops.APIDeleteAcceptedAlarmMessage(IntPtr.Zero, message);
    }

    /// <summary>
    /// An asynchronous call to delete a list of specified alarm messages that is sent back with the callback method onDeleteAlarmMessagesConfirmed of IAlarmMessageCallbacks.
    /// </summary>
    /// <param name="identifiers">Identifier list of alarm messages to delete</param>
    /// <param name="transactionId">
    /// Transaction id in order to clearly identify the request that was sent back in the callback method onDeleteAlarmMessagesConfirmed. Should be
    /// incremented with each call.
    /// </param>
    public void DeleteAlarmMessagesAsync(uint[] identifiers, uint transactionId)
    {
      // create a concatenated string of all message ids in the list
      string concatenatedString = String.Join<uint>(";", identifiers);

      // Identifiers are joined with ';', e.g. {3, 17, 42} becomes "3;17;42"; an empty array gives
      // an empty string.
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Delete alarm messages", Bis.Core.AlarmMessagesTracer.AddArg(null, "Ids", concatenatedString));

      // for the delete action we use an asynchronous call here, because the callback will come back to the client!
      _Interops.APIDeleteAlarmMessagesAsync(IntPtr.Zero, concatenatedString, transactionId, _handlerAlarmMessagesDeleteConfirmedPtr.CallBack);
    }

    /// <summary>
    /// Set an acknowledged alarm to the workflow module of BIS
    /// </summary>
    /// <param name="message">Message to send to workflow</param>
    /// <param name="authorizationGroup">Authorization group string for processing the message within the workflow</param>
    public void SetAlarmMessageToWorkflow(AlarmMessage message, string authorizationGroup)
    {
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Set alarm message to workflow", Bis.Core.AlarmMessagesTracer.AddArg(
                                                                                                                                                                          Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)message.Identifier),
                                                                                                                                                                          "Authorization group", authorizationGroup));

      // check whether the message was accepted before, act accordingly
      lock (_acceptedAlarmMessages)
      {
        // Same acceptance rule as delete: forwarding to workflow requires a recorded accept.
        if (!_acceptedAlarmMessages.Contains(message.Identifier))
        {
          Bis.Core.BisLogger.Instance.WriteError("{0} | AlarmMessagesProxy | SetAlarmMessageToWorkflow | Message has not been accepted before!", _RemoteComputer);

          throw new InvalidOperationException(
                    String.Format( "{0} | The message '{1}' could not be set to workflow because it was not accepted before.", _RemoteComputer, message.Identifier));
        }
      }

      _Interops.APISetAlarmMessageToWorkflow(IntPtr.Zero, message, authorizationGroup);
    }

    /// <summary>
    /// Change the state of an already accepted alarm back to new state 
    /// so that each BIS or alarm app can take the message to them self
    /// </summary>
    /// <param name="identifier">Alarm message identifier</param>
    public void FreeAlarmMessage(uint identifier)
    {
      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "AlarmMessagesProxy", "Free alarm message", Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)identifier));

      // check whether the message was accepted before, act accordingly
      lock (_acceptedAlarmMessages)
      {
        // Freeing is allowed only for recorded accepts; the identifier stays in the list until a
        // state change other than accepted arrives.
        if (!_acceptedAlarmMessages.Contains(identifier))
        {
          Bis.Core.BisLogger.Instance.WriteError("{0} | AlarmMessagesProxy | FreeAlarmMessage | Message has not been accepted before!", _RemoteComputer);
          throw new InvalidOperationException(
                    String.Format( "{0} | The message '{1}' could not be set back to 'new' because it was not accepted before.", _RemoteComputer, identifier));
        }
      }

      _Interops.APIFreeAlarmMessage(IntPtr.Zero, identifier);
    }
    #endregion

    #region IAlarmMessageCallbacks Members
    public void OnAlarmMessageStateChanged(EAlarmMessageState oldState, EAlarmMessageState newState, AlarmMessage message, DateTime timeChanged, string user, string authorizationGroup)
    {
      // Callbacks from the server after unsubscribe or disconnect are ignored entirely, including
      // list maintenance.
      if (_callbacks == null)
      {
        return;
      }

      // Check whether the message has been accepted before
      lock (_acceptedAlarmMessages)
      {
        // Any new state other than accepted ends this client's ownership, so later Delete, Free or
        // SetToWorkflow calls for it throw.
        if (_acceptedAlarmMessages.Contains(message.Identifier))
        {
          if (newState != EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED)
          {
            // Make sure that all accepted messages are removed and not a masked accepted
            // in the case of an additional BIS took over  
            _acceptedAlarmMessages.Remove(message.Identifier);
          }
        }
      }

      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMCallback(null, _RemoteComputer, null, "AlarmMessagesProxy", GetCallbackMethodName(newState), Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)message.Identifier));

      // Client exceptions are logged and swallowed so they never propagate back into the native
      // callback thread.
      try
      {
        _callbacks.OnAlarmMessageStateChanged(oldState, newState, message, timeChanged, user, authorizationGroup);
      }
      catch (Exception ex)
      {
        Bis.Core.BisLogger.Instance.WriteWarning("{0} | AlarmMessagesProxy | OnAlarmMessageStateChanged | {1}", _RemoteComputer, ex.Message);
        Bis.Core.BisLogger.Instance.WriteNormal(ex.ToString());
        // discard message at this stage!
      }
    }

    public void OnAlarmMessageAcceptConfirmed(uint identifier, bool accepted)
    {
      if (_callbacks == null)
      {
        return;
      }

      try
      {
        _callbacks.OnAlarmMessageAcceptConfirmed(identifier, accepted);
      }
      catch (Exception ex)
      {
        Bis.Core.BisLogger.Instance.WriteWarning("{0} | AlarmMessagesProxy | OnAlarmMessageAcceptConfirmed | {1}", _RemoteComputer, ex.Message);
        Bis.Core.BisLogger.Instance.WriteNormal(ex.ToString());
        // discard message at this stage!
      }

      // if accept has not been confirmed, the message should be removed from the internal list
      if (!accepted)
      {
        // A rejected accept removes the identifier recorded by AcceptAlarmMessageAsync; this
        // happens after the client callback, so the client sees the entry still present during it.
        lock (_acceptedAlarmMessages)
        {
          if (_acceptedAlarmMessages.Contains(identifier))
          {
            _acceptedAlarmMessages.Remove(identifier);
          }
        }
      }

      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMCallback(null, _RemoteComputer, null, "AlarmMessagesProxy", "Message accept confirmed", Bis.Core.AlarmMessagesTracer.AddArg(
                                                                                                                                              Bis.Core.AlarmMessagesTracer.AddArg(null, "Id", (int)identifier), 
                                                                                                                                              "Result", (accepted ? "accepted" : "NOT accepted")));
    }

    public void OnAlarmMessageError(int errorCode)
    {
      if (_callbacks == null)
      {
        return;
      }

      Bis.Core.AlarmMessagesTracer.Instance.WriteRemoteAMCallback(null, _RemoteComputer, null, "AlarmMessagesProxy", "Error", Bis.Core.AlarmMessagesTracer.AddArg(null, "Result", errorCode));

      try
      {
        _callbacks.OnAlarmMessageError(errorCode);
      }
      catch (Exception ex)
      {
        Bis.Core.BisLogger.Instance.WriteWarning("{0} | AlarmMessagesProxy | OnAlarmMessageError | {1}", _RemoteComputer, ex.Message);
        Bis.Core.BisLogger.Instance.WriteNormal(ex.ToString());
        // discard message at this stage!
      }
    }

    /// <summary>
    /// Callback function after the messages have been deleted
    /// </summary>
    public void OnAlarmMessagesDeleteConfirmed(uint transactionId, string identifiersNotDeleted)
    {
      if (_callbacks == null)
      {
        return;
      }

      try
      {
        _callbacks.OnAlarmMessagesDeleteConfirmed(transactionId, identifiersNotDeleted);
      }
      catch (Exception ex)
      {
        Bis.Core.BisLogger.Instance.WriteWarning("{0} | AlarmMessagesProxy | OnAlarmMessagesDeleteConfirmed | {1}", _RemoteComputer, ex.Message);
        Bis.Core.BisLogger.Instance.WriteNormal(ex.ToString());
        // discard message at this stage!
      }
    }
    #endregion
  
    /// <summary>
    /// Maps states to readable trace labels; unknown states fall back to the enum name.
    /// </summary>
    private string GetCallbackMethodName(EAlarmMessageState state)
    {
      switch (state)
      {
        case EAlarmMessageState.EALARM_MESSAGE_STATE_NEW:
          return "New message";
        case EAlarmMessageState.EALARM_MESSAGE_STATE_ACCEPTED:
          return "Message accepted";
        case EAlarmMessageState.EALARM_MESSAGE_STATE_DELETED:
          return "Message deleted";
        case EAlarmMessageState.EALARM_MESSAGE_STATE_TO_WORKFLOW:
          return "Message set to workflow";
        default:
          return state.ToString();
      }      
    }
  }
}
