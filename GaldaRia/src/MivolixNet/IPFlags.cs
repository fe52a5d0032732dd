/*
 * Combinable bit flags for the IP configuration value the device reports.
 */
using System;

namespace GaldaRia.MivolixNet
{
    [Flags]
    public enum IPFlags
    {
        Auto = 0x4,
        ARPPing = 0x8,
        APIPA = 0x10,
        Manual = 0x8000
    }
}
