/*
 * A division as LogonData lists it, with its display colour and a flag marking the common
 * division.
 */
using System.Drawing;

namespace BisClientProxyInterfaces.LogonData
{
    public class Division
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public uint InternalIdentifier { get; set; }

        public bool IsCommonDivision { get; set; }

        public Color Color { get; set; }
    }
}
