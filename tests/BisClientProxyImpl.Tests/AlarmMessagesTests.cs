/*
 * Drives alarm processing through a BisClientProxy whose BisClientInterops wraps _StandIn. Each
 * test raises alarms on _StandIn, calls the operations of proxy.AlarmMessages and reads the
 * callbacks back as text lines from a Callbacks recorder. Next takes lines strictly in arrival
 * order, while WaitFor skips ahead to one expected line. Each proxy is subscribed as it is
 * created, so alarms raised afterwards reach its recorder.
 */
using System;
using System.Collections.Concurrent;
using BisClientProxyImpl.Stubs;
using Ixdalin.BIS.AlarmMessageProcessingNet;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using Xunit;

namespace BisClientProxyImpl.Tests
{
    /// <summary>
    /// Alarm message processing of the client proxy, run on the stand-in of the native client and its server.
    /// </summary>
    public class AlarmMessagesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so tests never share the alarms
        /// held by _StandIn.
        /// </summary>
        private readonly NativeClientStandIn _StandIn = new NativeClientStandIn();

        /// <summary>
        /// Records what the proxy tells the client, one line an event.
        /// </summary>
        private sealed class Callbacks : IAlarmMessageCallbacks
        {
            /// <summary>
            /// The default BlockingCollection is backed by a ConcurrentQueue, so Next returns lines
            /// in the order the callbacks added them. The test thread can also wait for them with a
            /// timeout.
            /// </summary>
            private readonly BlockingCollection<string> _Events = new BlockingCollection<string>();

            public void OnAlarmMessageStateChanged(EAlarmMessageState oldState, EAlarmMessageState newState, AlarmMessage message, DateTime timeChanged, string user, string authorizationGroup)
            {
                // The state name loses its enum prefix. For example, alarm 1 moved to
                // EALARM_MESSAGE_STATE_TO_WORKFLOW with group "Guards" gives "1 TO_WORKFLOW
                // Guards". An empty or null group leaves a trailing space, as in "1 NEW ".
                _Events.Add(message.Identifier + " " + newState.ToString().Replace("EALARM_MESSAGE_STATE_", "") + " " + authorizationGroup);
            }

            public void OnAlarmMessageAcceptConfirmed(uint identifier, bool accepted)
            {
                // bool.ToString gives "True" or "False", so alarm 1 confirmed gives "1 accept
                // True".
                _Events.Add(identifier + " accept " + accepted);
            }

            public void OnAlarmMessageError(int errorCode)
            {
                _Events.Add("error " + errorCode);
            }

            public void OnAlarmMessagesDeleteConfirmed(uint transactionId, string identifiersNotDeleted)
            {
                // For example, transaction 77 with alarm 8 left undeleted gives "77 not deleted:
                // 8".
                _Events.Add(transactionId + " not deleted: " + identifiersNotDeleted);
            }

            public string Next(int timeout = 5000)
            {
                string line;
                // Returns null when no line comes within timeout milliseconds. Tests pass 300 to
                // check that nothing more arrives.
                return _Events.TryTake(out line, timeout) ? line : null;
            }

            /// <summary>
            /// Skips the events before line; fails when it does not come.
            /// </summary>
            public void WaitFor(string line)
            {
                // Every skipped line is lost. Each Next waits up to 5 s, and a null then fails the
                // test through Assert.NotNull.
                string next;
                do
                {
                    next = Next();
                    Assert.NotNull(next);
                }
                while (next != line);
            }
        }

        private BisClientProxy NewSubscribedProxy(Callbacks callbacks)
        {
            // Every proxy a test creates shares the same _StandIn, so two proxies see the same
            // alarms.
            var proxy = new BisClientProxy("server", new BisClientInterops(_StandIn));
            proxy.AlarmMessages.SubscribeAlarmMessages(callbacks);
            return proxy;
        }

