/*
 * A detector as the entity queries return it, adding type, line condition, OPC value and
 * subscription state to the address and name it inherits from Entity.
 */
namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public class Detector : Entity
    {
        public string DetectorTypeId { get; set; }

        public string DetectorTypeName { get; set; }

        public string ShortInfo { get; set; }

        public uint LineCondition { get; set; }

        public string OpcCurrentValue { get; set; }

        public ESubscriptionState SubscriptionState { get; set; }
    }
}
