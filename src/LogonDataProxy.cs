/*
 * Fetches the logged-on user's permission and division data from the native BIS client and turns
 * its callbacks into one blocking call. The constructor hands OnUserData and OnDivision, with the
 * matching interop setters, to CallBackDelegate. ReadLogonData clears the shared AsynchronObject,
 * triggers APIReadLogonData and waits for the result. OnUserData creates the LogonData with an
 * empty division array, and OnDivision fills its slots and signals readiness when the last index
 * arrives.
 */
using System;
using BisClientProxyInterfaces.LogonData;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BisClientProxyImpl
{
    class LogonDataProxy : ILogonDataProxy
    {                                        
        private IBisClientInterops          _Interops;
        private string                      _RemoteComputer;

        /// <summary>
        /// StdCall with LPWStr means the native caller must pass UTF-16 strings. Marshalling is
        /// positional, so the parameters must arrive in exactly this order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void OnUserDataBackDelegate(
            [MarshalAs(UnmanagedType.LPWStr)] string permissionName,
            [MarshalAs(UnmanagedType.LPWStr)] string permissionId,
            [MarshalAs(UnmanagedType.I4)] int nbDivisions
        );

        /// <summary>
        /// Colour arrives as blue, green, then red bytes. Bool marshals a 4-byte Win32 BOOL, so the
        /// layout must match the native signature exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void OnDivisionBackDelegate(
                [MarshalAs(UnmanagedType.I4)] int number,                 
                [MarshalAs(UnmanagedType.LPWStr)] string name,                 
                [MarshalAs(UnmanagedType.LPWStr)] string id,                 
                [MarshalAs(UnmanagedType.U4)] uint internalId,                 
                [MarshalAs(UnmanagedType.Bool)] bool isCommon,                 
                [MarshalAs(UnmanagedType.U1)] byte blueIntensity,                 
                [MarshalAs(UnmanagedType.U1)] byte greenIntensity,                 
                [MarshalAs(UnmanagedType.U1)] byte redIntensity                                                                                      
        );
        
        /// <summary>
        /// Kept as fields so DoDispose can dispose both callback wrappers.
        /// </summary>
        private CallBackDelegate            _OnUserDataptr;
        private CallBackDelegate            _OnDivisionptr;      
        
        private AsynchronObject<LogonData>  _LogonDataObject = new AsynchronObject<LogonData>()
        {
            Description = "Logon Data Object"
        };
        
        internal LogonDataProxy(string remoteComputer, IBisClientInterops interops)
        {
            _RemoteComputer = remoteComputer;
            _LogonDataObject.RemoteComputer = remoteComputer;            
            _Interops = interops;
            _OnUserDataptr = new CallBackDelegate(new OnUserDataBackDelegate(OnUserData), _Interops.APISetOnUserDataCallBack);
            _OnDivisionptr = new CallBackDelegate(new OnDivisionBackDelegate(OnDivision), _Interops.APISetOnDivisionCallBack);              
        }

        private void OnUserData(string permissionName, string permissionId, int nbDivisions)
        {
            // Only the first user-data callback after ReadLogonData has cleared the object creates
            // it; any later ones are ignored.
            if (_LogonDataObject.GetObject() == null)
            {
                _LogonDataObject.SetObject(new LogonData()
                {
                    Divisions = new Division[nbDivisions],
                    PermissionName = permissionName,
                    PermissionId = permissionId
                });                                                                 
                // With zero divisions, no OnDivision call can reach a last index, so readiness is
                // signalled here. With nbDivisions 3, readiness instead waits for OnDivision with
                // number 2.
                if (nbDivisions == 0)
                {
                    _LogonDataObject.OnObjectReady();
                }
            }
        }

        private void OnDivision(int number, string name, string id, uint internalId, bool isCommon, byte blueIntensity, byte greenIntensity, byte redIntensity)
        {                        
            // Color.FromArgb(r, g, b) gives an opaque colour. For example, blue 0x10, green 0x20
            // and red 0x30 yield R 0x30, G 0x20, B 0x10.
            Division division = new Division()
            {
                Name = name,
                Identifier = id,
                InternalIdentifier = internalId,
                IsCommonDivision = isCommon,
                Color =  Color.FromArgb(redIntensity, greenIntensity, blueIntensity)
            };
            // Requires OnUserData to have created the object first, and number to lie in
            // 0..nbDivisions-1.
            _LogonDataObject.GetObject().Divisions[number] = division;
            // Readiness is tied to the last index arriving, not to a count of divisions received.
            if (number == _LogonDataObject.GetObject().Divisions.Length - 1)
            {
                _LogonDataObject.OnObjectReady();
            }
        }

        public LogonData ReadLogonData()
        {
            LogonData result = null;
            // The lock serialises callers so that one request's callbacks fill one object. Without
            // it, a second call could clear the object while a read is in progress.
            lock (_LogonDataObject)
            {
                _LogonDataObject.SetObject(null);
                if (_Interops.APIReadLogonData())
                {
                    result = _LogonDataObject.WaitForResult();
                }
            }
            // Null when the native request returned false.
            return(result);
        }        

        public void DoDispose()
        {
            _OnUserDataptr.Dispose();
            _OnDivisionptr.Dispose();
        }    
    }
}
