/*
 * A UdpClient bound to the given endpoint at construction, carrying an optional caller-defined
 * Tag.
 */
using System.Net;
using System.Net.Sockets;

namespace GaldaRia.MivolixNet.ENPC
{
    public class UdpClientExt : UdpClient
    {
        public UdpClientExt(IPEndPoint ipEndPoint, object tag = null) : base(ipEndPoint)
        {
            Tag = tag;
        }
        public object Tag { get; set; }
    }
}
