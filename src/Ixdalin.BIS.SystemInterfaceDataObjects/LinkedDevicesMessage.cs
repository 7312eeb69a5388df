/*
 * A message carrying a list of Detector objects.
 */
using System.Collections.Generic;

namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public class LinkedDevicesMessage
    {
        public List<Detector> Detectors { get; set; }
    }
}
