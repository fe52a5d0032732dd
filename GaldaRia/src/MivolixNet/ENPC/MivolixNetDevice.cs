/*
 * Holds what discovery learns about one networked printer, keyed by its IP address; every setter
 * goes through the inherited DoChange, and the fields other than the address stay null until
 * replies fill them.
 */
namespace GaldaRia.MivolixNet.ENPC
{

    public class MivolixNetDevice : NotifyPropertyChangedHelper
    {
        private string ipAddress;
        public string IPAddress { get { return ipAddress; }set { DoChange(ref ipAddress, value); } }

        private string deviceID;
        public string DeviceID { get=> deviceID; set => DoChange(ref deviceID, value); }

        private string mac;
        public string MAC { get => mac; set => DoChange(ref mac, value); }

        private string hardwareVersion;
        public string HardwareVersion { get => hardwareVersion; set => DoChange(ref hardwareVersion, value); }

        private string softwareVersion;
        public string SoftwareVersion { get => softwareVersion; set => DoChange(ref softwareVersion, value); }

        private string model;
        public string Model { get=> model; set => DoChange(ref model, value); }

        public MivolixNetDevice(string ipAddress)
        {
            // Writes the field directly, so the constructor bypasses DoChange.
            this.ipAddress = ipAddress;
        }

        public override string ToString()
        {
            return ipAddress + " (" + deviceID + ")";
        }
    }
}
