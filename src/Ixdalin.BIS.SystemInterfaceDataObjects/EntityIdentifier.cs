/*
 * Equals goes through CompareTo, and GetHashCode combines the same four parts, so equal addresses
 * hash alike and can serve as set or dictionary keys. The parts are settable, so an identifier
 * must not change while it is such a key, or lookups stop finding it.
 */
using System;

namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    /// <summary>
    /// Address of an entity, equal to any other of the same four parts and ordered by device,
    /// group, detector and sensor. All parts zero is the null identifier.
    /// </summary>
    public class EntityIdentifier : IEntityIdentifier, IComparable<EntityIdentifier>
    {
        public uint Device { get; set; }

        public uint Group { get; set; }

        public uint Detector { get; set; }

        public uint Sensor { get; set; }

        public EntityIdentifier()
        {
        }

        /// <summary>
        /// Copies the four parts from any IEntityIdentifier, such as a
        /// LineConditionChangeNotification. A null argument throws NullReferenceException.
        /// </summary>
        public EntityIdentifier(IEntityIdentifier identifier)
        {
            Device = identifier.Device;
            Group = identifier.Group;
            Detector = identifier.Detector;
            Sensor = identifier.Sensor;
        }

        /// <summary>
        /// Later parts only break ties. For example, (1,1,2,1) against (1,1,1,9) is decided at
        /// detector, where 2 is over 1, so the result is positive. A null other counts as smaller.
        /// </summary>
        public int CompareTo(EntityIdentifier other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = Device.CompareTo(other.Device);
            if (result == 0)
            {
                result = Group.CompareTo(other.Group);
            }
            if (result == 0)
            {
                result = Detector.CompareTo(other.Detector);
            }
            if (result == 0)
            {
                result = Sensor.CompareTo(other.Sensor);
            }
            return result;
        }

        /// <summary>
        /// A null or non-EntityIdentifier obj makes the as cast give null, which CompareTo answers
        /// with 1, so Equals returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return CompareTo(obj as EntityIdentifier) == 0;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine is seeded per process, so these hashes are not stable across runs.
            return HashCode.Combine(Device, Group, Detector, Sensor);
        }
    }
}
