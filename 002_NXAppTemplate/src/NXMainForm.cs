using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NX_AppTemplate
{
    /// <summary>
    /// The main window: device grid, console, date range, folders, power-off tick and the scan and
    /// download buttons. Scanner and device events come from worker threads and are marshalled to
    /// the UI thread.
    /// </summary>
    public class NXMainForm : Form
    {
        NX_NxNet_Scanner nxScanner = new NX_NxNet_Scanner();
        BindingList<NXDeviceItem> nxDeviceItems = new BindingList<NXDeviceItem>();

        DataGridView nxDevices_DataGridView = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        TextBox nxConsole_TextBox = new TextBox { Dock = DockStyle.Bottom, Height = 260, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        DateTimePicker nxDateFrom_Picker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 140, Value = DateTime.Today.AddDays(-30) };
        DateTimePicker nxDateTo_Picker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 140, Value = DateTime.Today.AddDays(1) };
        TextBox nxNXDB_Folder_TextBox = new TextBox { Width = 300, Text = NXGet_FolderSetting("NXDB_FolderPath") };
        TextBox nxLIF_Folder_TextBox = new TextBox { Width = 300, Text = NXGet_FolderSetting("LIF_FolderPath") };
        CheckBox nxPowerOff_CheckBox = new CheckBox { Text = "Power off after download", AutoSize = true };
        Button nxScan_Button = new Button { Text = "Scan" };
        Button nxScanStop_Button = new Button { Text = "Stop scan", Enabled = false };
        Button nxDownload_Button = new Button { Text = "Download" };
        Button nxDownloadStop_Button = new Button { Text = "Stop download", Width = 100 };
        Label nxScanState_Label = new Label { AutoSize = true, Anchor = AnchorStyles.Left };

        public NXMainForm()
        {
            Text = "NXAppTemplate";
            Width = 1000;
            Height = 700;
            nxDevices_DataGridView.DataSource = nxDeviceItems;

            FlowLayoutPanel nxButtons_Panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            nxButtons_Panel.Controls.AddRange(new Control[] { nxScan_Button, nxScanStop_Button, nxDownload_Button, nxDownloadStop_Button,
                NXLabel("From"), nxDateFrom_Picker, NXLabel("To"), nxDateTo_Picker, nxPowerOff_CheckBox, nxScanState_Label });
            FlowLayoutPanel nxFolders_Panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            nxFolders_Panel.Controls.AddRange(new Control[] { NXLabel("NXDB folder"), nxNXDB_Folder_TextBox, NXLabel("LIF folder"), nxLIF_Folder_TextBox });
            // Docking runs from the last added control to the first, so the grid fills what is left.
            Controls.Add(nxDevices_DataGridView);
            Controls.Add(nxConsole_TextBox);
            Controls.Add(nxFolders_Panel);
            Controls.Add(nxButtons_Panel);

            nxScan_Button.Click += NXScan_Button_Click;
            nxScanStop_Button.Click += NXScanStop_Button_Click;
            nxDownload_Button.Click += NXDownload_Button_Click;
            nxDownloadStop_Button.Click += NXDownloadStop_Button_Click;
            FormClosing += (s, e) => nxScanner.NXScanningTasks_Stop();

            nxScanner.NXScan_MessageEvent += (s, msg) => NXConsole_Println(msg);
            nxScanner.NXScan_NXDeviceItem_FoundEvent += NxScanner_NXDeviceItem_FoundEvent;
            nxScanner.NXScan_StateEvent += (s, state) => NXInvoke(() => nxScanState_Label.Text = (state == 3) ? "Scan: pass running" : "Scan: pass done");
            nxScanner.NXScan_ThreadShutdwon_CompleteEvent += (s, e) => NXInvoke(() =>
            {
                nxScanState_Label.Text = "Scan: stopped";
                NXConsole_Println_TimeStamp("Scan stopped");
                nxScan_Button.Enabled = true;
            });
        }

        /// <summary>
        /// A folder setting of App.config; a relative path is taken under the user's home folder.
        /// </summary>
        static string NXGet_FolderSetting(string key)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ConfigurationManager.AppSettings[key]);
        }

        static Label NXLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        /// <summary>
        /// Runs the action on the UI thread; events that arrive after the window closed are dropped.
        /// </summary>
        void NXInvoke(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        void NXConsole_Println(string msg)
        {
            NXInvoke(() => nxConsole_TextBox.AppendText(msg + Environment.NewLine));
        }

        void NXConsole_Println_TimeStamp(string msg)
        {
            NXConsole_Println($"{DateTime.Now:HH:mm:ss.fff} {msg}");
        }

        /// <summary>
        /// NXDeviceItem has no change notification: its row is read again after each of its events.
        /// </summary>
        void NXDeviceItem_Refresh(object sender, NXDeviceItem nxDeviceItem)
        {
            NXInvoke(() =>
            {
                int idx = nxDeviceItems.IndexOf(nxDeviceItem);
                if (idx >= 0)
                    nxDeviceItems.ResetItem(idx);
            });
        }

        /// <summary>
        /// Raised on the scanner's consumer task. A device already in the grid (a scan started
        /// again) keeps its row.
        /// </summary>
        void NxScanner_NXDeviceItem_FoundEvent(object sender, NX_NetLan_WiFiItem e)
        {
            NXInvoke(() =>
            {
                NXConsole_Println_TimeStamp($"Found {e.nxHostname} {e.nxIPAddress} {e.nxMacAddress}");
                if (nxDeviceItems.Any(x => x.nxIPAddress == e.nxIPAddress))
                    return;
                NXDeviceItem nxDeviceItem = new NXDeviceItem { nxHostnameLan = e.nxHostname, nxIPAddress = e.nxIPAddress, nxMacAddress = e.nxMacAddress, RowNo = nxDeviceItems.Count };
                nxDeviceItem.NXReset_State_ToDo(true);
                // Subscribed once here rather than on every Download, so no handler runs twice.
                nxDeviceItem.nxSendMessage_Println_EventHandle += (s, msg) => NXConsole_Println(msg);
                nxDeviceItem.nxSendMessage_Println_TimeStamp_EventHandle += (s, msg) => NXConsole_Println_TimeStamp(msg);
                nxDeviceItem.nxSessionDownloadProgress_EventHandle += NXDeviceItem_Refresh;
                nxDeviceItem.nxSessionDownloadCompleted_EventHandle += NXDeviceItem_Refresh;
                nxDeviceItem.nxDeviceDownloadCompleted_EventHandle += NXDeviceItem_Refresh;
                nxDeviceItems.Add(nxDeviceItem);
            });
        }

        void NXScan_Button_Click(object sender, EventArgs e)
        {
            nxScan_Button.Enabled = false;
            nxScanStop_Button.Enabled = true;
            NXConsole_Println_TimeStamp("Scan started: " + ConfigurationManager.AppSettings["NXScan_Subnet"] + ".0/24");
            nxScanner.NXScanningTasks_Start();
        }

        /// <summary>
        /// The scan ends after its current pass; the shutdown event enables Scan again.
        /// </summary>
        void NXScanStop_Button_Click(object sender, EventArgs e)
        {
            nxScanStop_Button.Enabled = false;
            NXConsole_Println_TimeStamp("Scan stopping after the current pass");
            nxScanner.NXScanningTasks_Stop();
        }

        /// <summary>
        /// Each ticked device downloads on its own task over its own connection (NXGet_DeviceBasics
        /// blocks and sleeps). The dates are local wall-clock times of Kind Unspecified.
        /// </summary>
        void NXDownload_Button_Click(object sender, EventArgs e)
        {
            nxDevices_DataGridView.EndEdit();
            DateTime dateFrom = DateTime.SpecifyKind(nxDateFrom_Picker.Value, DateTimeKind.Unspecified);
            DateTime dateTo = DateTime.SpecifyKind(nxDateTo_Picker.Value, DateTimeKind.Unspecified);
            TimeZoneInfo tzi = TimeZoneInfo.Local;
            Directory.CreateDirectory(nxNXDB_Folder_TextBox.Text);
            Directory.CreateDirectory(nxLIF_Folder_TextBox.Text);

            foreach (NXDeviceItem nxDeviceItem in nxDeviceItems.Where(x => x.nxToDo).ToList())
            {
                nxDeviceItem.NX_IndividualSession_NXDB_FolderPath = nxNXDB_Folder_TextBox.Text;
                nxDeviceItem.NX_LIF_FolderPath = nxLIF_Folder_TextBox.Text;
                nxDeviceItem.isWrite_NX_LIF = nxDeviceItem.nxLIF;
                nxDeviceItem.isNXDevicePowerOff = nxPowerOff_CheckBox.Checked;
                nxDeviceItem.NXReset_State_ToDo(true);
                nxDeviceItems.ResetItem(nxDeviceItems.IndexOf(nxDeviceItem));
                Task.Run(() => nxDeviceItem.NXGet_DeviceBasics(dateFrom, dateTo, tzi))
                    .ContinueWith(t => NXConsole_Println_TimeStamp(nxDeviceItem.nxHostname + ": " + t.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// A running device stops after the session it is downloading.
        /// </summary>
        void NXDownloadStop_Button_Click(object sender, EventArgs e)
        {
            foreach (NXDeviceItem nxDeviceItem in nxDeviceItems.Where(x => x.NXGet_DownloadState() == NXDeviceItem.enDownloadStateType.enInProgress))
            {
                nxDeviceItem.NXMultiSession_Download_Stop_Now();
            }
        }
    }
}
