/*
 * Pushes network settings to a device through its HTTPS configuration CGI pages, sending GET
 * requests with basic credentials. Update acts only on the MivolixNetDataTM_T88VI settings type.
 * It sends TCP/IP, DNS, time-server and timeout settings in that order, each as a separate request
 * built from the settings' values. Each private setter builds its own MyCredentials and query
 * string and hands them to MyHttpClient.Get. Only DnsSet inspects the response. ChangePasswordVI
 * is a separate public entry point using the same request pattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace GaldaRia.MivolixNet.Web
{
    /// <summary>
    /// Numeric codes written as W_IP8; the integer is placed in the query, not the name.
    /// </summary>
    public enum AcquireIPAddress
    {
        Manual = 1,
        Automatic = 4,
    }

    public static class MivolixNetWebAPI
    {
        /// <summary>
        /// Does nothing for any other IMivolixNetData implementation. Each call replaces the
        /// process-wide ServicePointManager callback, which accepts a server certificate only when
        /// there are no SSL policy errors.
        /// </summary>
        public static void Update(string ipAddress, IMivolixNetData settings, NetworkCredential credentials)
        {
            if (settings is MivolixNetDataTM_T88VI mivolixNetDataTM_T88VI)
            {
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
                // When IPFlags is null, every flag test falls back to false, so the address is
                // sent as manual with the APIPA and ARP options off.
                bool automaticIPAddressing = mivolixNetDataTM_T88VI.IPFlags?.HasFlag(IPFlags.APIPA) ?? false;
                bool setIPbyARP = mivolixNetDataTM_T88VI.IPFlags?.HasFlag(IPFlags.ARPPing) ?? false;
                // Always sent as enabled, whatever the settings hold.
                bool ipAddressPrinting = true;
                TcpSetV4(ipAddress, mivolixNetDataTM_T88VI.IPFlags?.HasFlag(IPFlags.Auto) ?? false, mivolixNetDataTM_T88VI.IPAddress, mivolixNetDataTM_T88VI.SubnetMask, mivolixNetDataTM_T88VI.DefaultGateway, automaticIPAddressing, setIPbyARP, ipAddressPrinting, credentials);
                DnsSet(ipAddress, mivolixNetDataTM_T88VI.AcquireDNS, mivolixNetDataTM_T88VI.DnsServer1, mivolixNetDataTM_T88VI.DnsServer2, mivolixNetDataTM_T88VI.DnsServer3, mivolixNetDataTM_T88VI.AcquireHostname, mivolixNetDataTM_T88VI.Hostname, mivolixNetDataTM_T88VI.DomainName, mivolixNetDataTM_T88VI.RegisterDNS, credentials);
                // A missing interval or time offset is sent as 0.
                TimeServerSet(ipAddress, mivolixNetDataTM_T88VI.UseTimeServer, mivolixNetDataTM_T88VI.TimeServer, mivolixNetDataTM_T88VI.TimeServerUpdateInterval.GetValueOrDefault(), mivolixNetDataTM_T88VI.TimeServerDiffMinutes.GetValueOrDefault(), credentials);
                // Both the LPR and raw timeouts are fixed at 90 regardless of the settings.
                TimeoutSet(ipAddress, 90, 90, credentials);
            }
        }

        private static void TcpSetV4(string ip, bool useDHCP, string ipAddress, string subnetMask, string defaultGateway, bool automaticIPAddressing, bool setIPbyARP, bool ipAddressPrinting, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            // DHCP maps to Automatic (4); otherwise Manual (1) is sent.
            AcquireIPAddress acquireIPAddress = ((!useDHCP) ? AcquireIPAddress.Manual : AcquireIPAddress.Automatic);
            string value = "Enable";
            // The key %7BRP_IP12E2%7D is written already percent-encoded, and the other values are
            // inserted into the query as given.
            MyHttpClient.Get(new Uri(string.Format("https://{0}/webconfig/tcp_setv4.cgi?W_IP8={1}&W_IP1={2}&W_IP2={3}&W_IP3={4}&W_IP10={5}&W_IP11={6}&%7BRP_IP12E2%7D={7}&W_PRIP1={8}", ip, (int)acquireIPAddress, ipAddress, subnetMask, defaultGateway, automaticIPAddressing ? "1" : "0", setIPbyARP ? "1" : "0", value, ipAddressPrinting ? "1" : "0")), defaultCredentials);
        }

        private static bool DnsSet(string ipAddress, bool autoAcquireDns, string dnsServer1, string dnsServer2, string dnsServer3, bool autoAcquireHostname, string hostName, string domainName, bool registerToDns, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            UriBuilder uriBuilder = new UriBuilder("https://" + ipAddress + "/webconfig/dns_set.cgi");
            // Parsing the builder's empty query gives an HttpUtility collection whose ToString
            // URL-encodes the values set below.
            NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
            // This flag reads the inverted way: "1" means DNS is not acquired automatically.
            nameValueCollection["W_DS1"] = ((!autoAcquireDns) ? "1" : "0");
            // The all-zero address is treated as unset and gets a null value, while any other
            // address is trimmed.
            nameValueCollection["W_DS2"] = (dnsServer1 != "0.0.0.0" ? dnsServer1.Trim() : null);
            nameValueCollection["W_DS3"] = (dnsServer2 != "0.0.0.0" ? dnsServer2.Trim() : null);
            nameValueCollection["W_DS4"] = (dnsServer3 != "0.0.0.0" ? dnsServer3.Trim() : null);
            nameValueCollection["W_DS5"] = ((!autoAcquireHostname) ? "1" : "0");
            nameValueCollection["W_DS9"] = hostName;
            nameValueCollection["W_DS10"] = domainName;
            nameValueCollection["W_DS11"] = ((!registerToDns) ? "0" : "1");
            uriBuilder.Query = nameValueCollection.ToString();
            var (httpStatusCode, text) = MyHttpClient.Get(uriBuilder.Uri, defaultCredentials);
            // Success requires both HTTP 200 and a body that lacks the text "Update failed".
            return httpStatusCode == HttpStatusCode.OK && !text.Contains("Update failed");
        }

        private static void TimeServerSet(string ipAddress, bool useTimeServer, string timeserverAddress, int updateInterval, int timeDiff, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            // Zero and negative offsets both get sign code 2; only positive offsets get 1.
            int timeDiffSign = ((timeDiff > 0) ? 1 : 2);
            int timeDiffHours = Math.Abs(timeDiff) / 60;
            int timeDiffMinutes = Math.Abs(timeDiff) % 60;
            // Minutes are rounded to the nearest quarter hour. For example, timeDiff -100 gives
            // sign 2, 1 hour and 40 minutes; 40/15 = 2.67 rounds to 3, which is sent as 45.
            int roundedMinutes = (int)(Math.Round(timeDiffMinutes / 15.0) * 15.0);
            MyHttpClient.Get(new Uri(string.Format("https://{0}/webconfig/timeserver_set.cgi?W_SNTP1={1}&W_SNTP2={2}&W_SNTP3={3}&W_TMDIFSIGN={4}&W_TMDIFHH={5}&W_TMDIFMM={6}", ipAddress, useTimeServer ? "1" : "0", timeserverAddress, updateInterval, timeDiffSign, timeDiffHours, roundedMinutes)), defaultCredentials);
        }

        private static void BonjourSet(string ipAddress, bool enableBonjour, string bonjourName, string bonjourPrinterName, string bonjourLocation, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            // Sends the enable flag as 1 or 0 and the three names as passed in.
            MyHttpClient.Get(new Uri("https://" + ipAddress + "/webconfig/bonjour_set.cgi?W_BJ1=" + (enableBonjour ? "1" : "0") + "&W_BJ2=" + bonjourName + "&W_BJ3=" + bonjourPrinterName + "&W_BJ4=" + bonjourLocation), defaultCredentials);
        }

        private static void TimeoutSet(string ipAddress, int lprTimeout, int rawTimeout, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            // W_TO1 carries the LPR timeout and W_TO3 the raw timeout.
            MyHttpClient.Get(new Uri($"https://{ipAddress}/webconfig/timeout_set.cgi?W_TO1={lprTimeout}&W_TO3={rawTimeout}"), defaultCredentials);
        }

        private static void Reset(string ipAddress, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            MyHttpClient.Get(new Uri("https://" + ipAddress + "/webconfig/reset.cgi"), defaultCredentials);
        }

        public static void ChangePasswordVI(string ipAddress, string currentPassword, string newPassword, string newPasswordRepeat, NetworkCredential credentials)
        {
            MyCredentials defaultCredentials = new MyCredentials("Basic", credentials);
            // Each password is escaped with Uri.EscapeDataString, and null becomes an empty value.
            // This page sits at the site root rather than under /webconfig.
            MyHttpClient.Get(new Uri("https://" + ipAddress + "/change_pas.cgi?W_TN1=" + Uri.EscapeDataString(currentPassword ?? "") + "&W_TN2=" + Uri.EscapeDataString(newPassword ?? "") + "&W_TN3=" + Uri.EscapeDataString(newPasswordRepeat ?? "")), defaultCredentials);
        }
    }
}
