/*
 * Wraps SNMP v1 Get and GetNext queries against UDP port 161 of a device given as IP text, each
 * with a 1000 ms timeout. The dictionary form of GetRequest runs the query and converts values:
 * time ticks become TimeSpan, octet strings become raw bytes, and anything else becomes its text.
 * The single-OID forms take its first entry. GetNextRequest returns all values as text and, unlike
 * GetRequest, lets errors propagate.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace GaldaRia
{
    public static class SnmpHelper
    {
        public static object GetRequest(string ipAddress, string community = "public", string oid = null)
        {
            // When the query yields nothing, FirstOrDefault gives a default pair whose Value is
            // null, so null is returned.
            return GetRequest(ipAddress, community, new[] { oid }).FirstOrDefault().Value;
        }

        public static T GetRequest<T>(string ipAddress, string community = "public", string oid = null)
        {
            var val = GetRequest(ipAddress, community, new[] { oid }).FirstOrDefault().Value;

            if (val != null)
            {
                // Octet strings arrive as raw bytes and are turned into text with ASCII when a
                // string is requested.
                if (typeof(T) == typeof(string) && val is byte[] bytes)
                {
                    return (T)Convert.ChangeType(Encoding.ASCII.GetString(bytes, 0, bytes.Length), typeof(T));
                }

                // Other data is kept as its text, so a number asked for as an integer is converted.
                return val is T typed ? typed : (T)Convert.ChangeType(val, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }

            return default;
        }

        /// <summary>
        /// Returns an empty dictionary for unparseable IP text. Any exception, including a timeout,
        /// is swallowed and leaves whatever entries were collected. A duplicate OID in the response
        /// makes Add throw, which returns a partial result.
        /// </summary>
        public static Dictionary<string, object> GetRequest(string ipAddress, string community = "public", IEnumerable<string> oidList = null)
        {
            var dict = new Dictionary<string, object>();

            try
            {
                if (!IPAddress.TryParse(ipAddress, out var ip))
                {
                    return dict;
                }

                IList<Variable> variables = oidList != null ? oidList.Select(i => new Variable(new ObjectIdentifier(i))).ToList() : null;
                IPEndPoint receiver = new IPEndPoint(ip, 161);
                foreach (Variable v in Messenger.Get(VersionCode.V1, receiver, new OctetString(community), variables, 1000))
                {
                    object val = null;

                    switch (v.Data)
                    {
                        case TimeTicks timeTicks:
                            val = timeTicks.ToTimeSpan();
                            break;

                        case OctetString octet:
                            val = octet.GetRaw();
                            break;

                        default:
                            val = v.Data.ToString();
                            break;
                    }
                    dict.Add(v.Id.ToString(), val);
                }
            }
            catch (Exception)
            {
            }

            return dict;
        }

        public static Dictionary<string, string> GetNextRequest(string ipAddress, string community = "public", IEnumerable<string> oidList = null)
        {
            var dict = new Dictionary<string, string>();

            if (!IPAddress.TryParse(ipAddress, out var ip))
            {
                return dict;
            }

            IList<Variable> variables = oidList != null ? oidList.Select(i => new Variable(new ObjectIdentifier(i))).ToList() : null;
            IPEndPoint receiver = new IPEndPoint(ip, 161);
            var request = new GetNextRequestMessage(0, VersionCode.V1, new OctetString(community), variables);
            // Waits up to 1000 ms. Timeouts and send failures propagate to the caller.
            ISnmpMessage response = request.GetResponse(1000, receiver);

            // A nonzero error status in the response PDU becomes an ErrorException carrying the
            // receiver address and the response.
            if (response.Pdu().ErrorStatus.ToInt32() != 0) // != ErrorCode.NoError
            {
                throw ErrorException.Create(
                    "error in response",
                    receiver.Address,
                    response);
            }

            // Keys are the returned OIDs, which for GetNext are the successors of the requested
            // ones. A null Data value is stored as null.
            return response.Pdu().Variables.ToDictionary(v => v.Id?.ToString(), v => v.Data?.ToString());
        }
    }
}
