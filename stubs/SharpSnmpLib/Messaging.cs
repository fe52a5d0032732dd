// Stand-in for SharpSnmpLib (Lextm.SharpSnmpLib.Messaging), which NuGet does not serve here: SNMP v1
// GetRequest and GetNextRequest over UDP, written from the calls GaldaRia's SnmpHelper makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ISnmpMessage
    {
        SnmpPdu Pdu();
    }

    public sealed class SnmpPdu
    {
        internal SnmpPdu(byte type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            Type = type;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        internal byte Type { get; }

        public Integer32 RequestId { get; }

        public Integer32 ErrorStatus { get; }

        public Integer32 ErrorIndex { get; }

        public IList<Variable> Variables { get; }
    }

    /// <summary>
    /// One SNMP v1 message: version, community and PDU.
    /// </summary>
    public class SnmpMessage : ISnmpMessage
    {
        internal const byte GetRequest = 0xA0;
        internal const byte GetNextRequest = 0xA1;
        internal const byte Response = 0xA2;

        private readonly VersionCode _version;
        private readonly OctetString _community;
        private readonly SnmpPdu _pdu;

        internal SnmpMessage(VersionCode version, OctetString community, SnmpPdu pdu)
        {
            _version = version;
            _community = community;
            _pdu = pdu;
        }

        public SnmpPdu Pdu() => _pdu;

        public byte[] ToBytes()
        {
            var bindings = _pdu.Variables.Select(v => Ber.Encode(Ber.Sequence, new[] { v.Id.ToBytes(), v.Data.ToBytes() }));
            var pdu = Ber.Encode(_pdu.Type, new[]
            {
                _pdu.RequestId.ToBytes(),
                _pdu.ErrorStatus.ToBytes(),
                _pdu.ErrorIndex.ToBytes(),
                Ber.Encode(Ber.Sequence, bindings)
            });
            return Ber.Encode(Ber.Sequence, new[] { new Integer32((int)_version).ToBytes(), _community.ToBytes(), pdu });
        }

        internal static SnmpMessage Parse(byte[] data)
        {
            var offset = 0;
            var message = Ber.ReadAll(Ber.Read(data, ref offset).contents);
            var pdu = Ber.ReadAll(message[2].contents);
            var variables = Ber.ReadAll(pdu[3].contents)
                .Select(binding => Ber.ReadAll(binding.contents))
                .Select(pair => new Variable((ObjectIdentifier)Ber.Decode(pair[0].tag, pair[0].contents), Ber.Decode(pair[1].tag, pair[1].contents)))
                .ToList();
            return new SnmpMessage(
                (VersionCode)Ber.ToLong(message[0].contents, true),
                new OctetString(message[1].contents),
                new SnmpPdu(message[2].tag, (int)Ber.ToLong(pdu[0].contents, true), (int)Ber.ToLong(pdu[1].contents, true), (int)Ber.ToLong(pdu[2].contents, true), variables));
        }

        /// <summary>
        /// Sends the message and waits up to <paramref name="timeout"/> milliseconds for the response
        /// with the same request id; other packets are skipped.
        /// </summary>
        public ISnmpMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            using (var udp = new UdpClient(receiver.AddressFamily))
            {
                var bytes = ToBytes();
                udp.Send(bytes, bytes.Length, receiver);
                var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (true)
                {
                    var remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (remaining <= 0)
                    {
                        // This is System.TimeoutException, while SharpSnmpLib throws its own
                        // Lextm.SharpSnmpLib.Messaging.TimeoutException, a different type, so a
                        // catch written for one does not see the other.
                        throw new TimeoutException("No SNMP response from " + receiver + " within " + timeout + " ms");
                    }
                    udp.Client.ReceiveTimeout = remaining;
                    byte[] answer;
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        answer = udp.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        continue;
                    }
                    SnmpMessage response;
                    try
                    {
                        response = Parse(answer);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (response._pdu.Type == Response && response._pdu.RequestId.ToInt32() == _pdu.RequestId.ToInt32())
                    {
                        return response;
                    }
                }
            }
        }
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(GetRequest, requestId, 0, 0, variables))
        {
        }
    }

    public sealed class GetNextRequestMessage : SnmpMessage
    {
        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(GetNextRequest, requestId, 0, 0, variables))
        {
        }
    }

    public sealed class ErrorException : Exception
    {
        private ErrorException(string message) : base(message)
        {
        }

        public static ErrorException Create(string message, IPAddress agent, ISnmpMessage body)
        {
            var pdu = body.Pdu();
            return new ErrorException($"{message}: agent {agent}, error status {pdu.ErrorStatus}, error index {pdu.ErrorIndex}");
        }
    }

    public static class Messenger
    {
        private static int _requestId = Environment.TickCount & 0xFFFF;

        /// <summary>
        /// Reads the variables in one GetRequest. Throws TimeoutException when no answer comes in
        /// time, and ErrorException when the agent answers with an error status.
        /// </summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            var request = new GetRequestMessage(Interlocked.Increment(ref _requestId), version, community, variables);
            var response = request.GetResponse(timeout, endpoint);
            if (response.Pdu().ErrorStatus.ToInt32() != 0)
            {
                throw ErrorException.Create("error in response", endpoint.Address, response);
            }
            return response.Pdu().Variables;
        }
    }
}
