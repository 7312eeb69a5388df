/*
 * Runs the parts of BisClientProxy against SteppedStandIn: shutdown, logon and logoff, reconnect,
 * password change, entities, logon data, documents, tracing and timeouts. Each test checks both
 * what the proxy reports and what _StandIn keeps in Clients, Sessions, Users, Files and its other
 * collections. Setting _StandIn.Step lets a test start a second call from inside a call that is
 * still running, to show that the second one waits. Every proxy comes from NewProxy, which first
 * registers the user operator with password secret.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bis.Core;
using BisClientProxyImpl.Stubs;
using BisClientProxyInterfaces.Authentication;
using BisClientProxyInterfaces.LogonData;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using Xunit;

namespace BisClientProxyImpl.Tests
{
    /// <summary>
    /// Calls of the client proxy, run on the stand-in of the native client and its server.
    /// </summary>
    public class ClientProxyTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with its own users,
        /// sessions and Step.
        /// </summary>
        private readonly SteppedStandIn _StandIn = new SteppedStandIn();

        private BisClientProxy NewProxy()
        {
            // Only operator is known at first. Tests add newcomer later, so a refused logon by
            // newcomer succeeds on a later retry.
            _StandIn.Users["operator"] = "secret";
            return new BisClientProxy("server", new BisClientInterops(_StandIn));
        }

        [Fact]
        public void ShutdownUnregistersCallbacksAndDeletesTheClient()
        {
            BisClientProxy proxy = NewProxy();
            // Creating the proxy registers one client and at least one callback on _StandIn.
            Assert.Single(_StandIn.Clients);
            Assert.True(_StandIn.CallbackCount > 0);

            proxy.Shutdown();
            Assert.Empty(_StandIn.Clients);
            Assert.Equal(0, _StandIn.CallbackCount);

            // A second Shutdown must not throw, and logging on after shutdown returns null instead
            // of a result.
            proxy.Shutdown();
            Assert.Null(proxy.Authentication.SynchronLogon("server", "operator", "secret", 5));

            // A shutdown during a reconnect waits for it, so no session outlives the client.
            BisClientProxy reconnecting = NewProxy();
            // The newcomer logon is refused and retried every second. Adding the user after the
            // logon call lets a later retry succeed.
            reconnecting.Authentication.AutoReconnectPeriodSeconds = 1;
            reconnecting.Authentication.SynchronLogon("server", "newcomer", "pw", 5);
            _StandIn.Users["newcomer"] = "pw";
            var shutdown = new Task(reconnecting.Shutdown);
            // When SteppedStandIn calls Step, the shutdown starts on another task and gets up to 1
            // s. A shutdown that did not wait for the reconnect would finish first and leave a
            // session behind.
            _StandIn.Step = () => { shutdown.Start(); shutdown.Wait(1000); };
            Assert.True(shutdown.Wait(10000));
            // The short pause lets any late work of the reconnect end before the checks that
            // nothing is left.
            Thread.Sleep(200);
            Assert.Empty(_StandIn.Sessions);
            Assert.Empty(_StandIn.Clients);

            // A callback dropped without Dispose is unregistered when it is finalized.
            var interops = new BisClientInterops(_StandIn);
            // A client must exist before a callback can be set on these interops.
            interops.APICreateIpcClients("server");
            DropCallBack(interops);
            GC.Collect();
            // WaitForPendingFinalizers lets the finalizer of the dropped CallBackDelegate run
            // before the count is checked.
            GC.WaitForPendingFinalizers();
            Assert.Equal(0, _StandIn.CallbackCount);
        }

        /// <summary>
        /// NoInlining keeps the new CallBackDelegate out of the test's own frame, so nothing there
        /// keeps it reachable when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DropCallBack(BisClientInterops interops)
        {
            new CallBackDelegate(new Action(() => { }), interops.APISetOnIndicateBisConfigurationChangedCallback);
        }

        [Fact]
        public void LogonReportsConnectionStateAndLogoffEndsTheConnection()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                var states = new List<ConnectionState>();
                proxy.Authentication.SubscribeConnectionState(states.Add);

                // A wrong password reports INACTIVE once and opens no session.
                Assert.NotEqual(ELogonResult.RESULT_SUCCESS, proxy.Authentication.SynchronLogon("server", "operator", "wrong", 5).ELogonResult);
                Assert.Equal(new[] { ConnectionState.INACTIVE }, states);
                Assert.Empty(_StandIn.Sessions);

                Assert.Equal(ELogonResult.RESULT_SUCCESS, proxy.Authentication.SynchronLogon("server", "operator", "secret", 5).ELogonResult);
                Assert.Equal(ConnectionState.CONNECTED, states.Last());
                Assert.Single(_StandIn.Sessions);

                proxy.Authentication.Logoff();
                Assert.Empty(_StandIn.Sessions);

                proxy.Authentication.SynchronLogon("server", "operator", "secret", 5);
                proxy.Authentication.EmergencyLogoff();
                Assert.Empty(_StandIn.Sessions);
                // Over two logons, a logoff and an emergency logoff, the subscriber saw just three
                // states.
                Assert.Equal(new[] { ConnectionState.INACTIVE, ConnectionState.CONNECTED, ConnectionState.INACTIVE }, states);
            }
        }

        [Fact]
        public void ReconnectsAfterRefusedLogonAndServerDisconnectUnlessLogoffHandlerIsSet()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                // A BlockingCollection is used because the reconnect reports its states later.
                // TryTake can then wait for each one.
                var states = new BlockingCollection<ConnectionState>();
                ConnectionState state;
                proxy.Authentication.SubscribeConnectionState(states.Add);
                proxy.Authentication.AutoReconnectPeriodSeconds = 1;

                proxy.Authentication.SynchronLogon("server", "newcomer", "pw", 5);
                _StandIn.Users["newcomer"] = "pw";
                // The first logon is refused because newcomer is unknown. The retry after the user
                // is added brings CONNECTED.
                Assert.True(states.TryTake(out state, 5000) && state == ConnectionState.INACTIVE);
                Assert.True(states.TryTake(out state, 5000) && state == ConnectionState.CONNECTED);
                // The proxy stores the new state only after its subscriber has returned.
                Thread.Sleep(200);

                _StandIn.DisconnectServer();
                // A server disconnect first reports INACTIVE, then the automatic reconnect opens
                // exactly one new session.
                Assert.True(states.TryTake(out state, 5000) && state == ConnectionState.INACTIVE);
                Assert.True(states.TryTake(out state, 5000) && state == ConnectionState.CONNECTED);
                Assert.Single(_StandIn.Sessions);
                Thread.Sleep(200);

                bool loggedOff = false;
                // With a logoff handler set, a disconnect calls the handler instead of
                // reconnecting. No state arrives within 1.5 s, longer than the 1 s retry period,
                // and no session is left.
                proxy.Authentication.LogoffOnBISDisconnected(() => loggedOff = true);
                _StandIn.DisconnectServer();
                Assert.True(loggedOff);
                Assert.False(states.TryTake(out state, 1500));
                Assert.Empty(_StandIn.Sessions);
            }
        }

        [Fact]
        public void CheckUserAuthenticationOpensNoSession()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                Assert.Equal(ELogonResult.RESULT_SUCCESS, proxy.Authentication.CheckUserAuthentication("server", "operator", "secret", 5).ELogonResult);
                Assert.NotEqual(ELogonResult.RESULT_SUCCESS, proxy.Authentication.CheckUserAuthentication("server", "operator", "wrong", 5).ELogonResult);
                // Whether the check succeeds or fails, it never creates a session.
                Assert.Empty(_StandIn.Sessions);

                // A check while the proxy retries its logon leaves the retries going.
                proxy.Authentication.AutoReconnectPeriodSeconds = 1;
                proxy.Authentication.SynchronLogon("server", "newcomer", "pw", 5);
                proxy.Authentication.CheckUserAuthentication("server", "operator", "secret", 5);
                _StandIn.Users["newcomer"] = "pw";
                // The retries of the earlier refused logon still open a session once newcomer
                // exists.
                Assert.True(SpinWait.SpinUntil(() => _StandIn.Sessions.Count == 1, 5000));
            }
        }

        [Fact]
        public void ChangePasswordNeedsTheOldPassword()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                // With the wrong old password the change is refused, so "other" never becomes
                // valid.
                Assert.NotEqual(ELogonResult.RESULT_SUCCESS, proxy.Authentication.ChangePassword("server", "operator", "wrong", "other", 5).ELogonResult);
                Assert.Equal(ELogonResult.RESULT_SUCCESS, proxy.Authentication.ChangePassword("server", "operator", "secret", "renewed", 5).ELogonResult);

                // After the change, only "renewed" logs on. The old password and the refused one
                // both fail.
                Assert.NotEqual(ELogonResult.RESULT_SUCCESS, proxy.Authentication.SynchronLogon("server", "operator", "secret", 5).ELogonResult);
                Assert.NotEqual(ELogonResult.RESULT_SUCCESS, proxy.Authentication.SynchronLogon("server", "operator", "other", 5).ELogonResult);
                Assert.Equal(ELogonResult.RESULT_SUCCESS, proxy.Authentication.SynchronLogon("server", "operator", "renewed", 5).ELogonResult);
            }
        }

        [Fact]
        public void SessionIdIsTheTextBetweenTheBraces()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                proxy.Authentication.SynchronLogon("server", "operator", "secret", 5);
                string session = _StandIn.Sessions.Values.Single();

                // For example, a session value "{abc}x" has '}' at index 4, so Substring(1, 3)
                // gives "abc".
                Assert.Equal(session.Substring(1, session.IndexOf('}') - 1), proxy.Authentication.GetLoggedOnUserSessionId());
            }
        }

        [Fact]
        public void AddIpToIISAccessListIsConfirmedWithTheTransactionId()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                var confirmed = new BlockingCollection<uint>();
                uint transaction;
                proxy.Authentication.OnAddIpToIISAccessListConfirmedHandler = confirmed.Add;

                // The transaction id comes back unchanged through the confirm handler, and the
                // address is added to IisAccessList.
                proxy.Authentication.AddIpToIISAccessListAsync(42, "127.0.0.5");

                Assert.True(confirmed.TryTake(out transaction, 5000));
                Assert.Equal(42u, transaction);
                Assert.Equal(new[] { "127.0.0.5" }, _StandIn.IisAccessList);
            }
        }

        [Fact]
        public void ConfigurationChangeReachesTheServerStatusSubscriber()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                var statuses = new List<BisServerStatus>();
                proxy.Authentication.SubscribeBisServerStatus(statuses.Add);

                // The statuses are checked with a plain List right after the call, so the status
                // must arrive before ChangeConfiguration returns.
                _StandIn.ChangeConfiguration();

                Assert.Equal(new[] { BisServerStatus.BIS_CONFIGURATION_CHANGED }, statuses);
            }
        }

        [Fact]
        public void SubscribedDetectorsReportLineConditionChangesWithQualifiedName()
        {
            _StandIn.Detectors.Add(new Detector { FullName = "Site.Door1", EntityIdentifier = new EntityIdentifier { Device = 1, Group = 2, Detector = 3, Sensor = 4 }, OpcCurrentValue = "open" });
            _StandIn.Detectors.Add(new Detector { FullName = "Site.Door2", EntityIdentifier = new EntityIdentifier { Device = 1, Group = 2, Detector = 4, Sensor = 1 } });
            _StandIn.Detectors.Add(new Detector { FullName = "Site.Smoke", EntityIdentifier = new EntityIdentifier { Device = 2, Group = 1, Detector = 1, Sensor = 1 } });
            using (BisClientProxy proxy = NewProxy())
            {
                var received = new List<LineConditionChangeNotification>();
                // "Unknown" has no detector and is dropped. The rest come back in request order,
                // Door2 before Door1.
                Detector[] detectors = proxy.Entities.SubscribeDetectorQualifiedNames((notifications, infoCode) => received.AddRange(notifications),
                                                                                      new[] { "Site.Door2", "Unknown", "Site.Door1" });
                Assert.Equal(new[] { "Site.Door2", "Site.Door1" }, detectors.Select(d => d.FullName));
                Assert.All(detectors, d => Assert.Equal(ESubscriptionState.esNotSubscribed, d.SubscriptionState));
                // Subscribing Door1 again reports esAlreadySubscribed instead of subscribing it
                // twice.
                Assert.Equal(ESubscriptionState.esAlreadySubscribed,
                             proxy.Entities.SubscribeDetectorQualifiedNames((notifications, infoCode) => received.AddRange(notifications), new[] { "Site.Door1" })
                                  .Single().SubscriptionState);

                // Smoke is not subscribed, so only Door1 yields a notification. It carries the
                // entity parts, condition 5, the stored OPC value and the qualified name.
                _StandIn.SetLineCondition(5, "Site.Door1", "Site.Smoke");

                LineConditionChangeNotification notification = Assert.Single(received);
                Assert.Equal(new EntityIdentifier { Device = 1, Group = 2, Detector = 3, Sensor = 4 }, new EntityIdentifier(notification));
                Assert.Equal(5u, notification.NewLineCondition);
                Assert.Equal("open", notification.OpcCurrentValue);
                Assert.Equal("Site.Door1", notification.QualifiedName);

                // A second subscription waits until the first has received its detectors.
                var second = new Task<Detector[]>(() => proxy.Entities.SubscribeDetectorQualifiedNames((notifications, infoCode) => { }, new[] { "Site.Smoke" }));
                // Step starts the second subscription while the first is still running and gives
                // it 200 ms. Each call must still get its own detector.
                _StandIn.Step = () => { second.Start(); Thread.Sleep(200); };
                Assert.Equal("Site.Door2", proxy.Entities.SubscribeDetectorQualifiedNames((notifications, infoCode) => { }, new[] { "Site.Door2" }).Single().FullName);
                Assert.Equal("Site.Smoke", second.Result.Single().FullName);
            }
        }

        [Fact]
        public void LogonDataHoldsPermissionAndDivisionsWithTheirColours()
        {
            _StandIn.PermissionName = "Operators";
            _StandIn.PermissionId = "P7";
            _StandIn.Divisions.Add(new Division { Name = "North", Identifier = "D1", InternalIdentifier = 11, Color = Color.FromArgb(10, 20, 30) });
            _StandIn.Divisions.Add(new Division { Name = "Common", Identifier = "D0", InternalIdentifier = 1, IsCommonDivision = true, Color = Color.FromArgb(200, 0, 100) });
            using (BisClientProxy proxy = NewProxy())
            {
                LogonData data = proxy.LogonData.ReadLogonData();
                Assert.Equal("Operators", data.PermissionName);
                Assert.Equal("P7", data.PermissionId);
                // Divisions keep the order set on _StandIn, with every field and colour carried
                // over. Color equality compares the ARGB values and how the colour was made, and
                // FromArgb builds both sides the same way.
                Assert.Equal(new[] { "North", "Common" }, data.Divisions.Select(d => d.Name));
                Assert.Equal(new[] { "D1", "D0" }, data.Divisions.Select(d => d.Identifier));
                Assert.Equal(new[] { 11u, 1u }, data.Divisions.Select(d => d.InternalIdentifier));
                Assert.Equal(new[] { false, true }, data.Divisions.Select(d => d.IsCommonDivision));
                Assert.Equal(new[] { Color.FromArgb(10, 20, 30), Color.FromArgb(200, 0, 100) }, data.Divisions.Select(d => d.Color));

                // A second read waits until the first has its data.
                var second = new Task<LogonData>(proxy.LogonData.ReadLogonData);
                // As with the subscription above, the second read starts inside the first, and
                // both must see both divisions.
                _StandIn.Step = () => { second.Start(); Thread.Sleep(200); };
                Assert.Equal(2, proxy.LogonData.ReadLogonData().Divisions.Length);
                Assert.Equal(2, second.Result.Divisions.Length);

                _StandIn.Divisions.Clear();
                // After the divisions are cleared, a new read returns an empty array, not null, so
                // the earlier data is not reused.
                Assert.Empty(proxy.LogonData.ReadLogonData().Divisions);
            }
        }

        [Fact]
        public void SavedFileIsKeptUnderTheEntityIdAndConfirmed()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                var confirmed = new BlockingCollection<uint>();
                uint transaction;
                proxy.Documents.OnSaveFileConfirmedHandler = confirmed.Add;

                // Transaction 7 is confirmed, and the name and bytes are kept as a tuple under
                // entity id 1234.
                proxy.Documents.SaveFileAsync(7, "plan.bmp", new byte[] { 1, 2, 3 }, 1234);

                Assert.True(confirmed.TryTake(out transaction, 5000));
                Assert.Equal(7u, transaction);
                Assert.Equal("plan.bmp", _StandIn.Files[1234].Item1);
                Assert.Equal(new byte[] { 1, 2, 3 }, _StandIn.Files[1234].Item2);
            }
        }

        [Fact]
        public void TraceReachesTheNativeLogUntilItIsClosed()
        {
            // A Guid makes the base name unique. The log is then read from that name plus ".log".
            string name = Path.Combine(Path.GetTempPath(), "BisClientProxyTrace-" + System.Guid.NewGuid());
            BisClientInterops.InitDebugging(name);
            // The format arguments are filled in behind a WARNING level, giving "WARNING | server
            // | level 3".
            BisLogger.Instance.WriteWarning("{0} | level {1}", "server", 3);
            // AddArg chains from null to build the argument text, "Id=7, IP=x".
            AlarmMessagesTracer.Instance.WriteRemoteAMCallback("provider", "consumer", "AM", "Proxy", "Accepted", AlarmMessagesTracer.AddArg(AlarmMessagesTracer.AddArg(null, "Id", 7), "IP", "x"));
            BisClientInterops.CloseDebugging();
            // Written after CloseDebugging, so this line must not reach the log.
            BisLogger.Instance.WriteError("after close");

            string[] lines = File.ReadAllLines(name + ".log");
            File.Delete(name + ".log");
            Assert.Contains("WARNING | server | level 3", lines);
            Assert.Contains("AM CALLBACK | provider | consumer | AM | Proxy | Accepted | Id=7, IP=x", lines);
            Assert.DoesNotContain(lines, line => line.Contains("after close"));
        }

        [Fact]
        public void WaitWithoutAnswerTimesOutThroughTheRegisteredLogger()
        {
            var errors = new List<string>();
            // BisLogger.Instance is shared, so the finally block removes the handler again for
            // later tests.
            BisLogger.Instance.TraceErrorHandler = errors.Add;
            try
            {
                using (NewProxy())
                {
                    var waiting = new AsynchronObject<string> { TimeOut = 50, Description = "probe" };
                    // Nothing ever sets a result, so after 50 ms WaitForResult returns null. The
                    // error it logs names both the timeout and the Description.
                    Assert.Null(waiting.WaitForResult());
                }
            }
            finally
            {
                BisLogger.Instance.TraceErrorHandler = null;
            }
            Assert.Contains(errors, line => line.Contains("Timeout (50 ms)") && line.Contains("probe"));
        }
    }
}
