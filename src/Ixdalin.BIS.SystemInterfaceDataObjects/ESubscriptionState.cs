/*
 * Subscription state of a detector, as Detector.SubscriptionState gives it.
 */
namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public enum ESubscriptionState
    {
        esNotSubscribed,
        esAlreadySubscribed
    }
}
