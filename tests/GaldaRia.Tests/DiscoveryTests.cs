/*
 * Checks discovery over the printer protocol on the test network. Detect starts listening, runs a
 * broadcast or directed scan, collects each reported device by IP address and polls for up to 5 s
 * until its stop condition holds. The file also checks the model query against a silent address
 * and the exact-match model blacklist.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GaldaRia.MivolixNet.ENPC;
using Xunit;

namespace GaldaRia.Tests
{
    /// <summary>
    /// Discovery against the stand-in printers: run inside stubs/network.sh (see the README).
    /// </summary>
    public class DiscoveryTests
    {
        private static ConcurrentDictionary<string, MivolixNetDevice> Detect(Action<MivolixNetProtocolAPI> scan, Func<ConcurrentDictionary<string, MivolixNetDevice>, bool> done)
        {
            var api = new MivolixNetProtocolAPI();
            var found = new ConcurrentDictionary<string, MivolixNetDevice>();
            // Replies may be reported on other threads, hence the concurrent dictionary. A later
            // report for the same address replaces the earlier one.
            api.OnDeviceDetected += device => found[device.IPAddress] = device;
            // Listening starts before the scan so that early replies are caught.
            api.StartListening();
            scan(api);
            var watch = Stopwatch.StartNew();
            while (!done(found) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(100);
            }
            return found;
        }

        [Fact]
        public void BroadcastFindsThePrintersWithTheirModels()
        {
            var found = Detect(api => api.Scan(), f => f.ContainsKey("10.77.0.11") && f.ContainsKey("10.77.0.12"));

            var printer = found["10.77.0.11"];
            Assert.Equal("TM-T88VI-0A1B2C", printer.DeviceID);
            Assert.Equal("TM-T88VI", printer.Model);
            Assert.Equal("00-26-AB-0A-1B-2C", printer.MAC);
            Assert.Equal("01.00", printer.HardwareVersion);
            Assert.Equal("01.20", printer.SoftwareVersion);
            Assert.Equal("TM-m30", found["10.77.0.12"].Model);
        }

        [Fact]
        public void DirectedScanFindsOnlyThatPrinter()
        {
            // The stop condition never holds, so the full 5 s pass, and a reply from any other
            // printer would appear among the keys.
            var found = Detect(api => api.Scan(IPAddress.Parse("10.77.0.12")), f => false);

            Assert.Equal(new[] { "10.77.0.12" }, found.Keys.ToArray());
        }

        [Fact]
        public void AModelQueryThatNoPrinterAnswersFails()
        {
            // Runs on a worker so that Wait can give up after 10 s. The failure arrives as a
            // SocketException wrapped by the task.
            var query = Task.Run(() => MivolixNetProtocolAPI.GetDeviceType("10.77.0.99"));

            var error = Assert.Throws<AggregateException>(() => query.Wait(10000));
            Assert.IsType<SocketException>(error.InnerException);
        }

        [Theory]
        [InlineData("TM-T88V", true)]
        [InlineData("TM-T88IV", true)]
        [InlineData("TM-T88VI", false)]
        [InlineData("tm-t88v", false)]
        public void OnlyExactModelNamesAreBlacklisted(string model, bool blacklisted)
        {
            // Matching is exact and case-sensitive, so a longer name that starts with a listed one
            // is not blocked.
            Assert.Equal(blacklisted, Device.IsBlacklisted(model));
        }
    }
}
