/*
 * Checks the configuration rules of MivolixDeviceConfigHelper on devices and configurations built
 * in memory, without contacting any printer. Each test deserializes the unconfigured web
 * configuration afresh and passes it, with a serial number and a customer, through
 * FixEposWebConfig or FixEposNetConfig. It then compares the returned copy and the list of change
 * lines. GetPrinterChanges and ValidatePrinter are checked on whole devices assembled by Device.
 * One test checks how WebConfigSettings forwards PropertyChanged from its nested sections.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using GaldaRia.Epos.WebConfig;
using GaldaRia.MivolixNet;
using GaldaRia.MivolixNet.ENPC;
using Newtonsoft.Json;
using Xunit;

namespace GaldaRia.Tests
{
    /// <summary>
    /// The rules behind the update and validation jobs, on devices built in memory.
    /// </summary>
    public class ConfigHelperTests
    {
        /// <summary>
        /// The one serial number shared by the network data, the fix calls and the last validation
        /// check, where a password equal to it makes a configured device Invalid again.
        /// </summary>
        private const string Serial = "X4YF012345";

        /// <summary>
        /// Settings as the printer reports them before setup: every service OFF and every URL, ID
        /// and update minute empty. All values are strings, so intervals and minutes are compared
        /// as text.
        /// </summary>
        private const string UnconfiguredWebConfig = @"{""Setting"": {
            ""DocumentPath"": {""UserWebAppPath"": """", ""WebConfigPath"": ""/""},
            ""PHP"": {""TimeDifference"": ""0"", ""TimeZone"": ""UTC""},
            ""ServerDirectPrint"": {""Active"": ""OFF"", ""ID"": """", ""Interval1"": ""5"", ""Name"": """", ""Url1"": """", ""UseServerAuthentication"": ""OFF"", ""UseUrlEncode"": ""OFF""},
            ""StatusNotification"": {""Active"": ""OFF"", ""ID"": """", ""Interval"": ""10"", ""Name"": """", ""Url"": """", ""UseServerAuthentication"": ""OFF"", ""UseUrlEncode"": ""OFF""},
            ""WebContentsUpdater"": {""Active"": ""OFF"", ""Minute"": """", ""Url"": """"},
            ""ePOS-Print"": {""Active"": ""OFF""}}}";

        /// <summary>
        /// Every call deserializes a new web config, so tests never share one instance.
        /// softwareVersion drives the firmware check in ValidatePrinter, and ipFlags drives the
        /// addressing rules. The network data uses the model-specific type, which is the only type
        /// whose addressing FixEposNetConfig changes.
        /// </summary>
        private static MivolixDevice Device(string softwareVersion = "01.20", IPFlags ipFlags = IPFlags.Auto)
        {
            var netDevice = new MivolixNetDevice("192.0.2.5") { Model = "TM-T88VI", SoftwareVersion = softwareVersion };
            return new MivolixDevice(netDevice, new Control())
            {
                Customer = "acme",
                MivolixNetConfig = new MivolixNetDataTM_T88VI("TM-T88VI", Serial, "00-26-AB-0A-1B-2C", TimeSpan.FromMinutes(5), "TM-T88VI-0A1B2C", "01.20") { IPFlags = ipFlags },
                MivolixWebConfig = JsonConvert.DeserializeObject<MivolixWebConfig>(UnconfiguredWebConfig),
            };
        }

        [Theory]
        [InlineData("Acme", "https://acme.printers.example")]
        [InlineData("print.acme.test", "https://print.acme.test")]
        [InlineData("https://print.acme.test", "https://print.acme.test")]
        [InlineData("print.acme.test:8080", "http://print.acme.test:8080")]
        public void WebConfigPointsAtTheCustomersServer(string customer, string server)
        {
            var original = JsonConvert.DeserializeObject<MivolixWebConfig>(UnconfiguredWebConfig);

            // The result is a new object, and every change is reported as a path line of the form
            // "Section  >  Property:  old -> new", with two spaces around each separator.
            var fixedConfig = MivolixDeviceConfigHelper.FixEposWebConfig(original, Serial, customer, out var changes);

            Assert.Equal(server + "/Printer/EposDirectPrint", fixedConfig.Setting.ServerDirectPrint.Url1);
            Assert.Equal(server + "/Printer/EposUpdate.zip", fixedConfig.Setting.WebContentsUpdater.Url);
            // The old value is empty, so nothing stands between the colon and the arrow.
            Assert.Contains("Setting  >  ServerDirectPrint  >  Url1:  -> " + server + "/Printer/EposDirectPrint", changes);
            // The input stays unchanged because the fixes are applied to a copy.
            Assert.Equal("", original.Setting.ServerDirectPrint.Url1);
        }

        [Fact]
        public void UpdateMinuteComesFromTheSerialNumbersStableHash()
        {
            var config = JsonConvert.DeserializeObject<MivolixWebConfig>(UnconfiguredWebConfig);

            // Reusing one config for both calls shows that the first call does not leave its
            // minute in the input. The minute depends only on the serial number, so a given serial
            // always gets the same one.
            Assert.Equal("58", MivolixDeviceConfigHelper.FixEposWebConfig(config, Serial, "acme", out _).Setting.WebContentsUpdater.Minute);
            Assert.Equal("22", MivolixDeviceConfigHelper.FixEposWebConfig(config, "X9TEST0001", "acme", out _).Setting.WebContentsUpdater.Minute);
        }

        [Fact]
        public void AReplacedSectionNoLongerReportsItsChanges()
        {
            // Once a section is replaced, only the new section's edits are forwarded. The name is
            // prefixed with the section and the same separator used in the change lines.
            var settings = new WebConfigSettings();
            var replaced = new ServerDirectPrint { Url1 = "https://old.printers.example" };
            settings.ServerDirectPrint = replaced;
            settings.ServerDirectPrint = new ServerDirectPrint { Url1 = "" };
            var names = new System.Collections.Generic.List<string>();
            // Subscribing after the swap keeps the swap's own notifications out of the list, so
            // only the two edits below could add names.
            settings.PropertyChanged += (s, p) => names.Add(p.PropertyName);

            // An edit on the detached section must raise nothing.
            replaced.Url1 = "https://other.printers.example";
            settings.ServerDirectPrint.Url1 = "https://acme.printers.example";

            Assert.Equal(new[] { "ServerDirectPrint  >  Url1" }, names);
        }

        [Fact]
        public void ManualAddressingStaysUnlessTheServerChanges()
        {
            var manual = new MivolixNetDataTM_T88VI("TM-T88VI", Serial, "00-26-AB-0A-1B-2C", TimeSpan.Zero, "id", "01.20") { IPFlags = IPFlags.Manual };

            // With reset false, Manual addressing is kept. With reset true, it becomes Auto and
            // the hostname becomes the serial number.
            var kept = (MivolixNetDataTM_T88VI)MivolixDeviceConfigHelper.FixEposNetConfig(manual, Serial, false, out var keptChanges);
            var reset = (MivolixNetDataTM_T88VI)MivolixDeviceConfigHelper.FixEposNetConfig(manual, Serial, true, out var resetChanges);

            Assert.Equal(IPFlags.Manual, kept.IPFlags);
            Assert.DoesNotContain(keptChanges, c => c.StartsWith("IPFlags"));
            Assert.Equal(IPFlags.Auto, reset.IPFlags);
            Assert.Contains("IPFlags: Manual -> Auto", resetChanges);
            Assert.Equal(Serial, reset.Hostname);
        }

        [Fact]
        public void OtherModelsKeepTheirNetworkSettings()
        {
            // The base network data type passes through untouched even with reset true: no change
            // lines and an equal result.
            var data = new MivolixNetData("TM-m30", "X3ZB067890", "00-26-AB-3D-4E-5F", TimeSpan.Zero, "id", "01.30");

            var result = MivolixDeviceConfigHelper.FixEposNetConfig(data, "X3ZB067890", true, out var changes);

            Assert.Empty(changes);
            Assert.Equal(data, result);
        }

        [Fact]
        public void MovingToAnotherServerResetsManualAddressing()
        {
            var device = Device(ipFlags: IPFlags.Manual);
            // As in the update flow, a Url1 that differs from the customer's server counts as a
            // server change, and the reset flag then turns Manual into Auto.
            device.MivolixWebConfig.Setting.ServerDirectPrint.Url1 = "https://other.printers.example/Printer/EposDirectPrint";

            var changes = MivolixDeviceConfigHelper.GetPrinterChanges(device);

            Assert.Contains("IPFlags: Manual -> Auto", changes);
        }

        [Fact]
        public void ValidationNamesOldFirmwareRefusedLoginsAndPendingChanges()
        {
            // Firmware 01.10 with the default login is Unauthorized, just as a refused login is.
            var oldFirmware = Device(softwareVersion: "01.10");
            oldFirmware.Credentials = new NetworkCredential("mivolix", "mivolix");
            Assert.Equal(StateEnum.Unauthorized, MivolixDeviceConfigHelper.ValidatePrinter(oldFirmware));

            var refused = Device();
            refused.CredentialsInvalid = true;
            Assert.Equal(StateEnum.Unauthorized, MivolixDeviceConfigHelper.ValidatePrinter(refused));

            var unconfigured = Device();
            // The factory web config alone is Invalid. Only after both fixes, with the device's
            // own serial and customer, is it Valid.
            Assert.Equal(StateEnum.Invalid, MivolixDeviceConfigHelper.ValidatePrinter(unconfigured));

            var configured = Device();
            configured.MivolixWebConfig = MivolixDeviceConfigHelper.FixEposWebConfig(configured.MivolixWebConfig, Serial, "acme", out _);
            configured.MivolixNetConfig = MivolixDeviceConfigHelper.FixEposNetConfig(configured.MivolixNetConfig, Serial, false, out _);
            Assert.Equal(StateEnum.Valid, MivolixDeviceConfigHelper.ValidatePrinter(configured));

            // A password equal to the serial number is the factory login, so an otherwise
            // configured device turns Invalid.
            configured.Credentials = new NetworkCredential("mivolix", Serial);
            Assert.Equal(StateEnum.Invalid, MivolixDeviceConfigHelper.ValidatePrinter(configured));
        }
    }
}
