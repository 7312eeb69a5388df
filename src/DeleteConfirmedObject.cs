namespace BisClientProxyImpl
{
    /// <summary>
    /// Class saves the information sent back by the delete confirm callback function.
    /// </summary>
    class DeleteConfirmedObject
    {
        /// <summary>
        /// Transaction ID.
        /// </summary>
        public uint TransactionId { get; set; }

        /// <summary>
        /// List of entities which are not deleted.
        /// </summary>
        public string NotDeletedIdentifiers { get; set; }
    }
}
