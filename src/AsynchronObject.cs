using System;
using System.Linq;
using Ixdalin.BIS.AlarmMessageProcessingNet;
using System.Threading;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using Unity;
using System.Collections.Concurrent;

namespace BisClientProxyImpl
{
  /// <summary>
  /// One-shot wait helper: a producer stores an object and signals, and a consumer blocks in
  /// WaitForResult up to TimeOut milliseconds.
  /// </summary>
  public class AsynchronObject<T>
  {
    #region Members

    /// <summary>
    /// Blocking wait event to wait for asynchronous calls
    /// </summary>
    private AutoResetEvent _CallBackEvt = new AutoResetEvent(false);

    /// <summary>
    /// Depending on your application, you might consider implementing multiple locks on a more granular level instead.
    /// </summary>
    private object _ObjectLock = new object();

    private T _ReceivedObject;
    public OnObjectDelegate OnObjectReceivedHandler;
    #endregion  // Members

    #region Properties
    /// <summary>
    /// Time out to wait for a return value
    /// </summary>
    public int TimeOut { get; set; }

    /// <summary>
    /// String of the current remote computer
    /// </summary>
    public string RemoteComputer { get; set; }

    /// <summary>
    /// Description what the current Asynchron Object is being used for
    /// </summary>
    public string Description { get; set; }
    #endregion  // Properties

    #region Constructor
    public AsynchronObject()
    {
      RemoteComputer = "[unknown]";
      Description = "[unknown]";

      // Invoking OnObjectReceivedHandler stores the object and releases a waiting thread.
      OnObjectReceivedHandler += new OnObjectDelegate(OnObjectReceived);

      // using the default timeout from the external API - calculate with the network routing time + processing time on the BIS for server diagnosis report             
      TimeOut = 5000;
    }
    #endregion  // Constructor

    public void OnObjectInitialized(T obj)
    {
      // Stores without signalling, so a waiter keeps blocking until OnObjectReady or
      // OnObjectReceived.
      _ReceivedObject = obj;
    }

    public T GetObject()
    {
      return _ReceivedObject;
    }

    public void SetObject(T obj)
    {
      _ReceivedObject = obj;
    }

    public void OnObjectReceived(T obj)
    {
      // Stored before Set so the woken thread reads the new object.
      _ReceivedObject = obj;
      OnObjectReady();
    }

    /// <summary>
    /// Wake up the waiting thread
    /// </summary>
    public void OnObjectReady()
    {
      // AutoResetEvent releases one waiter and then resets; a signal with no waiter stays set and
      // satisfies the next WaitForResult at once.
      _CallBackEvt.Set();
    }

    /// <summary>
    /// Blocking call to wait for the asynchronous answer
    /// </summary>
    /// <returns>Received object, or the default value on timeout</returns>
    public T WaitForResult()
    {
      // wait for background event with timeout
      if (!_CallBackEvt.WaitOne(TimeOut))
      {
        // On timeout, default(T) is returned, null for reference types, so callers cannot tell a
        // timeout from a received default value.
        CommonServiceLocator.ServiceLocator.Current.GetInstance<Bis.Core.IBISLogger>().WriteError("{0} | Timeout ({1} ms) while waiting for AsynchronObject ({2}), type: {3}", 
                                                                                                                      RemoteComputer, TimeOut, Description, typeof(T));

        // Timeout, return default value
        return default(T);
      }

      // return the current update result
      return _ReceivedObject;
    }

    /// <summary>
    /// Reset asynchron call after the work is done
    /// </summary>
    public void Reset()
    {
      // reset async event to block on next request
      _CallBackEvt.Reset();
    }

    /// <summary>
    /// The OnObjectReceivedHandler will call back this delegate to make the callback.
    /// </summary>
    /// <param name="obj"></param>
    public delegate void OnObjectDelegate(T obj);
  }
}
