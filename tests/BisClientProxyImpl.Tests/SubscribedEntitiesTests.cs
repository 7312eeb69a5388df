/*
 * Checks SubscribedEntities directly, without a proxy. A name keeps the identifier it was first
 * subscribed with, and a repeated subscribe returns false without changing that identifier or the
 * count. Lookups of unknown names give null, and unsubscribing them gives false.
 */
using BisClientProxyImpl;
using Ixdalin.BIS.SystemInterfaceDataObjects;
using Xunit;

namespace BisClientProxyImpl.Tests
{
    /// <summary>
    /// The rules of the per-session list of OPC subscriptions.
    /// </summary>
    public class SubscribedEntitiesTests
    {
        [Fact]
        public void SecondSubscribeKeepsFirstIdentifierAndUnknownNamesAreRefused()
        {
            var entities = new SubscribedEntities();
            var first = new EntityIdentifier { Device = 1, Group = 2, Detector = 3, Sensor = 4 };

            Assert.True(entities.SubscribeEntity(first, "A"));
            Assert.False(entities.SubscribeEntity(new EntityIdentifier { Device = 9 }, "A"));
            Assert.Equal(first, entities.FindEntity("A"));
            Assert.Equal(1, entities.NbEntities);

            Assert.Null(entities.FindEntity("B"));
            Assert.False(entities.UnsubscribeEntity("B"));
            // Removing the only name brings NbEntities back to zero.
            Assert.True(entities.UnsubscribeEntity("A"));
            Assert.Equal(0, entities.NbEntities);
        }
    }
}
