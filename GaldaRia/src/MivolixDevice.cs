using GaldaRia.Epos.WebConfig;
using GaldaRia.MivolixNet;
using GaldaRia.MivolixNet.ENPC;
using GaldaRia.MivolixNet.Snmp;
using GaldaRia.MivolixNet.Web;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GaldaRia
{
    /// <summary>
    /// One detected printer, a row of the device list: it loads the printer's settings, validates
    /// them, and updates and reboots the printer. Property changes are made on the owner's UI
    /// thread, since the list and the form's handlers react to them.
    /// </summary>
    public class MivolixDevice : NotifyPropertyChangedHelper
    {
        private const string DefaultUserName = "mivolix";
        private const string DefaultPassword = "mivolix";
        private const string DirectPrintPath = "/Printer/EposDirectPrint";
        private const string CustomerUrlPrefix = "https://";
        private const string CustomerUrlSuffix = ".printers.example";

        private readonly Control _owner;
        private StateEnum _state;
        private string _message;
        private string _customer;
        private MivolixNetDevice _mivolixNetDevice;
        private IMivolixNetData _mivolixNetConfig;
        private MivolixWebConfig _mivolixWebConfig;

        public MivolixDevice(MivolixNetDevice mivolixNetDevice, Control owner)
        {
            _owner = owner;
            MivolixNetDevice = mivolixNetDevice;
            Credentials = new NetworkCredential(DefaultUserName, DefaultPassword);
        }

        public Func<MivolixDevice, StateEnum?> ValidationMethod { get; set; }

        public StateEnum State { get => _state; set => OnOwner(() => DoChange(ref _state, value)); }

        /// <summary>
        /// The Status column: what failed, or what the device is doing.
        /// </summary>
        public string Message { get => _message; set => OnOwner(() => DoChange(ref _message, value)); }

        public string Customer { get => _customer; set => OnOwner(() => DoChange(ref _customer, value)); }

        public MivolixNetDevice MivolixNetDevice { get => _mivolixNetDevice; set => OnOwner(() => DoChange(ref _mivolixNetDevice, value)); }

        public IMivolixNetData MivolixNetConfig { get => _mivolixNetConfig; set => OnOwner(() => DoChange(ref _mivolixNetConfig, value)); }

        public MivolixWebConfig MivolixWebConfig { get => _mivolixWebConfig; set => OnOwner(() => DoChange(ref _mivolixWebConfig, value)); }

        public NetworkCredential Credentials { get; set; }

        public bool CredentialsInvalid { get; set; }

        /// <summary>
        /// A scan found the printer again: takes the new discovery data and reloads.
        /// </summary>
        public Task Refresh(MivolixNetDevice mivolixNetDevice)
        {
            MivolixNetDevice = mivolixNetDevice;
            return ReloadData(CancellationToken.None, false);
        }

        /// <summary>
        /// Reads the printer's network settings, login and web configuration, then validates them.
        /// Without force nothing happens while a reload or an update runs. A failure ends in State
        /// Invalid with its text as Message; the task does not fault for it.
        /// </summary>
        public async Task ReloadData(CancellationToken token, bool force)
        {
            if (!force && (State == StateEnum.Refreshing || State == StateEnum.Updating))
            {
                return;
            }
            State = StateEnum.Refreshing;
            try
            {
                var device = MivolixNetDevice;
                var ip = device.IPAddress;
                Message = "Pinging";
                if (!await Task.Run(() => Tools.PingHost(ip), token).ConfigureAwait(false))
                {
                    Message = "No answer to ping";
                    State = StateEnum.Offline;
                    return;
                }

                Message = "Reading network settings";
                var netConfig = await Task.Run(() => LoadNetConfig(device, token), token).ConfigureAwait(false);
                OnOwner(() =>
                {
                    MivolixNetConfig = netConfig;
                    // An equal configuration keeps the loaded object, so its uptime is brought up
                    // to date here.
                    MivolixNetConfig.Uptime = netConfig.Uptime;
                });

                Message = "Checking login";
                var logins = new List<NetworkCredential> { new NetworkCredential(DefaultUserName, DefaultPassword) };
                if (device.Model == "TM-T88VI")
                {
                    // The factory login of a TM-T88VI has the serial number as its password.
                    logins.Add(new NetworkCredential(DefaultUserName, netConfig.SerialNumber));
                }
                NetworkCredential accepted = null;
                foreach (var login in logins)
                {
                    if (await WebConfigAPI.TestCredentials(ip, login, token, true).ConfigureAwait(false))
                    {
                        accepted = login;
                        break;
                    }
                }
                CredentialsInvalid = accepted == null;
                Credentials = accepted ?? Credentials;

                Message = "Reading web configuration";
                var webConfig = await WebConfigAPI.RetreiveAsync(ip, Credentials, token).ConfigureAwait(false);
                if (webConfig == null)
                {
                    throw new InvalidOperationException("Unable to read the web configuration");
                }
                MivolixWebConfig = webConfig;

                if (string.IsNullOrEmpty(Customer))
                {
                    Customer = CustomerFromUrl(MivolixWebConfig.Setting?.ServerDirectPrint?.Url1);
                }

                var state = ValidationMethod?.Invoke(this) ?? StateEnum.Invalid;
                Message = null;
                State = state;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "ReloadData(" + MivolixNetDevice?.IPAddress + ") failed: " + ex.Message);
                Message = ex.Message;
                State = StateEnum.Invalid;
            }
        }

        /// <summary>
        /// Writes the given web configuration and network settings, then reboots the printer so it
        /// applies them. A TM-T88VI gets the default password first. A failure is thrown on.
        /// </summary>
        public async Task Update(string ipAddress, MivolixWebConfig webConfig, IMivolixNetData netConfig)
        {
            State = StateEnum.Updating;
            try
            {
                if (MivolixNetDevice.Model == "TM-T88VI" && Credentials.Password != DefaultPassword)
                {
                    Message = "Changing the password";
                    var current = Credentials;
                    await Task.Run(() => MivolixNetWebAPI.ChangePasswordVI(ipAddress, current.Password, DefaultPassword, DefaultPassword, current)).ConfigureAwait(false);
                    Credentials = new NetworkCredential(DefaultUserName, DefaultPassword);
                }

                Message = "Writing web configuration";
                await WebConfigAPI.UpdateAsync(ipAddress, webConfig, Credentials, CancellationToken.None).ConfigureAwait(false);

                Message = "Writing network settings";
                await Task.Run(() => MivolixNetWebAPI.Update(ipAddress, netConfig, Credentials)).ConfigureAwait(false);

                Reboot(true);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "Update(" + ipAddress + ") failed: " + ex.Message);
                Message = ex.Message;
                State = StateEnum.Invalid;
                throw;
            }
        }

        /// <summary>
        /// Restarts the printer and waits for the request, so a failure reaches the caller. With
        /// reload the data is loaded again at once; otherwise the next scan refreshes the row.
        /// </summary>
        public void Reboot(bool reload)
        {
            WebConfigAPI.Reset(MivolixNetDevice.IPAddress, Credentials).GetAwaiter().GetResult();
            Message = "Rebooting";
            State = StateEnum.Rebooting;
            if (reload)
            {
                ReloadData(CancellationToken.None, true).NoWait();
            }
        }

        /// <summary>
        /// The inverse of the direct print URL that FixEposWebConfig writes: the customer name for
        /// the default server, else the server URL itself; null when no URL is set.
        /// </summary>
        internal static string CustomerFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (url.EndsWith(DirectPrintPath, StringComparison.Ordinal))
            {
                url = url.Substring(0, url.Length - DirectPrintPath.Length);
            }
            if (url.StartsWith(CustomerUrlPrefix, StringComparison.Ordinal) && url.EndsWith(CustomerUrlSuffix, StringComparison.Ordinal))
            {
                var name = url.Substring(CustomerUrlPrefix.Length, url.Length - CustomerUrlPrefix.Length - CustomerUrlSuffix.Length);
                if (name.Length > 0 && !name.Contains("."))
                {
                    return name;
                }
            }
            return url;
        }

        private static IMivolixNetData LoadNetConfig(MivolixNetDevice device, CancellationToken token)
        {
            var snmpData = new MivolixSnmpData(device.IPAddress);
            var model = snmpData.Model;
            var serialNumber = snmpData.SerialNumber;
            var macAddress = snmpData.MACAddress;
            var uptime = snmpData.Uptime;
            var printerID = snmpData.PrinterID;
            var romVersion = snmpData.RomVersion;
            if (device.Model == "TM-T88VI")
            {
                var config = new MivolixNetDataTM_T88VI(model, serialNumber, macAddress, uptime, printerID, romVersion);
                config.Load(snmpData, token);
                return config;
            }
            return new MivolixNetData(model, serialNumber, macAddress, uptime, printerID, romVersion);
        }

        /// <summary>
        /// Runs the change on the owner's UI thread. An owner without a window handle has no
        /// message loop to run it, so the change is made on the calling thread.
        /// </summary>
        private void OnOwner(Action change)
        {
            if (_owner.IsHandleCreated && _owner.InvokeRequired)
            {
                _owner.Invoke(change);
            }
            else
            {
                change();
            }
        }
    }
}
