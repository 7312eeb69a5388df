/*
 * A message carrying a list of LocationDetails entries.
 */
using System.Collections.Generic;

namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public class LocationDetailsMessage
    {
        public List<LocationDetails> LocationDetailsList { get; set; }
    }
}
