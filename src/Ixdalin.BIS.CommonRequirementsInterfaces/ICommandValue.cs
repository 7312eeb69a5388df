namespace Ixdalin.BIS.CommonRequirementsInterfaces
{
    /// <summary>
    /// A command to execute, as the caller gives it.
    /// </summary>
    public interface ICommandValue
    {
        string CommandXml { get; }
    }
}
