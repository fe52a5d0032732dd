/*
 * Holds one printer model's identity fields plus its network and time settings, which Load copies
 * in from an SNMP snapshot. Each settings property routes its set through the inherited DoChange,
 * so a load passes through that helper once per field. Equality and hashing cover the identity
 * strings and every setting but leave uptime out. Load checks its cancellation token before each
 * copy, so a cancelled load keeps the fields it already copied and leaves the rest as they were.
 */
using GaldaRia.MivolixNet.Snmp;
using System;
using System.ComponentModel;
using System.Threading;

namespace GaldaRia.MivolixNet
{
    /// <summary>
    /// TM-T88VI specific data.
    /// </summary>
    public class MivolixNetDataTM_T88VI : NotifyPropertyChangedHelper, IEquatable<MivolixNetDataTM_T88VI>, IMivolixNetData, INotifyPropertyChanged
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

        /// <summary>
        /// Uptime is set only through the constructor's backing field, so it raises no change
        /// notification there; later sets go through DoChangeValue.
        /// </summary>
        private TimeSpan? _uptime;
        public TimeSpan? Uptime
        {
            get => _uptime;
            set => this.DoChangeValue(ref _uptime, value);
        }
        /// <summary>
        /// Each settings property from here down uses DoChange, while Uptime above uses
        /// DoChangeValue.
        /// </summary>
        private string _location;
        public string Location { get=> _location; set => DoChange(ref _location, value); }
        private IPFlags? _ipFlags;
        /// <summary>
        /// The property shares its type's name; C# resolves the name to the type or to the property
        /// as each use requires.
        /// </summary>
        public IPFlags? IPFlags { get=> _ipFlags; set => DoChange(ref _ipFlags, value); }
        private string _ipAddress;
        /// <summary>
        /// Network settings are kept as text, so two spellings of one address compare as different.
        /// </summary>
        public string IPAddress { get=> _ipAddress; set => DoChange(ref _ipAddress, value); }
        private string _subnetMask;
        public string SubnetMask { get=> _subnetMask; set => DoChange(ref _subnetMask, value); }
        private string _defaultGateway;
        public string DefaultGateway { get=> _defaultGateway; set => DoChange(ref _defaultGateway, value); }
        private string _dnsServer1;
        /// <summary>
        /// Equality compares the three DNS slots position by position, so the same servers in a
        /// different order make two objects unequal.
        /// </summary>
        public string DnsServer1 { get=> _dnsServer1; set => DoChange(ref _dnsServer1, value); }
        private string _dnsServer2;
        public string DnsServer2 { get=> _dnsServer2; set => DoChange(ref _dnsServer2, value); }
        private string _dnsServer3;
        public string DnsServer3 { get=> _dnsServer3; set => DoChange(ref _dnsServer3, value); }
        private string _hostname;
        public string Hostname { get=> _hostname; set => DoChange(ref _hostname, value); }
        private string _domainName;
        public string DomainName { get=> _domainName; set => DoChange(ref _domainName, value); }
        private string _registerOnNetwork;
        public string RegisterOnNetwork { get=> _registerOnNetwork; set => DoChange(ref _registerOnNetwork, value); }
        /// <summary>
        /// Booleans start false, so a new object and a loaded one with the flag off match on it.
        /// </summary>
        private bool _useTimeServer;
        public bool UseTimeServer { get=> _useTimeServer; set => DoChange(ref _useTimeServer, value); }
        private string _timeServer;
        public string TimeServer { get=> _timeServer; set => DoChange(ref _timeServer, value); }
        private int? _timeServerUpdateInterval;
        /// <summary>
        /// Nullable ints stay null until Load copies a value, and null on both sides counts as
        /// equal.
        /// </summary>
        public int? TimeServerUpdateInterval { get=> _timeServerUpdateInterval; set => DoChange(ref _timeServerUpdateInterval, value); }
        private bool _registerDNS;
        public bool RegisterDNS { get=> _registerDNS; set => DoChange(ref _registerDNS, value); }
        private bool _acquireHostname;
        public bool AcquireHostname { get=> _acquireHostname; set => DoChange(ref _acquireHostname, value); }
        private bool _acquireDNS;
        public bool AcquireDNS { get=> _acquireDNS; set => DoChange(ref _acquireDNS, value); }
        private int? _timeServerDiffMinutes;
        public int? TimeServerDiffMinutes { get => _timeServerDiffMinutes; set => DoChange(ref _timeServerDiffMinutes, value); }


        /// <summary>
        /// The only constructor, so the identity fields are required up front and every setting
        /// stays at its default until Load.
        /// </summary>
        public MivolixNetDataTM_T88VI(string model, string serialNumber, string macAddress, TimeSpan uptime, string printerID, string romVersion)
        {
            Model = model;
            SerialNumber = serialNumber;
            PrinterID = printerID;
            RomVersion = romVersion;
            MacAddress = macAddress;
            _uptime = uptime;
        }
        public override bool Equals(object obj)
        {
            // A plain MivolixNetData never equals this type, even with the same identity fields,
            // because the cast yields null.
            MivolixNetDataTM_T88VI other = obj as MivolixNetDataTM_T88VI;
            if (other == null) return false;
            return Equals(other);
        }
        public override int GetHashCode()
        {
            // Same scheme as the generic class, extended over every setting; uptime is left out
            // here and in Equals alike, so equal objects give equal hashes.
            unchecked
            {
                var hashCode = 17;
                hashCode = (hashCode * 23) + Model?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + SerialNumber?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + PrinterID?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + RomVersion?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + MacAddress?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + Location?.GetHashCode() ?? 0;
                // IPFlags and the booleans are value types and add their hash directly; a null
                // IPFlags hashes as zero.
                hashCode = (hashCode * 23) + IPFlags.GetHashCode();
                hashCode = (hashCode * 23) + IPAddress?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + SubnetMask?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + DefaultGateway?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + DnsServer1?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + DnsServer2?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + DnsServer3?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + Hostname?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + DomainName?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + RegisterOnNetwork?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + UseTimeServer.GetHashCode();
                hashCode = (hashCode * 23) + TimeServer?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + TimeServerUpdateInterval?.GetHashCode() ?? 0;
                hashCode = (hashCode * 23) + RegisterDNS.GetHashCode();
                hashCode = (hashCode * 23) + AcquireHostname.GetHashCode();
                hashCode = (hashCode * 23) + AcquireDNS.GetHashCode();
                hashCode = (hashCode * 23) + TimeServerDiffMinutes?.GetHashCode() ?? 0;

                return hashCode;
            }
        }

