using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace Ixdalin.BIS.CommonRequirementsInterfaces
{
    /// <summary>
    /// Receives the line condition changes of subscribed detectors.
    /// </summary>
    public delegate void OnLineConditionChangesDelegate(LineConditionChangeNotification[] notifications, int infoCode);
}
