namespace Bis.Core
{
    /// <summary>
    /// Logger resolved through the service locator.
    /// </summary>
    public interface IBISLogger
    {
        /// <summary>
        /// Writes an error line, formatted from format and args.
        /// </summary>
        void WriteError(string format, params object[] args);
    }
}
