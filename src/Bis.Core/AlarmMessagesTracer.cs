using System;

namespace Bis.Core
{
    /// <summary>
    /// Hands remote alarm message processing and callback traces to their handlers; a trace
    /// without a handler is not written.
    /// </summary>
    public class AlarmMessagesTracer
    {
        private static readonly AlarmMessagesTracer _Instance = new AlarmMessagesTracer();

        /// <summary>
        /// The process-wide tracer.
        /// </summary>
        public static AlarmMessagesTracer Instance
        {
            get { return _Instance; }
        }

        public Action<string, string, string, string, string, string> WriteRemoteAMProcesingHandler { get; set; }
        public Action<string, string, string, string, string, string> WriteRemoteAMCallbackHandler { get; set; }

        public void WriteRemoteAMProcessing(string consumerBIS, string providerBIS, string moduleAbbr, string className, string method, string parameters)
        {
            var handler = WriteRemoteAMProcesingHandler;
            if (handler != null)
            {
                handler(consumerBIS, providerBIS, moduleAbbr, className, method, parameters);
            }
        }

        public void WriteRemoteAMCallback(string providerBIS, string consumerBIS, string moduleAbbr, string className, string method, string parameters)
        {
            var handler = WriteRemoteAMCallbackHandler;
            if (handler != null)
            {
                handler(providerBIS, consumerBIS, moduleAbbr, className, method, parameters);
            }
        }

        /// <summary>
        /// Appends one name=value pair to args; null args holds no pair yet.
        /// </summary>
        public static string AddArg(string args, string name, object value)
        {
            string pair = name + "=" + value;
            return args == null ? pair : args + ", " + pair;
        }
    }
}
