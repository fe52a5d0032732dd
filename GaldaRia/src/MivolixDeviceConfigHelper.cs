/*
 * Computes target printer settings, compares them with a device's current configuration and pushes
 * fixes. FixEposWebConfig and FixEposNetConfig each apply fixed values to a clone and record each
 * changed property as a "name: old -> new" string, through a PropertyChanged handler attached only
 * while the values are set. UpdateDeviceConfig, GetPrinterChanges and ValidatePrinter all run the
 * web fix before the net fix. A web change string containing the ServerDirectPrint Url1 marker
 * tells the net fix to reset IP addressing. UpdateDeviceConfig sends both fixed configs to the
 * device, GetPrinterChanges lists the differences as text, and ValidatePrinter turns them into a
 * state.
 */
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
        /// Does nothing for a null device. Because it is async void, callers get control back at
        /// the first await and cannot wait for completion. Exceptions from the try block are shown
        /// in a message box rather than rethrown. The device's MivolixNetConfig must be non-null,
        /// since its serial number is read before the try.
        /// </summary>
        public static async void UpdateDeviceConfig(MivolixDevice eposDevice)
        {
            if (eposDevice != null)
            {
                Log.WriteLine(LogLevel.Info, "UpdateDeviceConfig: " + eposDevice.MivolixNetConfig.SerialNumber);
                Log.WriteLine(LogLevel.Info, "UpdateDeviceConfig: Starting update");

                try
                {
                    // A blank customer opens a prompt prefilled with "printer". Cancelling aborts
                    // before any change is computed or sent. Only the text entered at the prompt
                    // becomes the customer.
                    if (string.IsNullOrWhiteSpace(eposDevice.Customer))
                    {
                        var customer = "printer";
                        if (InputBox.Show("Customer", "Please enter the customer identifier for " + eposDevice.MivolixNetConfig.SerialNumber, ref customer) == DialogResult.OK)
                        {
                            eposDevice.Customer = customer;
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error, "Updating " + eposDevice.MivolixNetConfig.SerialNumber + " aborted");
                            return;
                        }
                    }

                    // Besides the credential problem, this list also receives every web and net
                    // change description. It is only logged and never stops the update.
                    var errors = new List<string>();
                    // Models other than TM-T88VI are expected to use the mivolix/mivolix login.
                    if (eposDevice.MivolixNetDevice.Model != "TM-T88VI" && (eposDevice.Credentials.UserName != "mivolix" || eposDevice.Credentials.Password != "mivolix"))
                    {
                        errors.Add("Invalid username/password combination");
                    }

                    // The web fix must run first, because its change list decides whether the net
                    // fix resets addressing.
                    var webConfig = MivolixDeviceConfigHelper.FixEposWebConfig(eposDevice.MivolixWebConfig, eposDevice.MivolixNetConfig.SerialNumber, eposDevice.Customer, out var webConfigChanges);
                    // Each null step counts as no match. A null change list also yields false. A
                    // true result forces the net fix to set IPFlags to Auto even on manually
                    // addressed printers.
                    var resetSettings = webConfigChanges?.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false) ?? false;
                    // The serial number is passed as the device name, so it becomes the printer's
                    // hostname.
                    var netConfig = MivolixDeviceConfigHelper.FixEposNetConfig(eposDevice.MivolixNetConfig, eposDevice.MivolixNetConfig.SerialNumber, resetSettings, out List<string> netConfigChanges);

                    errors.AddRange(webConfigChanges);
                    errors.AddRange(netConfigChanges);

                    foreach (var e in errors)
                    {
                        Log.WriteLine(LogLevel.Info, e);
                    }
                    Log.WriteLine(LogLevel.Info, "------------");

                    // Sends both fixed configurations to the printer's IP address. An exception
                    // from the awaited update lands in the catch below.
                    await eposDevice.Update(eposDevice.MivolixNetDevice.IPAddress, webConfig, netConfig).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.UnableToUpdate + ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null serial number or customer, before anything is
        /// computed. The caller's webConfig is not modified. If Clone returns null, the result is
        /// null and the change list is empty.
        /// </summary>
        public static MivolixWebConfig FixEposWebConfig(MivolixWebConfig webConfig, string serialNumber, string customer, out List<string> changeList)
        {
            if (serialNumber == null)
            {
                throw new ArgumentNullException("serialNumber");
            }

            if (customer == null)
            {
                throw new ArgumentNullException("customer");
            }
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

            // The dictionary is keyed by property name. If one property changes twice, only its
            // last old -> new pair is kept.
            var changes = new Dictionary<string, string>();

            // Values are set on the clone. ValidatePrinter later compares that result with the
            // original config through Equals.
            var copy = webConfig.Clone();

            // Each event must carry PropertyChangedExtendedEventArgs, or the cast throws. A null
            // old or new value prints as empty text, so null changed to "ON" reads " -> ON".
            void WebConfig_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs p)
            {
                changes[p.PropertyName] = ((PropertyChangedExtendedEventArgs)p).OldValue?.ToString() + " -> " +
                    ((PropertyChangedExtendedEventArgs)p).NewValue?.ToString();
            }

            if (copy != null)
            {
                // Only changes raised on the copy between here and the detach below are recorded.
                copy.PropertyChanged += WebConfig_PropertyChanged;

                if (copy.Setting.WebContentsUpdater != null)
                {
                    // Math.Abs throws OverflowException if the hash is int.MinValue. A stable hash
                    // keeps the same serial mapping to the same minute on every run.
                    int serialSeed = Math.Abs(Lorlaren.Hashing.GetStableHashCode(serialNumber));

                    copy.Setting.WebContentsUpdater.Active = "ON";
                    copy.Setting.WebContentsUpdater.Schedule = "Daily";
                    copy.Setting.WebContentsUpdater.Day = "1";
                    copy.Setting.WebContentsUpdater.Hour = "2";
                    // The remainder is always 0–59. For example, a seed of 125 schedules the
                    // update at minute 5.
                    copy.Setting.WebContentsUpdater.Minute = (serialSeed % 60).ToString();
                    copy.Setting.WebContentsUpdater.Name = serialNumber;
                    copy.Setting.WebContentsUpdater.TimeInterval = "1";
                    copy.Setting.WebContentsUpdater.Url = url + "/Printer/EposUpdate.zip";
                    copy.Setting.WebContentsUpdater.UseServerAuthentication = "OFF";
                }

                // Unlike WebContentsUpdater, ServerDirectPrint and StatusNotification are not
                // null-checked and must exist in the config.
                copy.Setting.ServerDirectPrint.Active = "ON";
                copy.Setting.ServerDirectPrint.ID = "";
                copy.Setting.ServerDirectPrint.Interval1 = "1";
                copy.Setting.ServerDirectPrint.Name = serialNumber;
                copy.Setting.ServerDirectPrint.Url1 = url + "/Printer/EposDirectPrint";
                copy.Setting.ServerDirectPrint.UseServerAuthentication = "OFF";
                copy.Setting.ServerDirectPrint.UseUrlEncode = "ON";

                copy.Setting.StatusNotification.Active = "ON";
                copy.Setting.StatusNotification.ID = "";
                copy.Setting.StatusNotification.Interval = "59";
                copy.Setting.StatusNotification.Name = serialNumber;
                // When a PHP section exists, status goes to a local script that receives the
                // server URL as its host parameter. Otherwise it is sent straight to the server.
                if (copy.Setting.PHP != null)
                    copy.Setting.StatusNotification.Url = "http://127.0.0.1/webapp/statusReport.php?log=true&host=" + url;
                else
                    copy.Setting.StatusNotification.Url = url + "/Printer/EposStatus";

                copy.Setting.StatusNotification.UseServerAuthentication = "OFF";
                copy.Setting.StatusNotification.UseUrlEncode = "ON";

                copy.Setting.EposPrint.Active = "ON";

                if (copy.Setting.DocumentPath != null)
                {
                    copy.Setting.DocumentPath.UserWebAppPath = "/webapp";
                    copy.Setting.DocumentPath.WebConfigPath = "/";
                }

                if (copy.Setting.PHP != null)
                {
                    copy.Setting.PHP.TimeDifference = "0";
                    copy.Setting.PHP.TimeZone = "Europe/Amsterdam";
                }

                // Detaching keeps later edits to the returned copy from writing into the local
                // dictionary.
                copy.PropertyChanged -= WebConfig_PropertyChanged;
            }

            // Produces one "Property: old -> new" line per changed property. The list is empty
            // when the copy is null or nothing changed.
            changeList = changes.Select(c => c.Key + ": " + c.Value).ToList();
            return copy;
        }

        /// <summary>
        /// Only MivolixNetDataTM_T88VI configurations are adjusted and reported. Any other type
        /// comes back as a plain clone with an empty change list. The device name becomes the
        /// hostname.
        /// </summary>
        public static IMivolixNetData FixEposNetConfig(IMivolixNetData netConfig, string deviceName, bool resetNetworksettings, out List<string> changeList)
        {
            var changes = new Dictionary<string, string>();

            void Config_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs p)
            {
                changes[p.PropertyName] = ((PropertyChangedExtendedEventArgs)p).OldValue?.ToString() + " -> " + ((PropertyChangedExtendedEventArgs)p).NewValue?.ToString();
            }

            // This assignment gives the non-T88VI path an empty list rather than null.
            changeList = new List<string>();

            if (netConfig is MivolixNetDataTM_T88VI)
            {
                var settings = MivolixNetDataHelper.Clone<MivolixNetDataTM_T88VI>(netConfig);
                settings.PropertyChanged += Config_PropertyChanged;

                // A null IPFlags counts as not manual. Manual setups keep their addressing unless
                // resetNetworksettings is true, and then they are switched to Auto as well.
                if (settings.IPFlags?.HasFlag(IPFlags.Manual) != true || resetNetworksettings)
                {
                    settings.IPFlags = IPFlags.Auto;
                    settings.AcquireHostname = false;
                }
                settings.Hostname = deviceName;
                settings.RegisterDNS = true;
                settings.UseTimeServer = true;
                settings.TimeServer = "pool.ntp.org";
                settings.TimeServerDiffMinutes = 60;
                settings.TimeServerUpdateInterval = 60;
                settings.AcquireDNS = false;
                settings.DnsServer1 = "1.1.1.1";
                settings.DnsServer2 = "8.8.8.8";

                settings.PropertyChanged -= Config_PropertyChanged;

                changeList = changes.Select(c => c.Key + ": " + c.Value).ToList();

                return settings;
            }

            return MivolixNetDataHelper.Clone(netConfig);
        }

        /// <summary>
        /// Builds a readable list in a fixed order: authentication, credentials, firmware, web
        /// changes, net changes. Device checks need non-null Credentials whenever MivolixNetDevice
        /// is set. The web check needs MivolixNetConfig, because it reads the serial number.
        /// </summary>
        public static List<string> GetPrinterChanges(MivolixDevice device)
        {
            var changes = new List<string>();

            if (device.MivolixNetDevice != null)
            {
                if (device.MivolixNetDevice.Model == "TM-T88VI" && device.Credentials.Password != "mivolix")
                {
                    changes.Add("Authentication update required");
                }
                if (device.CredentialsInvalid)
                {
                    changes.Add("Invalid username/password combination");
                }

                var firmwareUpdateRequired = false;
                // An unparseable version adds no firmware entry. Versions compare numerically, so
                // "1.9" counts as older than 1.18, while "1.18" and "1.20" pass.
                if (Version.TryParse(device.MivolixNetDevice.SoftwareVersion, out var deviceVersion))
                {
                    firmwareUpdateRequired = deviceVersion < new Version(1, 18);
                }
                if (firmwareUpdateRequired)
                {
                    changes.Add("Firmware update required");
                }
            }

            var reset = false;
            if (device.MivolixWebConfig != null)
            {
                // The fixed config is discarded here and only its change list is used. "printer"
                // matches the prompt default in UpdateDeviceConfig.
                MivolixDeviceConfigHelper.FixEposWebConfig(device.MivolixWebConfig, device.MivolixNetConfig.SerialNumber, device.Customer ?? "printer", out var webConfigChanges);
                reset = webConfigChanges.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false);
                changes.AddRange(webConfigChanges);
            }
            if (device.MivolixNetConfig != null)
            {
                // The reset flag from the web changes is reused here, so both listings agree with
                // what UpdateDeviceConfig would send.
                MivolixDeviceConfigHelper.FixEposNetConfig(device.MivolixNetConfig, device.MivolixNetConfig.SerialNumber, reset, out var netConfigChanges);
                changes.AddRange(netConfigChanges);
            }

            return changes;
        }

        /// <summary>
        /// Returns Unauthorized for old firmware or bad credentials, Invalid when any setting
        /// differs from the target, Valid otherwise, and null if validation throws.
        /// </summary>
        public static StateEnum? ValidatePrinter(MivolixDevice device)
        {
            // Despite its name, this flag is also set for invalid credentials. Whenever it is set,
            // the result is Unauthorized, whatever the other checks find.
            var firmwareUpdateRequired = false;

            try
            {
                var printerState = true;

                if (device.MivolixNetDevice != null)
                {
                    // A TM-T88VI with a password other than "mivolix" only makes the printer
                    // Invalid, not Unauthorized.
                    if (device.MivolixNetDevice.Model == "TM-T88VI" && device.Credentials.Password != "mivolix")
                    {
                        printerState = false;
                    }

                    // For example, version 1.17 makes the printer Unauthorized. An unparseable
                    // version skips this check.
                    if (Version.TryParse(device.MivolixNetDevice.SoftwareVersion, out var deviceVersion))
                    {
                        if (deviceVersion < new Version(1, 18))
                        {
                            printerState = false;
                            firmwareUpdateRequired = true;
                        }
                    }
                }

                if (device.CredentialsInvalid)
                {
                    firmwareUpdateRequired = true;
                    printerState = false;
                }

                bool reset = false;
                if (device.MivolixWebConfig != null)
                {
                    var webconfig = MivolixDeviceConfigHelper.FixEposWebConfig(device.MivolixWebConfig, device.MivolixNetConfig.SerialNumber, device.Customer ?? "printer", out var webConfigChanges);

                    reset = webConfigChanges.Any(c => c?.Contains("ServerDirectPrint  >  Url1") ?? false);

                    // If the fixed copy is null, null?.Equals yields null rather than false, and
                    // this check is skipped.
                    if (webconfig?.Equals(device.MivolixWebConfig) == false)
                    {
                        printerState = false;
                    }
                }
                if (device.MivolixNetConfig != null)
                {
                    var net = MivolixDeviceConfigHelper.FixEposNetConfig(device.MivolixNetConfig, device.MivolixNetConfig.SerialNumber, reset, out _);

                    // As with the web config, state becomes Invalid only when the recomputed net
                    // config differs from the current one.
                    if (net?.Equals(device.MivolixNetConfig) == false)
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
                // Any exception, such as one from a missing part of the device, is logged. The
                // method then returns null instead of a state.
                Log.WriteLine(LogLevel.Error, "ValidatePrinter Ex: " + ex.Message);
            }

            return null;
        }

    }
}
