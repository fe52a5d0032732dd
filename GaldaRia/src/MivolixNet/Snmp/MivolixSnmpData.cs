/*
 * Reads settings from one device over SNMP, with one property per value. Every property access
 * sends its own GET with the fixed community string and converts the reply. Nothing is cached, so
 * reading the same property twice queries the device twice. Numeric replies arrive as strings and
 * go through Parse, while switch-like replies are compared against "1" or "0". The target address
 * is set once by the internal constructor and exposed unchanged through ApiIPAddress.
 */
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

        /// <summary>
        /// Target of every request made by the properties, fixed at construction.
        /// </summary>
        private readonly string _ipAddress;

        public string Model => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_Model);

        public string SerialNumber => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_SerialNumber);

        public TimeSpan Uptime => SnmpHelper.GetRequest<TimeSpan>(_ipAddress, "mivolix", OID_Uptime);

        public string PrinterID => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_PrinterID);

        public string RomVersion => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_RomVersion);

        public string Location => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_Location);

        /// <summary>
        /// The interface address arrives as raw bytes and is formatted as text by
        /// Tools.ToMacAddress.
        /// </summary>
        public string MACAddress => Tools.ToMacAddress(SnmpHelper.GetRequest<byte[]>(_ipAddress, "mivolix", OID_MACAddress));

        /// <summary>
        /// The reply is parsed as an integer and then cast, so "12" yields Auto and ARPPing (4 +
        /// 8). A non-numeric reply yields null rather than an enum value.
        /// </summary>
        public IPFlags? IPFlags => (IPFlags?)Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_IPFlags));

        public string IPAddress => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_IPAddress);

        public string SubnetMask => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_SubnetMask);

        public string DefaultGateway => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_DefaultGateway);

        public string DnsServer1 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_DnsServer1);

        public string DnsServer2 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_DnsServer2);

        public string DnsServer3 => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_DnsServer3);

        public string Hostname => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_Hostname);

        public string DomainName => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_DomainName);

        public string RegisterOnNetwork => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_RegisterOnNetwork);

        /// <summary>
        /// True only when the reply is exactly "1"; any other text, null included, gives false.
        /// </summary>
        public bool UseTimeServer => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_UseTimeServer) == "1";

        public string TimeServer => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_TimeServer);

        /// <summary>
        /// Null when the reply is not an integer, so callers must handle a missing interval.
        /// </summary>
        public int? TimeServerUpdateInterval => Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_TimeServerUpdateInterval));

        public bool RegisterDNS => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_RegisterDNS) == "1";

        /// <summary>
        /// This reads the opposite way from UseTimeServer and RegisterDNS: it is true when the
        /// device reports "0".
        /// </summary>
        public bool AcquireHostname => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_AcquireHostname) == "0";

        public bool AcquireDNS => SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_AcquireDNS) == "0";

        /// <summary>
        /// Signed minute count, so the reply "-90" parses to -90.
        /// </summary>
        public int? TimeServerDiffMinutes => Parse(SnmpHelper.GetRequest<string>(_ipAddress, "mivolix", OID_TimeServerDiffMinutes));

        public string ApiIPAddress => _ipAddress;

        internal MivolixSnmpData(string ipAddress)
        {
            _ipAddress = ipAddress;
        }

        /// <summary>
        /// Converts a reply with int.TryParse, so null, empty or non-numeric text such as "abc"
        /// returns null instead of throwing. This lets the numeric properties stay nullable.
        /// </summary>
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
