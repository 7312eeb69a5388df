using System;
using System.Drawing;
using BisClientProxyImpl;
using BisClientProxyImpl.Stubs;
using BisClientProxyInterfaces.LogonData;
using Ixdalin.BIS.SystemInterfaceDataObjects;

namespace Example
{
    /// <summary>
    /// Logs on to the stand-in server, follows three detectors, reads the logon data and shuts down.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var standIn = new NativeClientStandIn { PermissionName = "Operators", PermissionId = "P1" };
            standIn.Users["operator"] = "secret";
            standIn.Detectors.Add(new Detector { FullName = "Hall.Door", EntityIdentifier = new EntityIdentifier { Device = 1, Group = 1, Detector = 1, Sensor = 1 }, DetectorTypeName = "Door contact", OpcCurrentValue = "closed" });
            standIn.Detectors.Add(new Detector { FullName = "Hall.Smoke", EntityIdentifier = new EntityIdentifier { Device = 1, Group = 1, Detector = 2, Sensor = 1 }, DetectorTypeName = "Smoke detector", OpcCurrentValue = "0" });
            standIn.Detectors.Add(new Detector { FullName = "Office.Motion", EntityIdentifier = new EntityIdentifier { Device = 2, Group = 1, Detector = 1, Sensor = 1 }, DetectorTypeName = "Motion detector", OpcCurrentValue = "idle" });
            standIn.Divisions.Add(new Division { Name = "North", Identifier = "D1", InternalIdentifier = 1, Color = Color.FromArgb(0, 128, 255) });
            standIn.Divisions.Add(new Division { Name = "Common", Identifier = "D0", InternalIdentifier = 0, IsCommonDivision = true, Color = Color.FromArgb(128, 128, 128) });

            var proxy = new BisClientProxy("stand-in server", new BisClientInterops(standIn));
            proxy.Authentication.SubscribeConnectionState(state => Console.WriteLine("Connection: " + state));
            Console.WriteLine("Logon: " + proxy.Authentication.SynchronLogon("stand-in server", "operator", "secret", 10).ELogonResult);

            Detector[] detectors = proxy.Entities.SubscribeDetectorQualifiedNames((notifications, infoCode) =>
            {
                foreach (LineConditionChangeNotification n in notifications)
                {
                    Console.WriteLine("Changed: {0} ({1}.{2}.{3}.{4}) line condition {5}, OPC value {6}",
                                      n.QualifiedName, n.Device, n.Group, n.Detector, n.Sensor, n.NewLineCondition, n.OpcCurrentValue);
                }
            }, new[] { "Hall.Door", "Hall.Smoke", "Office.Motion" });
            foreach (Detector d in detectors)
            {
                Console.WriteLine("Detector: {0} ({1}), line condition {2}, {3}", d.FullName, d.DetectorTypeName, d.LineCondition, d.SubscriptionState);
            }

            standIn.SetLineCondition(3, "Hall.Smoke");

            LogonData logonData = proxy.LogonData.ReadLogonData();
            Console.WriteLine("Permission: {0} ({1})", logonData.PermissionName, logonData.PermissionId);
            foreach (Division division in logonData.Divisions)
            {
                // Prints the colour as six hex digits. North's FromArgb(0, 128, 255) gives
                // #0080FF, and Common's gives #808080 followed by ", common".
                Console.WriteLine("Division: {0} ({1}), colour #{2:X2}{3:X2}{4:X2}{5}", division.Name, division.Identifier,
                                  division.Color.R, division.Color.G, division.Color.B, division.IsCommonDivision ? ", common" : "");
            }

            // Logs off before Shutdown, while the native client is still there to end the session.
            proxy.Authentication.Logoff();
            proxy.Shutdown();
            Console.WriteLine("Shut down");
        }
    }
}
