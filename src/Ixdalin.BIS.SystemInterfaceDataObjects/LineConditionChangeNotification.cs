/*
 * One entry of the array an OnLineConditionChangesDelegate receives. It implements
 * IEntityIdentifier, so new EntityIdentifier(notification) gives an address that compares equal to
 * a Detector's EntityIdentifier.
 */
namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    /// <summary>
    /// New line condition of one detector.
    /// </summary>
    public class LineConditionChangeNotification : IEntityIdentifier
    {
        public uint Device { get; set; }

        public uint Group { get; set; }

        public uint Detector { get; set; }

        public uint Sensor { get; set; }

        public uint NewLineCondition { get; set; }

        public string OpcCurrentValue { get; set; }

        public string QualifiedName { get; set; }
    }
}
