/*
 * Shows discovered network devices in a sortable list and runs bulk actions on the selected rows.
 * On load the form checks for updates, starts the discovery listener, subscribes DeviceDetected
 * and scans; refreshTimer then rescans the network and every manually added address each 30
 * seconds. Each detection that is not blacklisted is marshalled to the UI thread, where
 * ProcessDetectedDevice either refreshes the row with the same MAC or adds a new MivolixDevice and
 * starts its refresh. Menu handlers read objectListView1's selection, and the bulk update path
 * selects its devices before reusing the single update handler. The lower list box shows what
 * MivolixDeviceConfigHelper.GetPrinterChanges reports for a single selected row.
 */
using GaldaRia.MivolixNet.ENPC;
using GaldaRia.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace GaldaRia
{
    /// <summary>
    /// Rows in objectListView1 are only ever added as MivolixDevice objects, and every handler
    /// casts them back, so any other row type would make those casts throw.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Created once in the constructor; Form1_Load starts its listener and first scan, and the
        /// timer and Add Device reuse it for later scans.
        /// </summary>
        private readonly MivolixNetProtocolAPI _enpcApi;
        /// <summary>
        /// Addresses entered through Add Device; nothing here removes them, so each one is
        /// rescanned on every timer tick for the life of the form.
        /// </summary>
        private readonly List<IPAddress> _manualDevices;
        /// <summary>
        /// This holds the timer, image list and context menu so that Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Its keys are what olvState's ImageGetter returns, and it is set as the list view's
        /// SmallImageList so those keys resolve to icons.
        /// </summary>
        private ImageList imageList1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem mainToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem updateToolStripMenuItem;
        private ToolStripMenuItem updateUnconfiguredDevicesToolStripMenuItem;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem updateSettingsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem setCustomerToolStripMenuItem;
        private SplitContainer splitContainer1;
        /// <summary>
        /// With UseNotifyPropertyChanged set, the view follows each device's PropertyChanged to
        /// redraw that device's row without re-adding it.
        /// </summary>
        private BrightIdeasSoftware.ObjectListView objectListView1;
        private BrightIdeasSoftware.OLVColumn olvState;
        private BrightIdeasSoftware.OLVColumn olvIPAddress;
        private BrightIdeasSoftware.OLVColumn olvSerialNumber;
        private BrightIdeasSoftware.OLVColumn olvDeviceID;
        private BrightIdeasSoftware.OLVColumn olvModel;
        private BrightIdeasSoftware.OLVColumn olvMAC;
        private BrightIdeasSoftware.OLVColumn olvHardwareVersion;
        private BrightIdeasSoftware.OLVColumn olvSoftwareVersion;
        private BrightIdeasSoftware.OLVColumn olvUptime;
        private BrightIdeasSoftware.OLVColumn olvCustomer;
        /// <summary>
        /// The lower pane, filled only by objectListView1_SelectedIndexChanged.
        /// </summary>
        private ListBox listBox1;
        private ToolStripMenuItem openWebsiteToolStripMenuItem;
        private ToolStripMenuItem rebootDeviceToolStripMenuItem;
        private BrightIdeasSoftware.OLVColumn olvMessage;
        /// <summary>
        /// Interval 30000 ms and created disabled; Form1_Load enables it after the first scan.
        /// </summary>
        private System.Windows.Forms.Timer refreshTimer;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem copySerialnumberToolStripMenuItem;
        private ToolStripMenuItem addDeviceToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;

        /// <summary>
        /// InitializeComponent runs first so the controls exist; the API's listener is started in
        /// Form1_Load, not here.
        /// </summary>
        public Form1()
        {
            this.InitializeComponent();
            _manualDevices = new List<IPAddress>();
            this._enpcApi = new MivolixNetProtocolAPI();
        }

        /// <summary>
        /// After the await, the rest of this handler runs on the UI thread without yielding, so a
        /// detection marshalled with Invoke is handled only after the column getters below are
        /// installed.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            // FileVersion is read from the running assembly's file and can be null when the file
            // has no version resource.
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            Log.WriteLine(LogLevel.Info, "------------------------------------", null);
            Log.WriteLine(LogLevel.Info, "LORROLIO GaldaRia " + version, null);
            Log.WriteLine(LogLevel.Info, "------------------------------------", null);

            // Check for updates
            await Updater.Update();

            // Start listening
            _enpcApi.StartListening();

            // We have detected some device(s) now
            _enpcApi.OnDeviceDetected += DeviceDetected;
            // Search
            _enpcApi.Scan();
            // Start the scanning timer
            refreshTimer.Enabled = true;


            // The state column shows only its icon; an empty aspect keeps the State text out of
            // the cell.
            olvState.AspectGetter = (o) => { return ""; };

            // The lambda parameter is e2 because e already names the Load handler's arguments.
            objectListView1.BeforeSorting += (o, e2) =>
            {
                // Sort uptime based on real value
                if (e2.ColumnToSort == olvUptime)
                {
                    // The displayed uptime is a formatted string, which would sort as text. This
                    // throwaway column carries only the AspectName, so sorting uses the raw uptime
                    // value, and Handled stops the default sort.
                    objectListView1.Sort(new BrightIdeasSoftware.OLVColumn("ignored", "MivolixNetConfig.Uptime"));
                    e2.Handled = true;
                }
            };

            // Several states share an icon: Refreshing and Rebooting both show refresh, and
            // Offline and Unauthorized both show blocked. A state that no case lists keeps
            // StatusIcons.none.
            olvState.ImageGetter = (mivolixDevice) =>
            {
                var device = (MivolixDevice)mivolixDevice;
                StatusIcons icon = StatusIcons.none;
                // Set the image
                switch (device.State)
                {
                    case StateEnum.Refreshing:
                        icon = StatusIcons.refresh;
                        break;
                    case StateEnum.Invalid:
                        icon = StatusIcons.failed;
                        break;
                    case StateEnum.Valid:
                        icon = StatusIcons.green;
                        break;
                    case StateEnum.Offline:
                        icon = StatusIcons.blocked;
                        break;
                    case StateEnum.Rebooting:
                        icon = StatusIcons.refresh;
                        break;
                    case StateEnum.Updating:
                        icon = StatusIcons.updating;
                        break;
                    case StateEnum.Unauthorized:
                        icon = StatusIcons.blocked;
                        break;
                }
                // The key is the icon name plus "_16x16", for example Refreshing gives
                // "refresh_16x16". Each StatusIcons member used here needs a matching key in
                // imageList1.
                return Enum.GetName(typeof(StatusIcons), icon) + "_16x16";
            };
            // The shown text comes from Tools.FormatTimeSpan, which is why BeforeSorting above
            // sorts this column through the raw AspectName instead of the text.
            olvUptime.AspectGetter = (mivolixDevice) =>
            {
                // Uptime stays null until the configuration has loaded.
                return Tools.FormatTimeSpan(((MivolixDevice)mivolixDevice).MivolixNetConfig?.Uptime);
            };
        }

        /// <summary>
        /// Handler for _enpcApi.OnDeviceDetected. It only filters by model, and
        /// ProcessDetectedDevice does the list work.
        /// </summary>
        private void DeviceDetected(MivolixNetDevice mivolixNetDevice)
        {
            // Blacklisted models are logged only; they never get a row and are never refreshed.
            if (Device.IsBlacklisted(mivolixNetDevice.Model))
            {
                Log.WriteLine(LogLevel.Info, "Blacklisted Device detected: " + mivolixNetDevice.IPAddress + " " + mivolixNetDevice.Model, null);
            }
            else
            {
                ProcessDetectedDevice(mivolixNetDevice);
            }
        }

        /// <summary>
        /// Invoke blocks the calling thread until the delegate finishes on the UI thread, so
        /// detections are handled one at a time. After each one every column gets width -2, which
        /// sizes it to fit both its header and its contents.
        /// </summary>
        private void ProcessDetectedDevice(MivolixNetDevice mivolixNetDevice)
        {
            // We need to use invoke because the code runs from another thread 
            this.Invoke(new ThreadStart(delegate
            {
                Log.WriteLine(LogLevel.Info, "Device detected: " + mivolixNetDevice.IPAddress +" " + mivolixNetDevice.Model, null);
                // Rows are matched by MAC, not by IP address, so a printer that comes back on a
                // new address updates its existing row. When Objects is null, current is null, the
                // check below is false and the device is added as new.
                List<MivolixDevice> current = objectListView1.Objects?.Cast<MivolixDevice>().Where(d => d.MivolixNetDevice.MAC == mivolixNetDevice.MAC).ToList();

                if (current?.Count > 0)
                {
                    // There shouldn't be more then 1, but if that's not the case we need to clean it up. #hopefully
                    if (current.Count > 1)
                    {
                        Log.WriteLine(LogLevel.Warn, "More than 1 entry found on update, removing extra's");
                        // The first match is kept and every later duplicate is removed.
                        objectListView1.RemoveObjects(current.Skip(1).ToList());
                    }
                    // Update the enpcData with the latest data
                    current.FirstOrDefault()?.Refresh(mivolixNetDevice)
                        .ContinueWith((t) => { }, TaskContinuationOptions.OnlyOnFaulted);
                }
                else
                {
                    // Add the device to the list
                    var mivolixDevice = new MivolixDevice(mivolixNetDevice, this);
                    mivolixDevice.ValidationMethod = MivolixDeviceConfigHelper.ValidatePrinter;
                    // Subscribed before Refresh starts below, so a State change raised by the
                    // first refresh is logged too.
                    mivolixDevice.PropertyChanged += (s,p) =>
                    {
                        // Only State changes are logged; other property changes are ignored.
                        if (p.PropertyName == "State")
                        {
                            Log.WriteLine(LogLevel.Info, $"{mivolixDevice.MivolixNetDevice.IPAddress}: State -> {mivolixDevice.State.ToString()}");
                        }
                    };
                    // The empty continuation runs only if the refresh faults, so the failure is
                    // observed and dropped instead of surfacing elsewhere.
                    mivolixDevice.Refresh(mivolixNetDevice)
                        .ContinueWith((t) => { }, TaskContinuationOptions.OnlyOnFaulted);
                    // The row is added without waiting for Refresh; later changes reach the row
                    // through PropertyChanged.
                    objectListView1.AddObject(mivolixDevice);
                }

                // Resize the objectlist columns
                foreach (var col in objectListView1.Columns)
                {
                    ((ColumnHeader)col).Width = -2;
                }
            }));
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            // The network-wide scan runs first, then one direct scan per manual address.
            _enpcApi.Scan();
            // Each manual address is scanned on its own; a failure is ignored so the remaining
            // addresses still get scanned. This runs every 30000 ms on the UI thread, the same
            // thread that changes _manualDevices.
            foreach (var ip in _manualDevices)
            {
                try
                {
                    _enpcApi.Scan(ip);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close the application
            this.Close();
        }

        /// <summary>
        /// Picks devices in Invalid state whose loaded web configuration has an empty Url1, asks
        /// once for a customer, stores it on each, and then hands off to
        /// updateSettingsToolStripMenuItem_Click.
        /// </summary>
        private void updateUnconfiguredDevicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This is refused while any listed device is refreshing, even one that would not be
            // updated.
            if (objectListView1.Objects?.Cast<MivolixDevice>().Any(l => l.State == StateEnum.Refreshing) == true)
            {
                // Nothing is changed or selected when this warning shows.
                MessageBox.Show(Resources.DevicesAreStillRefreshing, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Get eligible devices (blank url1)
            // Objects is null until the first device is detected; a device whose load failed has
            // no web configuration.
            var mivolixDevices = objectListView1.Objects?.Cast<MivolixDevice>().Where(eposDevice => eposDevice.State == StateEnum.Invalid && eposDevice.MivolixWebConfig != null && String.IsNullOrEmpty(eposDevice.MivolixWebConfig.Setting.ServerDirectPrint.Url1)).ToList() ?? new List<MivolixDevice>();
            if (mivolixDevices.Any())
            {
                string answer = "";
                // The prompt repeats until the text is not null, empty or whitespace; Cancel
                // leaves without changing any device, because customers are set only after the
                // loop.
                do
                {
                    if (InputBox.Show(Resources.Customer, Resources.EnterCustomerIdentifier, ref answer) == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                while (string.IsNullOrWhiteSpace(answer));
                foreach (var device in mivolixDevices)
                {
                    // Every eligible device gets the same customer text.
                    device.Customer = answer;
                }
                // The eligible devices replace the user's selection first, because the update
                // handler acts only on the selected objects.
                objectListView1.SelectObjects(mivolixDevices);
                // The shared handler checks Refreshing again on this same selection and skips
                // devices without network data or configuration.
                updateSettingsToolStripMenuItem_Click(sender, e);
            }
            else
            {
                MessageBox.Show(Resources.NoUnconfiguredDevices, Resources.Notice, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Refuses the whole batch if any selected device is refreshing; otherwise it calls
        /// UpdateDeviceConfig for each device in selection order.
        /// </summary>
        private void updateSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (objectListView1.SelectedObjects.Count > 0)
            {
                var devices = objectListView1.SelectedObjects.Cast<MivolixDevice>().ToList();
                if (devices.Any(l => l.State == StateEnum.Refreshing))
                {
                    MessageBox.Show(Resources.DevicesAreStillRefreshing, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                foreach (var device in devices)
                {
                    // Devices whose network data or configuration has not loaded yet are skipped
                    // without a message.
                    if (device.MivolixNetDevice != null && device.MivolixNetConfig != null)
                    {
                        MivolixDeviceConfigHelper.UpdateDeviceConfig(device);
                    }
                }
            }
            else
            {
                MessageBox.Show(Resources.NothingSelected, Resources.Notice, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// With several rows selected, the prompt starts from "printer", and OK writes the one
        /// entered text to every selected device.
        /// </summary>
        private void setCustomerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var customer = "printer";
            if (objectListView1.SelectedObjects.Count > 0)
            {
                // When selecting more then 1 it won't show something.
                if (objectListView1.SelectedObjects.Count == 1)
                {
                    // A single selected device without a customer falls back to "printer".
                    customer = ((objectListView1.SelectedObject as MivolixDevice)?.Customer ?? "printer");
                }
                // Unlike the bulk path, any text confirmed with OK is stored, including an empty
                // one.
                if (InputBox.Show(Resources.Customer, Resources.EnterCustomerIdentifier, ref customer) == DialogResult.OK)
                {
                    foreach (MivolixDevice item in objectListView1.SelectedObjects)
                    {
                        item.Customer = customer;
                    }
                    // This only stores the customer on the device object; nothing is sent until
                    // settings are updated.
                    MessageBox.Show(Resources.UseUpdateSettingsToStart, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MessageBox.Show(Resources.NothingSelected, Resources.Notice, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void objectListView1_MouseClick(object sender, MouseEventArgs e)
        {
            // https://stackoverflow.com/a/1508852
            if (e.Button != MouseButtons.Right)
                return;
            // The menu opens only when the right-click lands on the focused row.
            if (objectListView1.FocusedItem != null && objectListView1.FocusedItem.Bounds.Contains(e.Location) == true)
            {
                // Cursor.Position is used because the menu needs screen coordinates, while
                // e.Location is relative to the list.
                contextMenuStrip1.Show(Cursor.Position);
            }
        }

        /// <summary>
        /// Builds an https address with the device's user name and password as user info before its
        /// IP address, and passes that text to Process.Start.
        /// </summary>
        private void openWebsiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (MivolixDevice device in objectListView1.SelectedObjects)
            {
                try
                {
                    // Each selected device opens on its own; a failure is ignored so the rest
                    // still open.
                    Process.Start("https://" + device.Credentials.UserName + ":" + device.Credentials.Password + "@" + device.MivolixNetDevice.IPAddress);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void objectListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is cleared first, so it stays empty unless SelectedObject yields exactly one
            // device.
            listBox1.Items.Clear();
            var mivolixDevice = objectListView1.SelectedObject as MivolixDevice;
            if (mivolixDevice != null)
            {
                // Each change that GetPrinterChanges returns becomes one list entry, in the order
                // returned.
                foreach (var item in MivolixDeviceConfigHelper.GetPrinterChanges(mivolixDevice))
                {
                    listBox1.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Asks once for confirmation, then calls Reboot(false) on each selected device in order.
        /// </summary>
        private void rebootDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string message = "";
            if (objectListView1.SelectedObjects.Count == 1)
            {
                // The device is named by serial number, else device ID, else IP address, since the
                // configuration may not be loaded.
                message = string.Format(Resources.AskRebootOneDevice, objectListView1.SelectedObjects.Cast<MivolixDevice>().First().MivolixNetConfig?.SerialNumber ?? objectListView1.SelectedObjects.Cast<MivolixDevice>().First().MivolixNetDevice.DeviceID ?? objectListView1.SelectedObjects.Cast<MivolixDevice>().First().MivolixNetDevice.IPAddress);
            }
            else
            {
                // Any count other than one takes this branch; with nothing selected the prompt
                // shows 0, and Yes does nothing because the loop has no devices.
                message = string.Format(Resources.AskRebootMultiDevices, objectListView1.SelectedObjects.Count);
            }
            // Prompt the user since this is potentially destructive.
            var result = MessageBox.Show(message, Resources.AreYouSure, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                foreach (MivolixDevice device in objectListView1.SelectedObjects)
                {
                    try
                    {
                        // Each reboot has its own catch, so one failure shows its error and the
                        // loop goes on to the next device.
                        device.Reboot(false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// CancellationToken.None means these reloads can't be cancelled from this form.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (MivolixDevice device in objectListView1.SelectedObjects)
            {
                // All selected devices start reloading at once, and none is awaited.
                device.ReloadData(CancellationToken.None, true).NoWait();
            }
        }

        private void copySerialnumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List <string> serialNumberList = new List<string>();
            foreach (MivolixDevice device in objectListView1.SelectedObjects)
            {
                serialNumberList.Add(device.MivolixNetConfig?.SerialNumber);
            }
            // string.Join writes a missing serial number as an empty line. For three devices where
            // the middle one has no configuration, the result is "A\r\n\r\nC". Empty text can't
            // be put on the clipboard, so then nothing is copied.
            var text = string.Join("\r\n", serialNumberList);
            // For one selected device with no serial number the list is a single null, Join gives
            // "", and nothing is copied.
            if (text.Length > 0)
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// IPAddress.Parse also accepts IPv6 text; a parse error lands in the same catch and is
        /// reported as a scan error.
        /// </summary>
        private void addDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Log.WriteLine(LogLevel.Info, "addDeviceToolStripMenuItem_Click");
            string answer = "";
            // Any result other than OK leaves _manualDevices unchanged and starts no scan.
            if (InputBox.Show("IP Address", "Enter the IP Address of the Mivolix Printer", ref answer) == DialogResult.OK)
            {
                try
                {
                    var ip = IPAddress.Parse(answer);
                    // The address is stored before scanning, so if Scan throws, the timer keeps
                    // retrying it every tick. If Parse throws, nothing is stored. Adding the same
                    // address twice makes it scanned twice per tick.
                    _manualDevices.Add(ip);
                    _enpcApi.Scan(ip);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "Error scanning " + answer+": " + ex.Message);
                    MessageBox.Show("Error scanning " + answer + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The menu strip, split container and list controls are not in components; base.Dispose
        /// releases them as child controls of the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the timer, menu, list and Load handlers. The column
        /// AspectNames are property paths such as MivolixNetDevice.IPAddress that the list view
        /// reads from each row's MivolixDevice, and the timer is left disabled here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.imageList1 = new ImageList(this.components);
            this.menuStrip1 = new MenuStrip();
            this.mainToolStripMenuItem = new ToolStripMenuItem();
            this.closeToolStripMenuItem = new ToolStripMenuItem();
            this.updateToolStripMenuItem = new ToolStripMenuItem();
            this.updateUnconfiguredDevicesToolStripMenuItem = new ToolStripMenuItem();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.copySerialnumberToolStripMenuItem = new ToolStripMenuItem();
            this.setCustomerToolStripMenuItem = new ToolStripMenuItem();
            this.openWebsiteToolStripMenuItem = new ToolStripMenuItem();
            this.refreshToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.updateSettingsToolStripMenuItem = new ToolStripMenuItem();
            this.rebootDeviceToolStripMenuItem = new ToolStripMenuItem();
            this.splitContainer1 = new SplitContainer();
            this.objectListView1 = new BrightIdeasSoftware.ObjectListView();
            this.olvState = new BrightIdeasSoftware.OLVColumn();
            this.olvIPAddress = new BrightIdeasSoftware.OLVColumn();
            this.olvSerialNumber = new BrightIdeasSoftware.OLVColumn();
            this.olvDeviceID = new BrightIdeasSoftware.OLVColumn();
            this.olvModel = new BrightIdeasSoftware.OLVColumn();
            this.olvMAC = new BrightIdeasSoftware.OLVColumn();
            this.olvHardwareVersion = new BrightIdeasSoftware.OLVColumn();
            this.olvSoftwareVersion = new BrightIdeasSoftware.OLVColumn();
            this.olvUptime = new BrightIdeasSoftware.OLVColumn();
            this.olvCustomer = new BrightIdeasSoftware.OLVColumn();
            this.olvMessage = new BrightIdeasSoftware.OLVColumn();
            this.listBox1 = new ListBox();
            this.addDeviceToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.menuStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).BeginInit();
            this.SuspendLayout();
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 30000;
            this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "blocked_16x16");
            this.imageList1.Images.SetKeyName(1, "blocked_32x32");
            this.imageList1.Images.SetKeyName(2, "failed_16x16");
            this.imageList1.Images.SetKeyName(3, "failed_32x32");
            this.imageList1.Images.SetKeyName(4, "green_16x16");
            this.imageList1.Images.SetKeyName(5, "green_32x32");
            this.imageList1.Images.SetKeyName(6, "info_16x16");
            this.imageList1.Images.SetKeyName(7, "info_32x32");
            this.imageList1.Images.SetKeyName(8, "refresh_16x16");
            this.imageList1.Images.SetKeyName(9, "refresh_32x32");
            this.imageList1.Images.SetKeyName(10, "warning_16x16");
            this.imageList1.Images.SetKeyName(11, "warning_32x32");
            this.imageList1.Images.SetKeyName(12, "updating_16x16");
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.mainToolStripMenuItem,
            this.updateToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(1159, 24);
            this.menuStrip1.TabIndex = 14;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // mainToolStripMenuItem
            // 
            this.mainToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.addDeviceToolStripMenuItem,
            this.toolStripMenuItem2,
            this.closeToolStripMenuItem});
            this.mainToolStripMenuItem.Name = "mainToolStripMenuItem";
            this.mainToolStripMenuItem.Size = new Size(46, 20);
            this.mainToolStripMenuItem.Text = "Main";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new Size(180, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.updateUnconfiguredDevicesToolStripMenuItem});
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            this.updateToolStripMenuItem.Size = new Size(59, 20);
            this.updateToolStripMenuItem.Text = "Actions";
            // 
            // updateUnconfiguredDevicesToolStripMenuItem
            // 
            this.updateUnconfiguredDevicesToolStripMenuItem.Name = "updateUnconfiguredDevicesToolStripMenuItem";
            this.updateUnconfiguredDevicesToolStripMenuItem.Size = new Size(230, 22);
            this.updateUnconfiguredDevicesToolStripMenuItem.Text = "Update Unconfigured devices";
            this.updateUnconfiguredDevicesToolStripMenuItem.Click += new EventHandler(this.updateUnconfiguredDevicesToolStripMenuItem_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.copySerialnumberToolStripMenuItem,
            this.setCustomerToolStripMenuItem,
            this.openWebsiteToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.toolStripMenuItem1,
            this.updateSettingsToolStripMenuItem,
            this.rebootDeviceToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(178, 142);
            // 
            // copySerialnumberToolStripMenuItem
            // 
            this.copySerialnumberToolStripMenuItem.Name = "copySerialnumberToolStripMenuItem";
            this.copySerialnumberToolStripMenuItem.Size = new Size(177, 22);
            this.copySerialnumberToolStripMenuItem.Text = "Copy SerialNumber";
            this.copySerialnumberToolStripMenuItem.Click += new EventHandler(this.copySerialnumberToolStripMenuItem_Click);
            // 
            // setCustomerToolStripMenuItem
            // 
            this.setCustomerToolStripMenuItem.Name = "setCustomerToolStripMenuItem";
            this.setCustomerToolStripMenuItem.Size = new Size(177, 22);
            this.setCustomerToolStripMenuItem.Text = "Change Customer";
            this.setCustomerToolStripMenuItem.Click += new EventHandler(this.setCustomerToolStripMenuItem_Click);
            // 
            // openWebsiteToolStripMenuItem
            // 
            this.openWebsiteToolStripMenuItem.Name = "openWebsiteToolStripMenuItem";
            this.openWebsiteToolStripMenuItem.Size = new Size(177, 22);
            this.openWebsiteToolStripMenuItem.Text = "Open Website";
            this.openWebsiteToolStripMenuItem.Click += new EventHandler(this.openWebsiteToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new Size(177, 22);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(174, 6);
            // 
            // updateSettingsToolStripMenuItem
            // 
            this.updateSettingsToolStripMenuItem.Name = "updateSettingsToolStripMenuItem";
            this.updateSettingsToolStripMenuItem.Size = new Size(177, 22);
            this.updateSettingsToolStripMenuItem.Text = "Update settings";
            this.updateSettingsToolStripMenuItem.Click += new EventHandler(this.updateSettingsToolStripMenuItem_Click);
            // 
            // rebootDeviceToolStripMenuItem
            // 
            this.rebootDeviceToolStripMenuItem.Name = "rebootDeviceToolStripMenuItem";
            this.rebootDeviceToolStripMenuItem.Size = new Size(177, 22);
            this.rebootDeviceToolStripMenuItem.Text = "Reboot Device";
            this.rebootDeviceToolStripMenuItem.Click += new EventHandler(this.rebootDeviceToolStripMenuItem_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.objectListView1);
            this.splitContainer1.Panel2.Controls.Add(this.listBox1);
            this.splitContainer1.Size = new Size(1159, 469);
            this.splitContainer1.SplitterDistance = 352;
            this.splitContainer1.TabIndex = 18;
            // 
            // objectListView1
            // 
            this.objectListView1.AllColumns.Add(this.olvState);
            this.objectListView1.AllColumns.Add(this.olvIPAddress);
            this.objectListView1.AllColumns.Add(this.olvSerialNumber);
            this.objectListView1.AllColumns.Add(this.olvDeviceID);
            this.objectListView1.AllColumns.Add(this.olvModel);
            this.objectListView1.AllColumns.Add(this.olvMAC);
            this.objectListView1.AllColumns.Add(this.olvHardwareVersion);
            this.objectListView1.AllColumns.Add(this.olvSoftwareVersion);
            this.objectListView1.AllColumns.Add(this.olvUptime);
            this.objectListView1.AllColumns.Add(this.olvCustomer);
            this.objectListView1.AllColumns.Add(this.olvMessage);
            this.objectListView1.CellEditUseWholeCell = false;
            this.objectListView1.Columns.AddRange(new ColumnHeader[] {
            this.olvState,
            this.olvIPAddress,
            this.olvSerialNumber,
            this.olvDeviceID,
            this.olvModel,
            this.olvMAC,
            this.olvHardwareVersion,
            this.olvSoftwareVersion,
            this.olvUptime,
            this.olvCustomer,
            this.olvMessage});
            this.objectListView1.Cursor = Cursors.Default;
            this.objectListView1.Dock = DockStyle.Fill;
            this.objectListView1.FullRowSelect = true;
            this.objectListView1.HideSelection = false;
            this.objectListView1.Location = new Point(0, 0);
            this.objectListView1.Name = "objectListView1";
            this.objectListView1.ShowGroups = false;
            this.objectListView1.Size = new Size(1159, 352);
            this.objectListView1.SmallImageList = this.imageList1;
            this.objectListView1.TabIndex = 18;
            this.objectListView1.UseCompatibleStateImageBehavior = false;
            this.objectListView1.UseNotifyPropertyChanged = true;
            this.objectListView1.View = View.Details;
            this.objectListView1.SelectedIndexChanged += new EventHandler(this.objectListView1_SelectedIndexChanged);
            this.objectListView1.MouseClick += new MouseEventHandler(this.objectListView1_MouseClick);
            // 
            // olvState
            // 
            this.olvState.AspectName = "State";
            this.olvState.Text = "";
            // 
            // olvIPAddress
            // 
            this.olvIPAddress.AspectName = "MivolixNetDevice.IPAddress";
            this.olvIPAddress.Text = "IP Address";
            this.olvIPAddress.Width = 143;
            // 
            // olvSerialNumber
            // 
            this.olvSerialNumber.AspectName = "MivolixNetConfig.SerialNumber";
            this.olvSerialNumber.Text = "SerialNumber";
            this.olvSerialNumber.Width = 86;
            // 
            // olvDeviceID
            // 
            this.olvDeviceID.AspectName = "MivolixNetDevice.DeviceID";
            this.olvDeviceID.Text = "DeviceID";
            this.olvDeviceID.Width = 84;
            // 
            // olvModel
            // 
            this.olvModel.AspectName = "MivolixNetDevice.Model";
            this.olvModel.Text = "Model";
            // 
            // olvMAC
            // 
            this.olvMAC.AspectName = "MivolixNetDevice.MAC";
            this.olvMAC.Text = "MAC";
            // 
            // olvHardwareVersion
            // 
            this.olvHardwareVersion.AspectName = "MivolixNetDevice.HardwareVersion";
            this.olvHardwareVersion.Text = "Hardware";
            // 
            // olvSoftwareVersion
            // 
            this.olvSoftwareVersion.AspectName = "MivolixNetDevice.SoftwareVersion";
            this.olvSoftwareVersion.Text = "Software";
            // 
            // olvUptime
            // 
            this.olvUptime.AspectName = "MivolixNetConfig.Uptime";
            this.olvUptime.Text = "Uptime";
            this.olvUptime.Width = 79;
            // 
            // olvCustomer
            // 
            this.olvCustomer.AspectName = "Customer";
            this.olvCustomer.Text = "Customer";
            this.olvCustomer.Width = 173;
            // 
            // olvMessage
            // 
            this.olvMessage.AspectName = "Message";
            this.olvMessage.Text = "Status";
            this.olvMessage.Width = 252;
            // 
            // listBox1
            // 
            this.listBox1.Dock = DockStyle.Fill;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(1159, 113);
            this.listBox1.TabIndex = 18;
            // 
            // addDeviceToolStripMenuItem
            // 
            this.addDeviceToolStripMenuItem.Name = "addDeviceToolStripMenuItem";
            this.addDeviceToolStripMenuItem.Size = new Size(180, 22);
            this.addDeviceToolStripMenuItem.Text = "Add Device";
            this.addDeviceToolStripMenuItem.Click += new EventHandler(this.addDeviceToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(177, 6);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1159, 493);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Name = "Form1";
            this.Text = "GaldaRia";
            this.Load += new EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
