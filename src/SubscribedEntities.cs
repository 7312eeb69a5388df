using System.Collections.Generic;
using Ixdalin.BIS.SystemInterfaceDataObjects;
namespace BisClientProxyImpl
{
    // List of subscribed addresses for this service broker client and some helper functions.
    public class SubscribedEntities
    {
        /// <summary>
        /// Keyed by full name, so each address is subscribed at most once; the sorted list keeps
        /// keys ordered and rejects duplicates.
        /// </summary>
        private SortedList<string, Entity> _SubscribedAddresses = new SortedList<string, Entity>();

        /// <summary>
        /// Checks if an address is already subscribed to this device
        /// </summary>
        /// <param name="fullname">Fullname of the address to be looked for.</param>
        /// <returns>true if the address is already subscribed.</returns>
        public bool IsAddressSubscribed(string fullname)
        {
            lock (_SubscribedAddresses)
            {
                return _SubscribedAddresses.ContainsKey(fullname);
            }
        }
        /// <summary>
        /// Subscribe the entity to receive SOAP events matching its state.
        /// </summary>
        /// <param name="identifier">entity identifier</param>
        /// <param name="fullname">Fullname of the entity</param>
        /// <returns>true if entity subscription is successful</returns>
        public bool SubscribeEntity(EntityIdentifier identifier, string fullname)
        {
            lock (_SubscribedAddresses)
            {
                // The lock is re-entrant, so the nested check inside IsAddressSubscribed takes the
                // same lock without deadlocking.
                if (IsAddressSubscribed(fullname))
                {
                    // A duplicate subscription reports false and keeps the first identifier rather
                    // than replacing it.
                    return false;
                }

                _SubscribedAddresses.Add(fullname, new Entity() {EntityIdentifier = identifier, FullName = fullname});
                return true;
            }
        }
        /// <summary>
        /// Unsubscribes an entity from receiving SOAP events
        /// </summary>
        /// <param name="fullname">Fullname of the entity</param>
        /// <returns>true if entity unsubscription successful.</returns>
        public bool UnsubscribeEntity(string fullname)
        {
            lock (_SubscribedAddresses)
            {
                if (!IsAddressSubscribed(fullname)) 
                {
                    // Unsubscribing an unknown name is not an error; it only returns false.
                    return false;
                }

                _SubscribedAddresses.Remove(fullname);
                return true;
            }
        }
        /// <summary>
        /// Get the IdentifierClass of the entity referenced by its fullname.
        /// </summary>
        /// <param name="fullname">Fullname if the entity.</param>
        /// <returns>The corresponding identifierClass or null if entity not found.</returns>
        public IEntityIdentifier FindEntity(string fullname)
        {
            lock (_SubscribedAddresses)
            {
                if (IsAddressSubscribed(fullname)) 
                {
                    // Check and read run under one lock, so no removal can occur between them.
                    return _SubscribedAddresses[fullname].EntityIdentifier;
                }
                return null;
            }
        }
        /// <summary>
        /// count of subscribed entities
        /// </summary>
        public int NbEntities
        {
            // Read without the lock, so the count may be momentarily out of date while another
            // thread adds or removes.
            get {return _SubscribedAddresses.Values.Count;}
        }
    }
}
