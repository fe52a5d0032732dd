using System;

namespace GaldaRia.MivolixNet.Snmp
{
    public class MivolixSnmpData
    {
        private const string OID_Location = "1.3.6.1.2.1.1.6.0";

        private const string OID_Model = "1.3.6.1.2.1.43.5.1.1.16.1";

        private const string OID_SerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";

        private const string OID_Uptime = "1.3.6.1.2.1.1.3.0";

        private const string OID_PrinterID = "1.3.6.1.4.1.1248.3.1.3.1.7.3.0";

        private const string OID_RomVersion = "1.3.6.1.4.1.1248.3.1.3.1.7.5.0";

        private const string OID_MACAddress = "1.3.6.1.2.1.2.2.1.6.1";

        private const string OID_IPFlags = "1.3.6.1.4.1.1248.3.1.3.1.1.21.0";

        private const string OID_IPAddress = "1.3.6.1.4.1.1248.3.1.3.1.1.22.0";

        private const string OID_SubnetMask = "1.3.6.1.4.1.1248.3.1.3.1.1.23.0";

        private const string OID_DefaultGateway = "1.3.6.1.4.1.1248.3.1.3.1.1.24.0";

        private const string OID_RegisterDNS = "1.3.6.1.4.1.1248.3.1.3.1.1.50.0";

        private const string OID_AcquireHostname = "1.3.6.1.4.1.1248.3.1.3.1.1.51.0";

        private const string OID_AcquireDNS = "1.3.6.1.4.1.1248.3.1.3.1.1.57.0";

        private const string OID_DnsServer1 = "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.1";

        private const string OID_DnsServer2 = "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.2";

        private const string OID_DnsServer3 = "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.3";

        private const string OID_Hostname = "1.3.6.1.4.1.1248.3.1.3.1.1.73.0";

        private const string OID_DomainName = "1.3.6.1.4.1.1248.3.1.3.1.1.74.0";

        private const string OID_RegisterOnNetwork = "1.3.6.1.4.1.1248.3.1.3.1.1.75.0";

        private const string OID_UseTimeServer = "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.2.1";

        private const string OID_TimeServer = "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.3.1";

        private const string OID_TimeServerUpdateInterval = "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.4.1";

        private const string OID_TimeServerDiffMinutes = "1.3.6.1.4.1.1248.3.1.3.1.12.3.0";

        private readonly string _ipAddress;

        public string Model => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.2.1.43.5.1.1.16.1");

        public string SerialNumber => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.2.1.43.5.1.1.17.1");

        public TimeSpan Uptime => SnmpHelper.GetRequest<TimeSpan>(_ipAddress, "mivolix", "1.3.6.1.2.1.1.3.0");

        public string PrinterID => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.7.3.0");

        public string RomVersion => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.7.5.0");

        public string Location => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.2.1.1.6.0");

        public string MACAddress => Tools.ToMacAddress(SnmpHelper.GetRequest<byte[]>(_ipAddress, "mivolix", "1.3.6.1.2.1.2.2.1.6.1"));

        public IPFlags? IPFlags => (IPFlags?)Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.21.0"));

        public string IPAddress => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.22.0");

        public string SubnetMask => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.23.0");

        public string DefaultGateway => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.24.0");

        public string DnsServer1 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.1");

        public string DnsServer2 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.2");

        public string DnsServer3 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.38.1.2.3");

        public string Hostname => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.73.0");

        public string DomainName => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.74.0");

        public string RegisterOnNetwork => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.75.0");

        public bool UseTimeServer => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.2.1") == "1";

        public string TimeServer => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.3.1");

        public int? TimeServerUpdateInterval => Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.13.1.1.4.1"));

        public bool RegisterDNS => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.50.0") == "1";

        public bool AcquireHostname => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.51.0") == "0";

        public bool AcquireDNS => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.57.0") == "0";

        public int? TimeServerDiffMinutes => Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.12.3.0"));

        public string ApiIPAddress => _ipAddress;

        internal MivolixSnmpData(string ipAddress)
        {
            _ipAddress = ipAddress;
        }

        private static int? Parse(string data)
        {
            if (!int.TryParse(data, out var result))
            {
                return null;
            }

            return result;
        }
    }
}
