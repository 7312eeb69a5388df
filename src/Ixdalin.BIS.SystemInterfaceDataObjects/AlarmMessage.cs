using System.Runtime.InteropServices;

namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    /// <summary>
    /// An alarm message; its layout is the one the native calls take.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AlarmMessage
    {
        public uint Identifier { get; set; }
    }
}
