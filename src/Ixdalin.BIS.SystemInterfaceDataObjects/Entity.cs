/*
 * Base class holding an entity's four-part address and full name; Detector derives from it.
 */
namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public class Entity
    {
        public EntityIdentifier EntityIdentifier { get; set; }

        public string FullName { get; set; }
    }
}
