namespace BisClientProxyInterfaces.Documents
{
    public delegate void OnSaveFileConfirmed(uint transactionId);

    /// <summary>
    /// Documents and images kept on the management server.
    /// </summary>
    public interface IDocumentsProxy
    {
        OnSaveFileConfirmed OnSaveFileConfirmedHandler { get; set; }

        void SaveFileAsync(uint transactionId, string fileName, byte[] fileContent, uint identifier);
    }
}
