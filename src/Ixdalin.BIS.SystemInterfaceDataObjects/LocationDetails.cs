namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    /// <summary>
    /// A location of the location tree and the identifier of its division.
    /// </summary>
    public class LocationDetails
    {
        public string Name { get; set; }

        public string Division { get; set; }
    }
}
