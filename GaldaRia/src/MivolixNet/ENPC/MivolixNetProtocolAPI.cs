/*
 * Discovers printers on the local IPv4 networks over UDP. StartListening must run first: it binds
 * one client per non-loopback IPv4 address and starts an asynchronous receive loop on each, and
 * Scan then sends a 14-byte query through those clients, either as a broadcast or to one address.
 * Replies reach clientCallback, which records one device per sender endpoint, fills IDs and
 * versions from a 'p' reply and asks that sender for its type, then raises OnDeviceDetected when a
 * 'q' reply supplies the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GaldaRia.MivolixNet.ENPC
{
    /// <summary>
    /// Mivolix Standard Protocol (ENPC)
    /// </summary>
    /// <remarks>
    /// https://download3.ebz.mivolix.net/dsc/f/03/00/09/01/13/4399e7ad355901267aec3c0c4c5000d98bf3bddb/more/spec/MIVOLIX-Net%20Printer%20Control%20Protocol(2nd_eng)_rev03.pdf
    /// </remarks>
    public class MivolixNetProtocolAPI
    {
        /// <summary>
        /// Destination UDP port of every query, whether broadcast, directed or sent by the static
        /// type query.
        /// </summary>
        private const int DSTPORT = 3289;

        /// <summary>
        /// Devices found so far, keyed by the sender endpoint text, which is address plus port;
        /// lookups and inserts happen under a lock because receive callbacks from several clients
        /// can run on different threads.
        /// </summary>
        private readonly Dictionary<string, MivolixNetDevice> _eposDevices;

        /// <summary>
        /// Invoked from the socket callback thread, not the UI thread, so handlers that touch
        /// controls must marshal.
        /// </summary>
        public event Action<MivolixNetDevice> OnDeviceDetected;
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Holds only the clients that bound successfully; Scan sends through these alone, so it
        /// sends nothing before StartListening.
        /// </summary>
        private readonly List<UdpClientExt> _udpClients;

        public MivolixNetProtocolAPI()
        {
            _eposDevices = new Dictionary<string, MivolixNetDevice>();
            _udpClients = new List<UdpClientExt>();
            _cts = new CancellationTokenSource(5 * 1000);
        }

        public void StartListening()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Each failed bind lowers the port by 1001, and the value carries over to the next
            // address instead of resetting, so attempts run 65201, 64200, 63199 and so on.
            int port = 65201;
            foreach (var localAddress in host.AddressList.Where(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address)))
            {
                bool bound = false;
                // The first success starts the receive loop and ends the retries for that address.
                for (int i= 0; i<50; i++)//iterating 50 times
                {
                    try
                    {
                        var udpClient = new UdpClientExt(new IPEndPoint(localAddress, port));
                        udpClient.BeginReceive(clientCallback, udpClient);
                        _udpClients.Add(udpClient);
                        bound = true;
                        break;
                    }
                    catch(System.Exception ex)
                    {
                        // Any exception from creating or binding the client counts as a failed
                        // bind.
                        port -= 1001;
                    }
                }
                // After 50 failures the user sees a modal warning and that address gets no client.
                if (!bound)
                    MessageBox.Show("Can't listen on network " + localAddress, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        public void Scan()
        {
            // The request is the six-character tag at the front followed by zero bytes.
            var cmd = new byte[14];
            Encoding.UTF8.GetBytes("EPSONP", 0, 6, cmd, 0);
            foreach (var udpClient in _udpClients)
            {
                try
                {
                    // A send failure on one client is ignored, so the remaining clients still
                    // broadcast.
                    udpClient.Send(cmd, cmd.Length, new IPEndPoint(IPAddress.Broadcast, DSTPORT));
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void Scan(System.Net.IPAddress ipAddress)
        {
            var cmd = new byte[14];
            Encoding.UTF8.GetBytes("EPSONP", 0, 6, cmd, 0);
            foreach (var udpClient in _udpClients)
            {
                // Only clients whose local address shares its first byte with the target send,
                // e.g. a client on 10.x sends to a 10.x target; several matching clients each send
                // a copy.
                var localIp = ((IPEndPoint)udpClient.Client.LocalEndPoint).Address.GetAddressBytes();
                var ipAddr = ipAddress.GetAddressBytes();
                if (localIp[0] == ipAddr[0])
                {
                    udpClient.Send(cmd, cmd.Length, new IPEndPoint(ipAddress, DSTPORT));
                }
            }
        }

        /// <summary>
        /// Blocking query that uses its own socket on the fixed port 65203. It waits up to 5
        /// seconds for a reply and then throws a SocketException, and two concurrent calls cannot
        /// both bind that port.
        /// </summary>
        public static string GetDeviceType(string ipAddress)
        {
            var cmd = new byte[14];
            Encoding.UTF8.GetBytes("EPSONQ", 0, 6, cmd, 0);
            cmd[6] = 3;
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.Client.ReceiveTimeout = 5000;
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 65203));

                udpClient.Send(cmd, cmd.Length, ipAddress, DSTPORT);
                IPEndPoint remoteEndPoint = new IPEndPoint(0L, 0);

                byte[] data = udpClient.Receive(ref remoteEndPoint);
                // The model text runs from byte 19 up to the next zero byte; with no zero after
                // byte 19, IndexOf returns -1 and the negative length throws.
                return Encoding.UTF8.GetString(data, 19, Array.IndexOf<byte>(data, 0, 19) - 19);
            }
        }

        private void clientCallback(IAsyncResult ar)
        {
            try
            {
                UdpClient udpClient = (UdpClient)ar.AsyncState;
                _cts.CancelAfter(3*1000);

                IPEndPoint remoteEndPoint = new IPEndPoint(0L, 0);

                byte[] bytes;
                try
                {
                    bytes = udpClient.EndReceive(ar, ref remoteEndPoint);
                }
                catch (SocketException)
                {
                    // A failed receive, such as a reset after a send to an unreachable host,
                    // keeps the listener going.
                    udpClient.BeginReceive(clientCallback, udpClient);
                    return;
                }




                // Re-arming right after EndReceive keeps one receive pending per client, even when
                // this packet is rejected below.
                if (remoteEndPoint == null) return;
                udpClient.BeginReceive(clientCallback, udpClient);//async read


                // The first five bytes must match the tag prefix; byte 5 then names the reply
                // kind.
                string header = Encoding.UTF8.GetString(bytes, 0, 5);
                if (header != "EPSON")
                {
                    Log.WriteLine(LogLevel.Error, "Unknown header: " + header.Substring(0, 5));
                    return;
                }

                int type = bytes[5];
                MivolixNetDevice mivolixNetDevice;
                lock (_eposDevices)
                {
                    // The first reply from an endpoint creates the device, and later replies from
                    // it update that same object.
                    if (!_eposDevices.TryGetValue(remoteEndPoint.ToString(), out mivolixNetDevice))
                    {
                        mivolixNetDevice = new MivolixNetDevice(remoteEndPoint.Address.ToString());
                        _eposDevices.Add(remoteEndPoint.ToString(), mivolixNetDevice);
                    }
                }
                switch (type)
                {
                    case 'p':
                        // The ID is zero-terminated text from byte 14; each version is two bytes
                        // shown as hex joined by dots, e.g. 01 0A gives 01.0A, and the MAC is six
                        // hex pairs joined by dashes.
                        mivolixNetDevice.DeviceID = Encoding.UTF8.GetString(bytes, 14, Array.IndexOf<byte>(bytes, 0, 14) - 14);
                        mivolixNetDevice.HardwareVersion = BitConverter.ToString(bytes, 50, 2).Replace("-", ".");
                        mivolixNetDevice.SoftwareVersion = BitConverter.ToString(bytes, 52, 2).Replace("-", ".");
                        mivolixNetDevice.MAC = BitConverter.ToString(bytes, 54, 6);
                        // Sends the type query through this same client, so the 'q' answer comes
                        // back on this receive loop.
                        GetDeviceType(remoteEndPoint.Address?.ToString(), udpClient);
                        break;

                    case 'q':
                        mivolixNetDevice.Model = Encoding.UTF8.GetString(bytes, 19, Array.IndexOf<byte>(bytes, 0, 19) - 19);
                        // Only a 'q' reply announces a device, and a repeated 'q' raises the event
                        // again for the same object.
                        OnDeviceDetected?.Invoke(mivolixNetDevice);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unlike the static overload this only sends; clientCallback handles the answer.
        /// </summary>
        private void GetDeviceType(string ipAddress, UdpClient udpClient)
        {
            var cmd = new byte[14];
            Encoding.UTF8.GetBytes("EPSONQ", 0, 6, cmd, 0);
            cmd[6] = 3;
            udpClient.Send(cmd, cmd.Length, ipAddress, DSTPORT);
        }
    }
}
