using System;
using System.Runtime.InteropServices;

namespace BisClientProxyImpl
{
    /// <summary>
    /// Keeps a delegate reachable through a GCHandle so that its function pointer stays valid for
    /// native callers until Dispose.
    /// </summary>
    public class CallBackDelegate : IDisposable
    {
        private APICallbackDelegate _ApiCallbackFunction;
        private GCHandle _CallBackHandle;
        private IntPtr _CallBack;

        private bool disposed = false;

        /// <summary>
        /// Constructor for callback delegates
        /// </summary>
        /// <param name="d">Callback delegate</param>
        public CallBackDelegate(Delegate d)
        {
            // A normal handle is enough here. The function pointer stays valid as long as the
            // delegate is not collected.
            _CallBackHandle = GCHandle.Alloc(d);
            _CallBack = Marshal.GetFunctionPointerForDelegate(d);
        }

        /// <summary>
        /// For callback functions that require API Cleanup
        /// </summary>
        /// <param name="d"></param>
        /// <param name="apiCallbackFunction"></param>
        public CallBackDelegate(Delegate d, APICallbackDelegate apiCallbackFunction ) :this(d)
        {
            _ApiCallbackFunction = apiCallbackFunction;
            // Registers the pointer with the API as soon as the object is built.
            _ApiCallbackFunction(_CallBack);
        }

        public IntPtr CallBack
        {
            get
            {
                return _CallBack;
            }
        }

        ~CallBackDelegate()
        {
            // As Dispose does, the finalizer tells the API to stop calling back before it frees the
            // handle.
            Dispose();
        }
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _CallBackHandle.Free();
                _CallBack = IntPtr.Zero;


                GC.SuppressFinalize(this);

                disposed = true;
            }
        }

        /// <summary>
        /// For Callbacks that require API Clean up
        /// </summary>
        public void Dispose()
        {
            if( _ApiCallbackFunction != null)
            {
                // Unregistered before the handle is freed, so the API is not left holding a
                // pointer to a delegate that may be collected.
                _ApiCallbackFunction(IntPtr.Zero);//Indicate api to not use callback
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        public delegate void APICallbackDelegate(IntPtr funct);
    }
}
