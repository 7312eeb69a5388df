/*
 * Entity queries and commands of the client proxy, answered either as typed objects such as
 * LocationDetails and Detector or as XML text. Line condition changes arrive through the
 * OnLineConditionChangesDelegate passed to SubscribeDetectorQualifiedNames, which also returns the
 * detectors it found. The OPC current value calls take a logged-on user's session id, of the kind
 * GetLoggedOnUserSessionId returns, together with an address. Commands go either to Detector
 * objects or to address ids.
 */
using Ixdalin.BIS.CommonRequirementsInterfaces;
using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace BisClientProxyInterfaces.Entities
{
    /// <summary>
    /// Locations, detectors, their states, OPC current values and commands.
    /// </summary>
    public interface IEntitiesProxy
    {
        LocationDetails[] GetLocationDetails(string[] divisions, string authorization);

        Detector[] SubscribeDetectorQualifiedNames(OnLineConditionChangesDelegate notificationsHandler, string[] displaynames);

        bool IsMultiBisFeatureLicensed();

        Detector[] GetDetectorsByLinks(string[] links, string authorization);

        Detector[] GetDetectorsByAddresses(string[] addresses);

        string GetAllDetectorTypesAsXml();

        string GetAllStateListAsXml();

        string GetAllStatesAsXml();

        SubscribeResult SubscribeOpcCurrentValues(string loggedOnUserSessionId, string address);

        string ReadOpcCurrentValue(string loggedOnUserSessionId, string address);

        bool UnsubscribeOpcCurrentValues(string loggedOnUserSessionId, string address);

        bool ExecuteCommand(Detector[] detectors, ICommandValue command);

        bool ExecuteCommandForAddressIds(string[] addressIds, ICommandValue command);

        string GetCommandsXMLForAddressIds(string[] addressIds);
    }
}
