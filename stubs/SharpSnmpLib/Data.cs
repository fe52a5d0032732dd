// Stand-in for SharpSnmpLib (Lextm.SharpSnmpLib), which NuGet does not serve here: a small SNMP v1
// client written from the calls GaldaRia's SnmpHelper makes. This file holds the SNMP data types and
// their BER encoding; Messaging.cs sends and receives the messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        /// <summary>
        /// Only version 1 is defined here, unlike SharpSnmpLib, whose VersionCode also has V2 (for
        /// v2c) and V3.
        /// </summary>
        V1 = 0
    }

    public interface ISnmpData
    {
        byte[] ToBytes();
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] _arcs;

        public ObjectIdentifier(string text)
        {
            _arcs = text.Split('.').Select(uint.Parse).ToArray();
        }

        internal ObjectIdentifier(byte[] raw)
        {
            var arcs = new List<uint> { (uint)Math.Min(raw[0] / 40, 2), 0 };
            arcs[1] = raw[0] - arcs[0] * 40;
            uint value = 0;
            for (var i = 1; i < raw.Length; i++)
            {
                value = (value << 7) | (uint)(raw[i] & 0x7F);
                if ((raw[i] & 0x80) == 0)
                {
                    arcs.Add(value);
                    value = 0;
                }
            }
            _arcs = arcs.ToArray();
        }

        public byte[] ToBytes()
        {
            var body = new List<byte> { (byte)(_arcs[0] * 40 + _arcs[1]) };
            foreach (var arc in _arcs.Skip(2))
            {
                var groups = new Stack<byte>();
                var value = arc;
                groups.Push((byte)(value & 0x7F));
                while ((value >>= 7) != 0)
                {
                    groups.Push((byte)(0x80 | (value & 0x7F)));
                }
                body.AddRange(groups);
            }
            return Ber.Encode(Ber.ObjectIdentifier, body.ToArray());
        }

        public override string ToString() => string.Join(".", _arcs);
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        internal OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public byte[] GetRaw() => _raw;

        public byte[] ToBytes() => Ber.Encode(Ber.OctetString, _raw);

        public override string ToString() => Encoding.UTF8.GetString(_raw);
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int _value;

        public Integer32(int value)
        {
            _value = value;
        }

        public int ToInt32() => _value;

        public byte[] ToBytes() => Ber.Encode(Ber.Integer, Ber.Signed(_value));

        public override string ToString() => _value.ToString();
    }

    public sealed class TimeTicks : ISnmpData
    {
        private readonly uint _hundredths;

        /// <summary>
        /// This constructor is internal, as are those of IP, Counter32 and Gauge32, so only
        /// decoding creates these values, while in SharpSnmpLib they are public.
        /// </summary>
        internal TimeTicks(uint hundredths)
        {
            _hundredths = hundredths;
        }

        public TimeSpan ToTimeSpan() => TimeSpan.FromMilliseconds(_hundredths * 10.0);

        public byte[] ToBytes() => Ber.Encode(Ber.TimeTicks, Ber.Signed(_hundredths));

        public override string ToString() => ToTimeSpan().ToString();
    }

    /// <summary>
    /// The unsigned 32-bit types (Counter32, Gauge32) share their encoding; the tag tells them apart.
    /// </summary>
    public class Unsigned32 : ISnmpData
    {
        private readonly byte _tag;
        private readonly uint _value;

        internal Unsigned32(byte tag, uint value)
        {
            _tag = tag;
            _value = value;
        }

        public byte[] ToBytes() => Ber.Encode(_tag, Ber.Signed(_value));

        public override string ToString() => _value.ToString();
    }

    public sealed class Counter32 : Unsigned32
    {
        internal Counter32(uint value) : base(Ber.Counter32, value)
        {
        }
    }

    public sealed class Gauge32 : Unsigned32
    {
        internal Gauge32(uint value) : base(Ber.Gauge32, value)
        {
        }
    }

    public sealed class IP : ISnmpData
    {
        private readonly IPAddress _address;

        internal IP(byte[] raw)
        {
            _address = new IPAddress(raw);
        }

        public byte[] ToBytes() => Ber.Encode(Ber.IpAddress, _address.GetAddressBytes());

        public override string ToString() => _address.ToString();
    }

    public sealed class Null : ISnmpData
    {
        public byte[] ToBytes() => Ber.Encode(Ber.Null, new byte[0]);

        public override string ToString() => "Null";
    }

    /// <summary>
    /// Basic Encoding Rules: tag, length and contents, as SNMP v1 uses them.
    /// </summary>
    internal static class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte Null = 0x05;
        public const byte ObjectIdentifier = 0x06;
        public const byte Sequence = 0x30;
        public const byte IpAddress = 0x40;
        public const byte Counter32 = 0x41;
        public const byte Gauge32 = 0x42;
        public const byte TimeTicks = 0x43;

        public static byte[] Encode(byte tag, byte[] contents)
        {
            var result = new MemoryStream();
            result.WriteByte(tag);
            if (contents.Length < 0x80)
            {
                result.WriteByte((byte)contents.Length);
            }
            else
            {
                var length = BitConverter.GetBytes(contents.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                result.WriteByte((byte)(0x80 | length.Length));
                result.Write(length, 0, length.Length);
            }
            result.Write(contents, 0, contents.Length);
            return result.ToArray();
        }

        public static byte[] Encode(byte tag, IEnumerable<byte[]> parts) => Encode(tag, parts.SelectMany(p => p).ToArray());

        /// <summary>
        /// The shortest two's complement form, so an unsigned value with its top bit set gets a
        /// leading zero byte.
        /// </summary>
        public static byte[] Signed(long value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
            {
                bytes.RemoveAt(0);
            }
            return bytes.ToArray();
        }

        public static long ToLong(byte[] contents, bool signed)
        {
            long value = signed && contents.Length > 0 && contents[0] >= 0x80 ? -1 : 0;
            foreach (var b in contents)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>
        /// Reads one element at <paramref name="offset"/> and moves the offset past it.
        /// </summary>
        public static (byte tag, byte[] contents) Read(byte[] data, ref int offset)
        {
            var tag = data[offset++];
            int length = data[offset++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | data[offset++];
                }
            }
            if (length > data.Length - offset)
            {
                throw new InvalidDataException("BER length beyond the end of the data");
            }
            var contents = new byte[length];
            Array.Copy(data, offset, contents, 0, length);
            offset += length;
            return (tag, contents);
        }

        public static List<(byte tag, byte[] contents)> ReadAll(byte[] data)
        {
            var items = new List<(byte, byte[])>();
            var offset = 0;
            while (offset < data.Length)
            {
                items.Add(Read(data, ref offset));
            }
            return items;
        }

        public static ISnmpData Decode(byte tag, byte[] contents)
        {
            switch (tag)
            {
                case Integer:
                    return new Integer32((int)ToLong(contents, true));
                case OctetString:
                    return new OctetString(contents);
                case ObjectIdentifier:
                    return new ObjectIdentifier(contents);
                case IpAddress:
                    return new IP(contents);
                case Counter32:
                    return new Counter32((uint)ToLong(contents, false));
                case Gauge32:
                    return new Gauge32((uint)ToLong(contents, false));
                case TimeTicks:
                    return new TimeTicks((uint)ToLong(contents, false));
                case Null:
                    return new Null();
                default:
                    // Types this switch lacks, such as Counter64, Opaque or the v2 exception
                    // values noSuchObject and endOfMibView, throw here, while SharpSnmpLib decodes
                    // them into their own classes; GetResponse then drops such an answer and keeps
                    // waiting until it times out.
                    throw new InvalidDataException("Unsupported SNMP type 0x" + tag.ToString("X2"));
            }
        }
    }
}