        [Fact]
        public void AlarmsAreAcceptedProcessedDeletedAndUnsubscribed()
        {
            var callbacks = new Callbacks();
            using (BisClientProxy proxy = NewSubscribedProxy(callbacks))
            {
                IAlarmMessageProcessing alarms = proxy.AlarmMessages;
                _StandIn.RaiseAlarm(1);
                _StandIn.RaiseAlarm(2);
                // Both raised alarms arrive as NEW, in the order they were raised.
                Assert.Equal("1 NEW ", callbacks.Next());
                Assert.Equal("2 NEW ", callbacks.Next());

                alarms.AcceptAlarmMessageAsync(1, "127.0.0.1");
                // Accepting gives the state change first, then the accept confirmation.
                Assert.Equal("1 ACCEPTED ", callbacks.Next());
                Assert.Equal("1 accept True", callbacks.Next());
                // A second accept of an alarm that is already accepted is only refused; no state
                // line comes.
                alarms.AcceptAlarmMessageAsync(1, "127.0.0.1");
                Assert.Equal("1 accept False", callbacks.Next());
                alarms.SetAlarmMessageToWorkflow(new AlarmMessage { Identifier = 1 }, "Guards");
                Assert.Equal("1 TO_WORKFLOW Guards", callbacks.Next());

                alarms.AcceptAlarmMessageAsync(2, "127.0.0.1");
                Assert.Equal("2 ACCEPTED ", callbacks.Next());
                Assert.Equal("2 accept True", callbacks.Next());
                // Freeing puts alarm 2 back to NEW, so the same client can accept it again.
                alarms.FreeAlarmMessage(2);
                Assert.Equal("2 NEW ", callbacks.Next());
                alarms.AcceptAlarmMessageAsync(2, "127.0.0.1");
                Assert.Equal("2 ACCEPTED ", callbacks.Next());
                Assert.Equal("2 accept True", callbacks.Next());
                alarms.DeleteAcceptedAlarmMessage(new AlarmMessage { Identifier = 2 });
                Assert.Equal("2 DELETED ", callbacks.Next());

                _StandIn.RaiseAlarm(3);
                Assert.Equal("3 NEW ", callbacks.Next());
                // Alarm 8 was never raised, so it shows up in the confirmation for transaction 77
                // as not deleted.
                alarms.DeleteAlarmMessagesAsync(new uint[] { 3, 8 }, 77);
                Assert.Equal("3 DELETED ", callbacks.Next());
                Assert.Equal("77 not deleted: 8", callbacks.Next());

                alarms.UnsubscribeAlarmMessages();
                _StandIn.RaiseAlarm(4);
                // Once unsubscribed, a new alarm brings no line within 300 ms.
                Assert.Null(callbacks.Next(300));
            }
        }

        [Fact]
        public void OnlyAlarmsThisClientStillHoldsAcceptedCanBeProcessed()
        {
            var callbacks = new Callbacks();
            using (BisClientProxy proxy = NewSubscribedProxy(callbacks))
            using (BisClientProxy other = NewSubscribedProxy(new Callbacks()))
            {
                IAlarmMessageProcessing alarms = proxy.AlarmMessages;
                _StandIn.RaiseAlarm(1);
                _StandIn.RaiseAlarm(2);
                alarms.AcceptAlarmMessageAsync(2, "127.0.0.1");
                callbacks.WaitFor("2 accept True");
                // Alarm 9 was never raised, so its accept is refused.
                alarms.AcceptAlarmMessageAsync(9, "127.0.0.1");
                callbacks.WaitFor("9 accept False");
                other.AlarmMessages.DeleteAlarmMessagesAsync(new uint[] { 2 }, 5);
                // Waiting for the DELETED line makes sure the proxy has seen the other client's
                // delete before the loop runs.
                callbacks.WaitFor("2 DELETED ");

                // Alarm 1 was never accepted, alarm 9 was refused, and alarm 2 was deleted by the
                // other proxy. Each processing call must throw for all three.
                foreach (uint identifier in new uint[] { 1, 9, 2 })
                {
                    Assert.Throws<InvalidOperationException>(() => alarms.DeleteAcceptedAlarmMessage(new AlarmMessage { Identifier = identifier }));
                    Assert.Throws<InvalidOperationException>(() => alarms.FreeAlarmMessage(identifier));
                    Assert.Throws<InvalidOperationException>(() => alarms.SetAlarmMessageToWorkflow(new AlarmMessage { Identifier = identifier }, "Guards"));
                }
                // Alarm 1 is still NEW on _StandIn, so the calls that threw left it unchanged.
                Assert.Equal(EAlarmMessageState.EALARM_MESSAGE_STATE_NEW, _StandIn.Alarms[1]);
                Assert.Null(callbacks.Next(300));
            }
        }

        [Fact]
        public void ServerDisconnectDropsAcceptedAlarmsAndCallbacks()
        {
            var callbacks = new Callbacks();
            using (BisClientProxy proxy = NewSubscribedProxy(callbacks))
            {
                _StandIn.RaiseAlarm(1);
                proxy.AlarmMessages.AcceptAlarmMessageAsync(1, "127.0.0.1");
                callbacks.WaitFor("1 accept True");

                // After the disconnect the proxy no longer holds alarm 1 as accepted, and alarms
                // raised later reach no callback.
                _StandIn.DisconnectServer();
                Assert.Throws<InvalidOperationException>(() => proxy.AlarmMessages.FreeAlarmMessage(1));
                _StandIn.RaiseAlarm(2);
                Assert.Null(callbacks.Next(300));
            }
        }
    }
}
