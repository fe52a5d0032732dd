/*
 * Holds a printer's generic identity fields, namely model, serial number, MAC, printer ID and ROM
 * version, plus an uptime. Equality compares those five identity strings and ignores uptime, and
 * GetHashCode draws on the same five, so two snapshots of one printer taken at different uptimes
 * count as equal.
 */
using System;
using System.ComponentModel;

namespace GaldaRia.MivolixNet
{
    /// <summary>
    /// ENPC Protocol specific data.
    /// </summary>
    public class MivolixNetData : NotifyPropertyChangedHelper, IEquatable<MivolixNetData>, IMivolixNetData, INotifyPropertyChanged
    {
        #region IMivolixNetData

        /// <summary>
        /// Gets the model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Get printer ID
        /// </summary>
        public string PrinterID { get; set; }

        /// <summary>
        /// Get ROM version
        /// </summary>
        public string RomVersion { get; set; }

        /// <summary>
        /// Gets the MAC address
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Get the serial number
        /// </summary>
        public string SerialNumber { get; set; }

        #endregion



        private TimeSpan? _uptime;
        /// <summary>
        /// Uptime is the only member routed through DoChangeValue; the identity properties are
        /// plain auto-properties.
        /// </summary>
        public TimeSpan? Uptime
        {
            get => _uptime;
            set => this.DoChangeValue(ref _uptime, value);
        }

        /// <summary>
        /// Leaves every identity field null and uptime unset.
        /// </summary>
        public MivolixNetData()
        {
        }

        public MivolixNetData(string model, string serialNumber, string macAddress, TimeSpan uptime, string printerID, string romVersion)
        {
            Model = model;
            SerialNumber = serialNumber;
            PrinterID = printerID;
            RomVersion = romVersion;
            MacAddress = macAddress;
            // Writes the backing field, so construction does not go through DoChangeValue.
            _uptime = uptime;
        }

        public override bool Equals(object obj)
        {
            // Any other type, the TM_T88VI class included, compares unequal here.
            MivolixNetData other = obj as MivolixNetData;
            if (other == null) return false;
            return Equals(other);
        }
        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiply-by-23 wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = 17;
                hashCode = (hashCode * 23) + Model?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + SerialNumber?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + PrinterID?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + RomVersion?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + MacAddress?.GetHashCode() ?? 0;

                return hashCode;
            }
        }

        public bool Equals(MivolixNetData other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // object.Equals treats two nulls as equal, so a field null on both sides still
            // matches.
            return  object.Equals(Model, other.Model) &&
                    object.Equals(SerialNumber, other.SerialNumber) &&
                    object.Equals(PrinterID, other.PrinterID) &&
                    object.Equals(RomVersion, other.RomVersion) &&
                    object.Equals(MacAddress, other.MacAddress);
        }
    }


}
