using System;

namespace Bis.Core
{
    /// <summary>
    /// Formats trace lines and hands them to the handler of their level; a level without a
    /// handler is not written.
    /// </summary>
    public class BisLogger : IBISLogger
    {
        private static readonly BisLogger _Instance = new BisLogger();

        /// <summary>
        /// The process-wide logger.
        /// </summary>
        public static BisLogger Instance
        {
            get { return _Instance; }
        }

        public Action<string> TraceDebugHandler { get; set; }
        public Action<string> TraceNormalHandler { get; set; }
        public Action<string> TraceWarningHandler { get; set; }
        public Action<string> TraceErrorHandler { get; set; }

        public void WriteDebug(string format, params object[] args)
        {
            Write(TraceDebugHandler, format, args);
        }

        public void WriteNormal(string format, params object[] args)
        {
            Write(TraceNormalHandler, format, args);
        }

        public void WriteWarning(string format, params object[] args)
        {
            Write(TraceWarningHandler, format, args);
        }

        public void WriteError(string format, params object[] args)
        {
            Write(TraceErrorHandler, format, args);
        }

        /// <summary>
        /// Without args the text is taken as it is, so braces in it need no escaping.
        /// </summary>
        private static void Write(Action<string> handler, string format, object[] args)
        {
            if (handler != null)
            {
                handler(args == null || args.Length == 0 ? format : string.Format(format, args));
            }
        }
    }
}