        public bool Equals(MivolixNetDataTM_T88VI other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Identity fields come first, then each setting in declaration order, and the first
            // mismatch ends the chain; boxed booleans and ints compare by value through
            // object.Equals.
            return  object.Equals(Model, other.Model) &&
                    object.Equals(SerialNumber, other.SerialNumber) &&
                    object.Equals(PrinterID, other.PrinterID) &&
                    object.Equals(RomVersion, other.RomVersion) &&
                    object.Equals(MacAddress, other.MacAddress) &&
                    object.Equals(Location, other.Location) &&
                    object.Equals(IPFlags, other.IPFlags) &&
                    object.Equals(IPAddress, other.IPAddress) &&
                    object.Equals(SubnetMask, other.SubnetMask) &&
                    object.Equals(DefaultGateway, other.DefaultGateway) &&
                    object.Equals(DnsServer1, other.DnsServer1) &&
                    object.Equals(DnsServer2, other.DnsServer2) &&
                    object.Equals(DnsServer3, other.DnsServer3) &&
                    object.Equals(Hostname, other.Hostname) &&
                    object.Equals(DomainName, other.DomainName) &&
                    object.Equals(RegisterOnNetwork, other.RegisterOnNetwork) &&
                    object.Equals(UseTimeServer, other.UseTimeServer) &&
                    object.Equals(TimeServer, other.TimeServer) &&
                    object.Equals(TimeServerUpdateInterval, other.TimeServerUpdateInterval) &&
                    object.Equals(RegisterDNS, other.RegisterDNS) &&
                    object.Equals(AcquireHostname, other.AcquireHostname) &&
                    object.Equals(AcquireDNS, other.AcquireDNS) &&
                    object.Equals(TimeServerDiffMinutes, other.TimeServerDiffMinutes);

        }

        /// <summary>
        /// Copies the settings in a fixed order and leaves the identity fields and uptime
        /// untouched. If cancellation lands while DnsServer1 is being set, the check before
        /// DnsServer2 throws OperationCanceledException, and DnsServer2 onward keep their earlier
        /// values.
        /// </summary>
        public void Load(MivolixSnmpData mivolixSnmpData, CancellationToken token)
        {
            // This first check means an already-cancelled token changes nothing.
            token.ThrowIfCancellationRequested();
            Location = mivolixSnmpData.Location;
            token.ThrowIfCancellationRequested();
            IPFlags = mivolixSnmpData.IPFlags;
            token.ThrowIfCancellationRequested();
            IPAddress = mivolixSnmpData.IPAddress;
            token.ThrowIfCancellationRequested();
            SubnetMask = mivolixSnmpData.SubnetMask;
            token.ThrowIfCancellationRequested();
            DefaultGateway = mivolixSnmpData.DefaultGateway;
            token.ThrowIfCancellationRequested();
            DnsServer1 = mivolixSnmpData.DnsServer1;
            token.ThrowIfCancellationRequested();
            DnsServer2 = mivolixSnmpData.DnsServer2;
            token.ThrowIfCancellationRequested();
            DnsServer3 = mivolixSnmpData.DnsServer3;
            token.ThrowIfCancellationRequested();
            Hostname = mivolixSnmpData.Hostname;
            token.ThrowIfCancellationRequested();
            DomainName = mivolixSnmpData.DomainName;
            token.ThrowIfCancellationRequested();
            RegisterOnNetwork = mivolixSnmpData.RegisterOnNetwork;
            token.ThrowIfCancellationRequested();
            // Each assignment goes through its property setter, so DoChange runs once per field
            // instead of once for the whole load.
            UseTimeServer = mivolixSnmpData.UseTimeServer;
            token.ThrowIfCancellationRequested();
            TimeServer = mivolixSnmpData.TimeServer;
            token.ThrowIfCancellationRequested();
            TimeServerUpdateInterval = mivolixSnmpData.TimeServerUpdateInterval;
            token.ThrowIfCancellationRequested();
            RegisterDNS = mivolixSnmpData.RegisterDNS;
            token.ThrowIfCancellationRequested();
            AcquireHostname = mivolixSnmpData.AcquireHostname;
            token.ThrowIfCancellationRequested();
            AcquireDNS = mivolixSnmpData.AcquireDNS;
            token.ThrowIfCancellationRequested();
            // The last copy has no check after it, so cancellation from here on still lets the
            // load finish.
            TimeServerDiffMinutes = mivolixSnmpData.TimeServerDiffMinutes;

            // Logged only after every copy; a cancelled load throws before this line, so it writes
            // no finish entry.
            Log.WriteLine(LogLevel.Info, $@"MivolixSnmpAPI.RetreiveAsync({mivolixSnmpData.ApiIPAddress}) Finished");
        }
    }
}
