/*
 * Runs a printer row's jobs end to end against printers answering on a test network, with each
 * address set up differently (factory login, refused login, no answer). ReloadData reads the
 * login, network and web settings and sets State through ValidatePrinter. Update writes the fixed
 * configurations, after which the row turns Valid without further calls. Reboot and Refresh
 * restart a printer and reload it. State changes asynchronously, so the update test polls it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GaldaRia.Epos.WebConfig;
using GaldaRia.MivolixNet;
using GaldaRia.MivolixNet.ENPC;
using GaldaRia.MivolixNet.Web;
using Xunit;

namespace GaldaRia.Tests
{
    /// <summary>
    /// The jobs of a printer row against the stand-in printers: run inside stubs/network.sh with
    /// tests/printers (see the README).
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Runs once, before any test builds its first Control.
        /// </summary>
        static DeviceJobTests()
        {
            // The owner control would otherwise install a WinForms context on the test thread, and
            // the awaits below would wait for a message loop that tests don't run.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        private static MivolixDevice Device(string ip, string model)
        {
            var netDevice = new MivolixNetDevice(ip) { Model = model, SoftwareVersion = "01.20" };
            // ValidatePrinter is the rule ReloadData uses to set State, so the states asserted
            // here match those of the helper tests.
            return new MivolixDevice(netDevice, new Control()) { ValidationMethod = MivolixDeviceConfigHelper.ValidatePrinter };
        }

        private static async Task<MivolixDevice> Loaded(string ip, string model)
        {
            var device = Device(ip, model);
            // The true flag forces the reload even while the row is busy, as
            // ReloadWaitsForARunningUpdateUnlessForced shows.
            await device.ReloadData(CancellationToken.None, true);
            return device;
        }

        [Fact]
        public async Task LoadFindsTheFactoryLoginAndNetworkSettingsOfATM_T88VI()
        {
            var device = await Loaded("10.77.0.11", "TM-T88VI");

            // A factory printer loads without a message but is Invalid. The login found uses the
            // serial number as its password, and no customer is known because the direct-print URL
            // is empty.
            Assert.Equal(StateEnum.Invalid, device.State);
            Assert.Null(device.Message);
            Assert.Equal("X4YF012345", device.Credentials.Password);
            Assert.False(device.CredentialsInvalid);
            var net = Assert.IsType<MivolixNetDataTM_T88VI>(device.MivolixNetConfig);
            Assert.Equal("X4YF012345", net.SerialNumber);
            Assert.Equal("00-26-AB-0A-1B-2C", net.MacAddress);
            Assert.Equal("10.77.0.11", net.IPAddress);
            // The flags form a bit set, and this printer reports Auto and APIPA together.
            Assert.Equal(IPFlags.Auto | IPFlags.APIPA, net.IPFlags);
            Assert.Equal("0.0.0.0", net.DnsServer1);
            Assert.True(net.Uptime > TimeSpan.Zero);
            Assert.Null(device.Customer);
            Assert.Contains("Authentication update required", MivolixDeviceConfigHelper.GetPrinterChanges(device));
            // Reads the same flags as a raw int over SNMP, so the web and SNMP views must agree.
            Assert.Equal((int)(IPFlags.Auto | IPFlags.APIPA), SnmpHelper.GetRequest<int>("10.77.0.11", "mivolix", "1.3.6.1.4.1.1248.3.1.3.1.1.21.0"));
        }

        [Fact]
        public async Task LoadReadsAnotherModelWithTheDefaultLogin()
        {
            var device = await Loaded("10.77.0.12", "TM-m30");

            Assert.Equal(StateEnum.Invalid, device.State);
            // Another model keeps the default password and the base network data type. Its web
            // config has no PHP section, so that property stays null.
            Assert.Equal("mivolix", device.Credentials.Password);
            var net = Assert.IsType<MivolixNetData>(device.MivolixNetConfig);
            Assert.Equal("TM-m30", net.Model);
            Assert.Null(device.MivolixWebConfig.Setting.PHP);
            // Reading the printer leaves certificate checks in force for the whole program.
            var callback = ServicePointManager.ServerCertificateValidationCallback;
            // Passes when no callback is set or when the callback rejects a chain error.
            Assert.False(callback?.Invoke(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors) ?? false);
        }

        [Fact]
        public async Task ACancelledLoginCheckStopsAtOnce()
        {
            var watch = Stopwatch.StartNew();

            // A token that is already cancelled must throw before any network wait. The 5000 ms
            // bound catches a call that waits out a timeout instead.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => WebConfigAPI.TestCredentials("10.77.0.12", new NetworkCredential("mivolix", "mivolix"), new CancellationToken(true), true));
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public async Task RefusedLoginIsUnauthorizedAndTheCustomerIsTheServerUrl()
        {
            var device = await Loaded("10.77.0.22", "TM-m30");

            Assert.True(device.CredentialsInvalid);
            Assert.Equal(StateEnum.Unauthorized, device.State);
            // This printer's server is not under the fixed domain, so the customer is the server
            // URL itself. In the update test, by contrast, the URL maps back to the short name.
            Assert.Equal("https://print.acme.test", device.Customer);
        }

        [Fact]
        public async Task UpdateConfiguresThePrinterUntilItIsValid()
        {
            var device = await Loaded("10.77.0.21", "TM-T88VI");
            device.Customer = "acme";
            var serialNumber = device.MivolixNetConfig.SerialNumber;
            var factoryPassword = device.Credentials.Password;
            var logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GaldaRia.log");
            // Remembers the log length so that only the lines written by this update are searched.
            var logStart = File.ReadAllText(logFile).Length;
            var webConfig = MivolixDeviceConfigHelper.FixEposWebConfig(device.MivolixWebConfig, serialNumber, device.Customer, out var changes);
            // A change to Url1 marks a move to a new server, and only then does FixEposNetConfig
            // reset the addressing.
            var reset = changes.Any(c => c.Contains("ServerDirectPrint  >  Url1"));
            var netConfig = MivolixDeviceConfigHelper.FixEposNetConfig(device.MivolixNetConfig, serialNumber, reset, out _);

            // Update returns before the printer has finished, and State turns Valid later. So it
            // is polled every 100 ms for up to 20 s.
            await device.Update(device.MivolixNetDevice.IPAddress, webConfig, netConfig);
            var watch = Stopwatch.StartNew();
            while (device.State != StateEnum.Valid && watch.ElapsedMilliseconds < 20000)
            {
                await Task.Delay(100);
            }

            Assert.Equal(StateEnum.Valid, device.State);
            // The update also replaces the factory password with the default one.
            Assert.Equal("mivolix", device.Credentials.Password);
            // The old and new password sent to change the login stay out of the log.
            Assert.DoesNotContain(factoryPassword, File.ReadAllText(logFile).Substring(logStart));

            // Started again, the program finds the printer configured and its customer.
            var restarted = await Loaded("10.77.0.21", "TM-T88VI");
            Assert.Equal(StateEnum.Valid, restarted.State);
            Assert.Equal("acme", restarted.Customer);
            var net = (MivolixNetDataTM_T88VI)restarted.MivolixNetConfig;
            // The fixed network settings survive a fresh load: Auto addressing only, the DNS
            // server and a 60-minute time offset.
            Assert.Equal(IPFlags.Auto, net.IPFlags);
            Assert.Equal("1.1.1.1", net.DnsServer1);
            Assert.Equal(60, net.TimeServerDiffMinutes);
            Assert.Equal("https://acme.printers.example/Printer/EposDirectPrint", restarted.MivolixWebConfig.Setting.ServerDirectPrint.Url1);

            // A time zone west of UTC goes out as a minus sign with a positive offset.
            net.TimeServerDiffMinutes = -90;
            // Writes the network settings directly with the restarted row's credentials, and a
            // fresh load then reads the offset back.
            MivolixNetWebAPI.Update("10.77.0.21", net, restarted.Credentials);
            Assert.Equal(-90, ((MivolixNetDataTM_T88VI)(await Loaded("10.77.0.21", "TM-T88VI")).MivolixNetConfig).TimeServerDiffMinutes);
        }

        [Fact]
        public async Task RebootRestartsThePrinterAndTheNextScanReloadsIt()
        {
            var device = await Loaded("10.77.0.12", "TM-m30");
            var before = device.MivolixNetConfig.Uptime;

            device.Reboot(false);
            // Rebooting is set at once, before the printer comes back.
            Assert.Equal(StateEnum.Rebooting, device.State);
            // Refresh with the same network device acts like the next scan finding the printer. It
            // reloads, so Uptime starts below the earlier reading and State is computed anew.
            await device.Refresh(device.MivolixNetDevice);

            Assert.Equal(StateEnum.Invalid, device.State);
            Assert.True(device.MivolixNetConfig.Uptime < before);
        }

        [Fact]
        public async Task ReloadWaitsForARunningUpdateUnlessForced()
        {
            var device = Device("10.77.0.12", "TM-m30");
            device.State = StateEnum.Updating;

            // Without force, a reload during Updating does nothing: State stays unchanged and no
            // network config is read.
            await device.ReloadData(CancellationToken.None, false);
            Assert.Equal(StateEnum.Updating, device.State);
            Assert.Null(device.MivolixNetConfig);

            await device.ReloadData(CancellationToken.None, true);
            Assert.Equal(StateEnum.Invalid, device.State);
            Assert.NotNull(device.MivolixNetConfig);
        }

        [Fact]
        public async Task APrinterThatDoesNotAnswerIsOffline()
        {
            // An address that never answers gives Offline and a null network config rather than an
            // exception.
            var device = await Loaded("10.77.0.99", "TM-m30");

            Assert.Equal(StateEnum.Offline, device.State);
            Assert.Null(device.MivolixNetConfig);
        }
    }
}
