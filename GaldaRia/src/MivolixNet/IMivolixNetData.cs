/*
 * Describes device identity values: model, printer ID, ROM version, MAC address, serial number and
 * an optional uptime, with changes announced through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace GaldaRia.MivolixNet
{
    public interface IMivolixNetData : INotifyPropertyChanged
    {
        string Model { get; set; }

        string PrinterID { get; set; }

        string RomVersion { get; set; }

        string MacAddress { get; set; }

        string SerialNumber { get; set; }

        TimeSpan? Uptime { get; set; }
    }
}
