using System;
using System.Threading;
using BisClientProxyImpl.Stubs;

namespace BisClientProxyImpl.Tests
{
    /// <summary>
    /// The stand-in with one step that a test sets to run once inside the next logon, detector
    /// subscription or logon data read: before the logon is answered, after the others are.
    /// </summary>
    internal sealed class SteppedStandIn : NativeClientStandIn
    {
        private Action _Step;

        public Action Step
        {
            set { _Step = value; }
        }

        private void RunStep()
        {
            Action step = Interlocked.Exchange(ref _Step, null);
            if (step != null)
            {
                step();
            }
        }

        public override uint APIConnectIpcClients(IntPtr ipcClients, string computer, string username, string password, int timeoutSeconds, string clientProxyIP = "")
        {
            RunStep();
            return base.APIConnectIpcClients(ipcClients, computer, username, password, timeoutSeconds, clientProxyIP);
        }

        public override bool APISubscribeDetectorQualifiedNames(IntPtr ipcClients, string[] displaynames)
        {
            bool answered = base.APISubscribeDetectorQualifiedNames(ipcClients, displaynames);
            RunStep();
            return answered;
        }

        public override bool APIReadLogonData(IntPtr ipcClients)
        {
            bool answered = base.APIReadLogonData(ipcClients);
            RunStep();
            return answered;
        }
    }
}
