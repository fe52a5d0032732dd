using GaldaRia;
using GaldaRia.Epos.WebConfig;
using GaldaRia.MivolixNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GaldaRia
{
    public static class MivolixDeviceConfigHelper
    {
        /// <summary>
        /// Async void, so callers cannot await it or see its exceptions; failures inside the try
        /// are reported by message box instead.
        /// </summary>
        public static async void UpdateDeviceConfig(MivolixDevice eposDevice)
        {
            if (eposDevice != null)
            {
                Log.WriteLine(LogLevel.Info, "UpdateDeviceConfig: " + eposDevice.MivolixNetConfig.SerialNumber);
                Log.WriteLine(LogLevel.Info, "UpdateDeviceConfig: Starting update");

                try
                {
                    // Without a customer identifier no server URL can be built, so the user is
                    // asked and cancelling aborts the whole update.
                    if (string.IsNullOrWhiteSpace(eposDevice.Customer))
                    {
                        var first = "printer";
                        if (InputBox.Show("Customer", "Please enter the customer identifier for " + eposDevice.MivolixNetConfig.SerialNumber, ref first) == DialogResult.OK)
                        {
                            eposDevice.Customer = first;
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error, "Updating " + eposDevice.MivolixNetConfig.SerialNumber + " aborted");
                            return;
                        }
                    }

                    var errors = new List<string>();
                    // Models other than TM-T88VI are expected to use the mivolix/mivolix login.
                    if (eposDevice.MivolixNetDevice.Model != "TM-T88VI" && (eposDevice.Credentials.UserName != "mivolix" || eposDevice.Credentials.Password != "mivolix"))
                    {
                        errors.Add("Invalid username/password combination");
                    }

                    var settings2 = MivolixDeviceConfigHelper.FixEposWebConfig(eposDevice.MivolixWebConfig, eposDevice.MivolixNetConfig.SerialNumber, eposDevice.Customer, out var changes);
                    // A changed direct-print URL means the printer is being moved to another
                    // server, which forces the network settings back to automatic addressing.
                    var resetSettings = changes?.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false) ?? false;
                    var eposNetConfig2 = MivolixDeviceConfigHelper.FixEposNetConfig(eposDevice.MivolixNetConfig, eposDevice.MivolixNetConfig.SerialNumber, resetSettings, out List<string> changes2);

                    errors.AddRange(changes);
                    errors.AddRange(changes2);

                    foreach (var e in errors)
                    {
                        Log.WriteLine(LogLevel.Info, e);
                    }
                    Log.WriteLine(LogLevel.Info, "------------");

                    // ConfigureAwait(false) means the code after the update may not run on the UI
                    // thread.
                    await eposDevice.Update(eposDevice.MivolixNetDevice.IPAddress, settings2, eposNetConfig2).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.UnableToUpdate + ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Works on a clone and records every property change as "Name: old -&gt; new"; the
        /// caller's config is left as it was. Returns null when the clone is null.
        /// </summary>
        public static MivolixWebConfig FixEposWebConfig(MivolixWebConfig settings2, string serialNumber, string customer, out List<string> changes2)
        {
            if (serialNumber == null)
            {
                throw new ArgumentNullException("serialNumber");
            }

            if (customer == null)
            {
                throw new ArgumentNullException("customer");
            }
            // The customer is lowercased, so "Acme" and "acme" give the same URL.
            customer = customer.ToLowerInvariant();
            var url = "https://" + customer + ".printers.example";

            if (customer.Contains("."))
            {
                if (customer.Contains("http"))
                {
                    url = customer;
                }
                else if (customer.Contains(":"))
                {
                    url = "http://" + customer;
                }
                else
                {
                    url = "https://" + customer;
                }
            }

            var changes = new Dictionary<string, string>();

            var copy_settings2 = settings2.Clone();

            // Later changes to the same property overwrite earlier ones, so each property appears
            // once in the list.
            void WebConfig_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs p)
            {
                changes[p.PropertyName] = ((PropertyChangedExtendedEventArgs)p).OldValue?.ToString() + " -> " +
                    ((PropertyChangedExtendedEventArgs)p).NewValue?.ToString();
            }

            if (copy_settings2 != null)
            {
                copy_settings2.PropertyChanged += WebConfig_PropertyChanged;

                if (copy_settings2.Setting.WebContentsUpdater != null)
                {
                    // The minute comes from the serial number, so printers spread their daily
                    // downloads across the hour and each printer always gets the same minute.
                    // Math.Abs of int.MinValue throws OverflowException.
                    int serialSeed = Math.Abs(Lorlaren.Hashing.GetStableHashCode(serialNumber));

                    copy_settings2.Setting.WebContentsUpdater.Active = "ON";
                    copy_settings2.Setting.WebContentsUpdater.Schedule = "Daily";
                    copy_settings2.Setting.WebContentsUpdater.Day = "1";
                    copy_settings2.Setting.WebContentsUpdater.Hour = "2";
                    copy_settings2.Setting.WebContentsUpdater.Minute = (serialSeed % 60).ToString();
                    copy_settings2.Setting.WebContentsUpdater.Name = serialNumber;
                    copy_settings2.Setting.WebContentsUpdater.TimeInterval = "1";
                    copy_settings2.Setting.WebContentsUpdater.Url = url + "/Printer/EposUpdate.zip";
                    copy_settings2.Setting.WebContentsUpdater.UseServerAuthentication = "OFF";
                }

                copy_settings2.Setting.ServerDirectPrint.Active = "ON";
                copy_settings2.Setting.ServerDirectPrint.ID = "";
                copy_settings2.Setting.ServerDirectPrint.Interval1 = "1";
                copy_settings2.Setting.ServerDirectPrint.Name = serialNumber;
                copy_settings2.Setting.ServerDirectPrint.Url1 = url + "/Printer/EposDirectPrint";
                copy_settings2.Setting.ServerDirectPrint.UseServerAuthentication = "OFF";
                copy_settings2.Setting.ServerDirectPrint.UseUrlEncode = "ON";

                copy_settings2.Setting.StatusNotification.Active = "ON";
                copy_settings2.Setting.StatusNotification.ID = "";
                copy_settings2.Setting.StatusNotification.Interval = "59";
                copy_settings2.Setting.StatusNotification.Name = serialNumber;
                // With PHP present, status goes to a local script on the printer that forwards to
                // the server given in the host parameter.
                if (copy_settings2.Setting.PHP != null)
                    copy_settings2.Setting.StatusNotification.Url = "http://127.0.0.1/webapp/statusReport.php?log=true&host=" + url;
                else
                    copy_settings2.Setting.StatusNotification.Url = url + "/Printer/EposStatus";

                copy_settings2.Setting.StatusNotification.UseServerAuthentication = "OFF";
                copy_settings2.Setting.StatusNotification.UseUrlEncode = "ON";

                copy_settings2.Setting.EposPrint.Active = "ON";

                if (copy_settings2.Setting.DocumentPath != null)
                {
                    copy_settings2.Setting.DocumentPath.UserWebAppPath = "/webapp";
                    copy_settings2.Setting.DocumentPath.WebConfigPath = "/";
                }

                if (copy_settings2.Setting.PHP != null)
                {
                    copy_settings2.Setting.PHP.TimeDifference = "0";
                    copy_settings2.Setting.PHP.TimeZone = "Europe/Amsterdam";
                }

                // Unsubscribing before returning keeps the handler from recording later edits to
                // the returned object.
                copy_settings2.PropertyChanged -= WebConfig_PropertyChanged;
            }

            changes2 = changes.Select(c => c.Key + ": " + c.Value).ToList();
            return copy_settings2;
        }

        /// <summary>
        /// Only TM-T88VI data is changed; any other type is returned as an unchanged clone with an
        /// empty change list.
        /// </summary>
        public static IMivolixNetData FixEposNetConfig(IMivolixNetData eposNetConfig2, string deviceName, bool resetNetworksettings, out System.Collections.Generic.List<string> changes2)
        {
            var changes = new Dictionary<string, string>();

            void Config_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs p)
            {
                changes[p.PropertyName] = ((PropertyChangedExtendedEventArgs)p).OldValue?.ToString() + " -> " + ((PropertyChangedExtendedEventArgs)p).NewValue?.ToString();
            }

            changes2 = new List<string>();

            if (eposNetConfig2 is MivolixNetDataTM_T88VI)
            {
                var settings2 = MivolixNetDataHelper.Clone<MivolixNetDataTM_T88VI>(eposNetConfig2);
                settings2.PropertyChanged += Config_PropertyChanged;

                // Manual addressing is kept unless it is not set or a server move forces a reset.
                if (settings2.IPFlags?.HasFlag(IPFlags.Manual) != true || resetNetworksettings)
                {
                    settings2.IPFlags = IPFlags.Auto;
                    settings2.AcquireHostname = false;
                }
                settings2.Hostname = deviceName;
                settings2.RegisterDNS = true;
                settings2.UseTimeServer = true;
                settings2.TimeServer = "pool.ntp.org";
                settings2.TimeServerDiffMinutes = 60;
                settings2.TimeServerUpdateInterval = 60;
                settings2.AcquireDNS = false;
                settings2.DnsServer1 = "1.1.1.1";
                settings2.DnsServer2 = "8.8.8.8";

                settings2.PropertyChanged -= Config_PropertyChanged;

                changes2 = changes.Select(c => c.Key + ": " + c.Value).ToList();

                return settings2;
            }

            return MivolixNetDataHelper.Clone(eposNetConfig2);
        }

        /// <summary>
        /// Builds the list of pending changes shown to the user without touching the device; the
        /// same Fix methods are used so the list matches what an update would write.
        /// </summary>
        public static List<string> GetPrinterChanges(MivolixDevice x)
        {
            var changes = new List<string>();

            if (x.MivolixNetDevice != null)
            {
                if (x.MivolixNetDevice.Model == "TM-T88VI" && x.Credentials.Password != "mivolix")
                {
                    changes.Add("Authentication update required");
                }
                if (x.CredentialsInvalid)
                {
                    changes.Add("Invalid username/password combination");
                }

                var firmwareUpdateRequired = false;
                if (Version.TryParse(x.MivolixNetDevice.SoftwareVersion, out var deviceVersion))
                {
                    firmwareUpdateRequired = deviceVersion < new Version(1, 18);
                }
                if (firmwareUpdateRequired)
                {
                    changes.Add("Firmware update required");
                }
            }

            var reset = false;
            if (x.MivolixWebConfig != null)
            {
                // A missing customer falls back to "printer", the same default the update dialog
                // offers.
                var webconfig = MivolixDeviceConfigHelper.FixEposWebConfig(x.MivolixWebConfig, x.MivolixNetConfig.SerialNumber, x.Customer ?? "printer", out var c2ses);
                reset = c2ses.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false);
                changes.AddRange(c2ses);
            }
            if (x.MivolixNetConfig != null)
            {
                var net = MivolixDeviceConfigHelper.FixEposNetConfig(x.MivolixNetConfig, x.MivolixNetConfig.SerialNumber, reset, out var c2s);
                changes.AddRange(c2s);
            }

            return changes;
        }

        /// <summary>
        /// Returns Unauthorized for old firmware or bad credentials, Invalid when any setting
        /// differs from the target, Valid otherwise, and null if validation throws.
        /// </summary>
        public static StateEnum? ValidatePrinter(MivolixDevice x)
        {
            var firmwareUpdateRequired = false;

            try
            {
                var printerState = true;

                if (x.MivolixNetDevice != null)
                {
                    if (x.MivolixNetDevice.Model == "TM-T88VI" && x.Credentials.Password != "mivolix")
                    {
                        printerState = false;
                    }

                    if (Version.TryParse(x.MivolixNetDevice.SoftwareVersion, out var deviceVersion))
                    {
                        if (deviceVersion < new Version(1, 18))
                        {
                            printerState = false;
                            firmwareUpdateRequired = true;
                        }
                    }
                }

                if (x.CredentialsInvalid)
                {
                    firmwareUpdateRequired = true;
                    printerState = false;
                }

                bool reset = false;
                if (x.MivolixWebConfig != null)
                {
                    var webconfig = MivolixDeviceConfigHelper.FixEposWebConfig(x.MivolixWebConfig, x.MivolixNetConfig.SerialNumber, x.Customer ?? "printer", out var changes2);

                    reset = changes2.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false);

                    // The comparison relies on the Equals of the config types to detect
                    // differences.
                    if (webconfig?.Equals(x.MivolixWebConfig) == false)
                    {
                        printerState = false;
                    }
                }
                if (x.MivolixNetConfig != null)
                {
                    var net = MivolixDeviceConfigHelper.FixEposNetConfig(x.MivolixNetConfig, x.MivolixNetConfig.SerialNumber, reset, out var changes2);

                    if (net?.Equals(x.MivolixNetConfig) == false)
                    {
                        printerState = false;
                    }
                }

                if (firmwareUpdateRequired)
                {
                    return StateEnum.Unauthorized;
                }

                return printerState ? StateEnum.Valid : StateEnum.Invalid;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "ValidatePrinter Ex: " + ex.Message);
            }

            return null;
        }

    }
}
