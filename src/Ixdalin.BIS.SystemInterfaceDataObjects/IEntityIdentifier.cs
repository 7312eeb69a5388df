namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    /// <summary>
    /// Address of an entity: device, group, detector and sensor.
    /// </summary>
    public interface IEntityIdentifier
    {
        uint Device { get; set; }

        uint Group { get; set; }

        uint Detector { get; set; }

        uint Sensor { get; set; }
    }
}
