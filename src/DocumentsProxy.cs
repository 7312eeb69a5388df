using Bis.Core;
using BisClientProxyInterfaces.Documents;

namespace BisClientProxyImpl
{
    /// <summary>
    /// This class implements the Documents proxy interface.
    /// </summary>
    public class DocumentsProxy : IDocumentsProxy
    {
        private IBisClientInterops _Interops = null;
        private string _RemoteComputer = null;

        internal delegate void OnFileSavedInteropDelegate(uint transactionId);
        /// <summary>
        /// One pointer is shared by every save. It is handed to the API on each call rather than
        /// registered once.
        /// </summary>
        private CallBackDelegate _handlerFileSavedPtr;

        private object _FileSavedLock;

        /// <summary>
        /// Called when the save file operation has finished.
        /// </summary>
        public OnSaveFileConfirmed OnSaveFileConfirmedHandler { get; set; }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="remoteComputer">Name of remote host computer.</param>
        /// <param name="interops">BIs Managament API</param>
        internal DocumentsProxy(string remoteComputer, IBisClientInterops interops)
        {
            _RemoteComputer = remoteComputer;
            this._Interops = interops;

            _FileSavedLock = new object();
            _handlerFileSavedPtr = new CallBackDelegate(new OnFileSavedInteropDelegate(OnFileSaved));
        }

        /// <summary>
        /// Called from BisClientProxy.DoDispose. Clears the handler and frees the callback handle.
        /// </summary>
        internal  void DoDispose()
        {

                OnSaveFileConfirmedHandler = null;
                _handlerFileSavedPtr.Dispose();

        }

        /// <summary>
        /// Saves a file on the BIS.
        ///
        /// Example:
        /// proxy.Documents.SaveFileAsync(1, @"c:\windows\example.bmp", byteArray, 1234);
        /// </summary>
        /// <param name="transactionId">Transaction ID.</param>
        /// <param name="fileName">Local path of file to save.</param>
        /// <param name="fileContent">File content. The content of a picture for example.</param>
        /// <param name="identifier">Entity ID in BIS.</param>
        public void SaveFileAsync(uint transactionId, string fileName, byte[] fileContent, uint identifier)
        {
            // fileContent must not be null, since its Length is read before the save. The id is
            // cast to int only for the trace, so 3000000000 appears as -1294967296.
            AlarmMessagesTracer.Instance.WriteRemoteAMProcessing(_RemoteComputer, null, null, "DocumentsProxy", "Save file",
                AlarmMessagesTracer.AddArg(AlarmMessagesTracer.AddArg(AlarmMessagesTracer.AddArg(null, "Id", (int)identifier), "File name", fileName),
                "File size", fileContent.Length));

            // Lock callback
            lock (_FileSavedLock)
            {
                _Interops.APISaveFileAsync(fileName, fileContent, identifier, transactionId, _handlerFileSavedPtr.CallBack);
            }

            // Written when the call returns. The confirmation arrives separately through
            // OnFileSaved.
            AlarmMessagesTracer.Instance.WriteRemoteAMCallback(null, _RemoteComputer, null, "DocumentsProxy", "File saved",
                AlarmMessagesTracer.AddArg(AlarmMessagesTracer.AddArg(AlarmMessagesTracer.AddArg(null, "Id", (int)identifier), "File name", fileName),
                "File size", fileContent.Length));
        }

        /// <summary>
        /// Called by API whenever the save file operation has finished.
        /// </summary>
        /// <param name="transactionId">Transaction ID.</param>
        private void OnFileSaved(uint transactionId)
        {
            // Forward event to registered delegates. Read once, since DoDispose may clear it.
            OnSaveFileConfirmed handler = OnSaveFileConfirmedHandler;
            if (handler != null)
            {
                handler(transactionId);
            }
        }
    }
}
