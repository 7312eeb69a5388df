/*
 * Drives each entity call of BisClientProxy against a NativeClientStandIn that holds two
 * detectors, then checks the results against the collections that _StandIn exposes. Every test
 * builds a fresh proxy through NewProxy inside a using block. Each one starts from the detectors
 * added in the constructor, plus its own locations, links, state descriptions or command lists.
 * The OPC tests read _StandIn.OpcSubscriptions to see which session and identifier pairs the proxy
 * left subscribed, including after disconnects and after expiry. Address ids are dotted
 * four-number strings in the order Device.Group.Detector.Sensor of an identifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BisClientProxyImpl.Stubs;
using BisClientProxyInterfaces;
using Ixdalin.BIS.CommonRequirementsInterfaces;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using Xunit;

namespace BisClientProxyImpl.Tests
{
    /// <summary>
    /// Entity calls of the client proxy, run on the stand-in of the native client and its server.
    /// </summary>
    public class EntitiesTests
    {
        private readonly NativeClientStandIn _StandIn = new NativeClientStandIn();
        /// <summary>
        /// The two detectors differ in every field the tests check. _Door has an OPC value and
        /// leaves LineCondition at its default, which the states XML reports as 0, while _Smoke has
        /// line condition 5.
        /// </summary>
        private readonly Detector _Door = new Detector { FullName = "Site.Door", DetectorTypeId = "DOOR", DetectorTypeName = "Door contact", OpcCurrentValue = "open",
                                                         EntityIdentifier = new EntityIdentifier { Device = 1, Group = 2, Detector = 3, Sensor = 4 } };
        private readonly Detector _Smoke = new Detector { FullName = "Site.Smoke", DetectorTypeId = "SMOKE", DetectorTypeName = "Smoke detector", LineCondition = 5,
                                                          EntityIdentifier = new EntityIdentifier { Device = 2, Group = 1, Detector = 1, Sensor = 1 } };

        /// <summary>
        /// Carries only the XML that the command tests pass in and later find recorded in
        /// _StandIn.ExecutedCommands.
        /// </summary>
        private sealed class CommandValue : ICommandValue
        {
            public string CommandXml { get; set; }
        }

        public EntitiesTests()
        {
            // Door is added before smoke, and that is the order the types and states XML checks
            // expect back.
            _StandIn.Detectors.Add(_Door);
            _StandIn.Detectors.Add(_Smoke);
        }

        /// <summary>
        /// The default of 60000 keeps expiry out of the way, while the expiry test passes 200 so
        /// that an unread subscription goes within its polling window.
        /// </summary>
        private BisClientProxy NewProxy(double expiryDuration = 60000)
        {
            return new BisClientProxy("server", new BisClientInterops(_StandIn), expiryDuration);
        }

        [Fact]
        public void LocationDetailsAreThoseOfTheGivenDivisions()
        {
            _StandIn.Locations.Add(new LocationDetails { Name = "Lobby", Division = "D1" });
            _StandIn.Locations.Add(new LocationDetails { Name = "Roof", Division = "D2" });
            _StandIn.Locations.Add(new LocationDetails { Name = "Gate", Division = "D1" });
            using (BisClientProxy proxy = NewProxy())
            {
                // Only the D1 locations come back, in the order they were added, so Roof in D2 is
                // left out.
                Assert.Equal(new[] { "Lobby", "Gate" }, proxy.Entities.GetLocationDetails(new[] { "D1" }, "auth").Select(l => l.Name));
            }
        }

        [Fact]
        public void DetectorsAreReadByLinksAndByAddresses()
        {
            _StandIn.Links["L1"] = new List<string> { "Site.Smoke", "Site.Door" };
            using (BisClientProxy proxy = NewProxy())
            {
                // L2 has no entry in Links and adds nothing, and the result follows the order of
                // the link's list, smoke before door, not the order the detectors were added.
                Assert.Equal(new[] { "Site.Smoke", "Site.Door" }, proxy.Entities.GetDetectorsByLinks(new[] { "L1", "L2" }, "auth").Select(d => d.FullName));

                // Unknown is skipped rather than giving a null entry, and the results keep the
                // order of the requested addresses.
                Detector[] detectors = proxy.Entities.GetDetectorsByAddresses(new[] { "Site.Smoke", "Unknown", "Site.Door" });
                Assert.Equal(new[] { "Site.Smoke", "Site.Door" }, detectors.Select(d => d.FullName));
                Assert.Equal(new[] { _Smoke.EntityIdentifier, _Door.EntityIdentifier }, detectors.Select(d => d.EntityIdentifier));
                Assert.Equal(new[] { "SMOKE", "DOOR" }, detectors.Select(d => d.DetectorTypeId));
                // When nothing resolves the result is an empty array, not null.
                Assert.Empty(proxy.Entities.GetDetectorsByAddresses(new[] { "Unknown" }));
            }
        }

        [Fact]
        public void DetectorTypesStateListAndStatesComeAsXml()
        {
            // Descriptions are keyed by line condition, and 0 and 5 are the conditions of the two
            // detectors.
            _StandIn.StateDescriptions[0] = "Normal";
            _StandIn.StateDescriptions[5] = "Alarm";
            using (BisClientProxy proxy = NewProxy())
            {
                Assert.Equal(new[] { "DOOR:Door contact", "SMOKE:Smoke detector" },
                             XElement.Parse(proxy.Entities.GetAllDetectorTypesAsXml()).Elements().Select(e => e.Attribute("Id").Value + ":" + e.Attribute("Name").Value));
                Assert.Equal(new[] { "0:Normal", "5:Alarm" },
                             XElement.Parse(proxy.Entities.GetAllStateListAsXml()).Elements().Select(e => e.Attribute("LineCondition").Value + ":" + e.Attribute("Name").Value));
                // Each detector is listed by its address with its current line condition.
                Assert.Equal(new[] { "Site.Door:0", "Site.Smoke:5" },
                             XElement.Parse(proxy.Entities.GetAllStatesAsXml()).Elements().Select(e => e.Attribute("Address").Value + ":" + e.Attribute("LineCondition").Value));
            }
        }

        [Fact]
        public void OpcCurrentValuesAreSubscribedReadAndUnsubscribed()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                Assert.Equal(SubscribeResult.esSuccess, proxy.Entities.SubscribeOpcCurrentValues("S1", "Site.Door"));
                // The read for S2, which never subscribed, still returns the value and leaves a
                // second subscription behind, which the count of 2 checks.
                Assert.Equal("open", proxy.Entities.ReadOpcCurrentValue("S1", "Site.Door"));
                Assert.Equal("open", proxy.Entities.ReadOpcCurrentValue("S2", "Site.Door"));
                Assert.Equal(2, _StandIn.OpcSubscriptions.Count);

                Assert.True(proxy.Entities.UnsubscribeOpcCurrentValues("S1", "Site.Door"));
                Assert.True(proxy.Entities.UnsubscribeOpcCurrentValues("S2", "Site.Door"));
                Assert.Empty(_StandIn.OpcSubscriptions);
                // A repeated unsubscribe of the same pair returns false because nothing is left to
                // remove.
                Assert.False(proxy.Entities.UnsubscribeOpcCurrentValues("S2", "Site.Door"));
            }
        }

        [Fact]
        public void SessionAndServerDisconnectsDropOpcSubscriptions()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                proxy.Entities.SubscribeOpcCurrentValues("S1", "Site.Door");
                proxy.Entities.SubscribeOpcCurrentValues("S2", "Site.Door");

                // After S1's session is dropped, a later read of S1 is expected to succeed and to
                // leave the S1 subscription for the door's identifier in place.
                _StandIn.DisconnectSession("S1");
                Assert.Equal("open", proxy.Entities.ReadOpcCurrentValue("S1", "Site.Door"));
                Assert.Contains(Tuple.Create("S1", _Door.EntityIdentifier), _StandIn.OpcSubscriptions);

                // After the server disconnect neither session has anything left to unsubscribe, so
                // both calls return false.
                _StandIn.DisconnectServer();
                Assert.False(proxy.Entities.UnsubscribeOpcCurrentValues("S1", "Site.Door"));
                Assert.False(proxy.Entities.UnsubscribeOpcCurrentValues("S2", "Site.Door"));
            }
        }

        [Fact]
        public void UnknownOpcAddressCannotBeSubscribedNorRead()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                // An address that resolves to no detector is refused, a read of it throws, and
                // neither call leaves a subscription.
                Assert.Equal(SubscribeResult.esUnableToDecodeAddress, proxy.Entities.SubscribeOpcCurrentValues("S1", "Unknown"));
                Assert.Throws<Exception>(() => proxy.Entities.ReadOpcCurrentValue("S1", "Unknown"));
                Assert.Empty(_StandIn.OpcSubscriptions);
            }
        }

        [Fact]
        public void OpcSubscriptionNotReadForLongerThanTheExpiryIsUnsubscribed()
        {
            using (BisClientProxy proxy = NewProxy(200))
            {
                proxy.Entities.SubscribeOpcCurrentValues("S1", "Site.Door");
                Assert.NotEmpty(_StandIn.OpcSubscriptions);

                var watch = Stopwatch.StartNew();
                // Polls every 50 ms for up to 5 seconds for the unread subscription to expire.
                while (_StandIn.OpcSubscriptions.Count > 0 && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                }
                Assert.Empty(_StandIn.OpcSubscriptions);
                // Expiry also cleared the proxy's own record, so there is nothing left to
                // unsubscribe.
                Assert.False(proxy.Entities.UnsubscribeOpcCurrentValues("S1", "Site.Door"));

                // Reads of an unknown address go on while the expiry unsubscribes many sessions.
                for (int i = 0; i < 1000; i++)
                {
                    // A thousand sessions give the expiry many entries to remove while the task
                    // below keeps reading.
                    proxy.Entities.SubscribeOpcCurrentValues("S" + i, "Site.Door");
                }
                // Assert.Throws accepts only exactly Exception, so any other exception from the
                // concurrent expiry faults the task, and Wait then rethrows it.
                Task reading = Task.Run(() =>
                {
                    for (watch.Restart(); watch.ElapsedMilliseconds < 1000; )
                    {
                        Assert.Throws<Exception>(() => proxy.Entities.ReadOpcCurrentValue("R", "Unknown"));
                    }
                });
                Assert.True(reading.Wait(10000));
                // None of the thousand subscriptions is read, so all must expire within 5 seconds.
                Assert.True(SpinWait.SpinUntil(() => _StandIn.OpcSubscriptions.Count == 0, 5000));
            }
        }

        [Fact]
        public void CommandsAreReadAndExecutedForDetectorsAndAddressIds()
        {
            _StandIn.CommandsByDetectorType["DOOR"] = new List<string> { "Open", "Lock" };
            _StandIn.CommandsByDetectorType["SMOKE"] = new List<string> { "Reset" };
            var command = new CommandValue { CommandXml = "<Command Name=\"Open\" />" };
            using (BisClientProxy proxy = NewProxy())
            {
                Assert.Equal(new[] { "Open", "Lock" },
                             XElement.Parse(proxy.Entities.GetCommandsXMLForAddressIds(new[] { "1.2.3.4" })).Elements().Select(e => e.Attribute("Name").Value));

                Assert.True(proxy.Entities.ExecuteCommand(new[] { _Door }, command));
                Assert.True(proxy.Entities.ExecuteCommandForAddressIds(new[] { "2.1.1.1" }, command));
                Assert.Equal(new[] { Tuple.Create(_Door.EntityIdentifier, command.CommandXml), Tuple.Create(_Smoke.EntityIdentifier, command.CommandXml) },
                             _StandIn.ExecutedCommands);
            }
        }

        [Fact]
        public void AddressIdsThatAreNotFourNumbersExecuteNothing()
        {
            var command = new CommandValue { CommandXml = "<Command Name=\"Open\" />" };
            using (BisClientProxy proxy = NewProxy())
            {
                Assert.False(proxy.Entities.ExecuteCommandForAddressIds(new[] { "1.2.3.4", "" }, command));
                Assert.False(proxy.Entities.ExecuteCommandForAddressIds(new[] { "1.2.3" }, command));
                Assert.False(proxy.Entities.ExecuteCommandForAddressIds(new[] { "1.2.x.4" }, command));
                // Commands for a malformed id come back as null rather than as empty XML.
                Assert.Null(proxy.Entities.GetCommandsXMLForAddressIds(new[] { "1.2.3" }));
                Assert.Empty(_StandIn.ExecutedCommands);
            }
        }

        [Fact]
        public void MultiBisFeatureIsNotLicensed()
        {
            using (BisClientProxy proxy = NewProxy())
            {
                // The proxy reports the multi-BIS feature as unlicensed with this setup.
                Assert.False(proxy.Entities.IsMultiBisFeatureLicensed());
            }
        }
    }
}
