/*
 * Tracks one networked device as a grid row and runs its full session download over a WiFi client.
 * NXGet_DeviceBasics stores a local date range and time zone, then mxProducerTask_DeviceBasics
 * connects, reads the config block, fetches the session metadata list and filters it into
 * fmiDownLoadList by UTC time. Sessions are then chained: each request is issued to the client,
 * and the completion handler writes an NXDB file (and optionally a LIF export) before requesting
 * the next one. Shared fields hold the client, the current index and item, and the serial number,
 * and status reaches the UI through the public events.
 */
using NS_NXDevice;
using NX_WirelessCommsLIB;
using NS_NXDataBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NX_AppTemplate
{
    /// <summary>
    /// One instance per device row; the caller sets nxIPAddress, nxHostnameLan and the output
    /// folders and flags before calling NXGet_DeviceBasics.
    /// </summary>
    public class NXDeviceItem
    {
        public int RowNo = 0;
        /// <summary>
        /// Full LAN host name; nxHostname shows only the part before the first dot.
        /// </summary>
        public string nxHostnameLan = "";
        private bool bToDo = false;
        private bool bLIF = false;


        /// <summary>
        /// The states this class assigns are enTO_BE_DONE (initial and after reset), enInProgress
        /// while a session downloads, and the final states enCompleted, enTimeOut, enNoSessions or
        /// enError.
        /// </summary>
        public enum enDownloadStateType { enNone, enTO_BE_DONE, enCompleted, enInProgress, enNoSessions, enTimeOut, enError };


        #region Private Data

        private DateTime dateRangeFromLocal;
        private DateTime dateRangeToLocal;


        #endregion Private Data

        #region Local Variables

        #region Items for nxDevices_DataGridView

        /// <summary>
        /// DisplayName supplies the column header when the item is bound to a grid through
        /// System.ComponentModel.
        /// </summary>
        [DisplayName("NXDevice")]
        public string nxHostname
        {
            get
            {
                // Split never returns an empty array, so temp[0] exists: "dev01.lan" gives
                // "dev01", and a name with no dots is returned whole.
                string[] temp = nxHostnameLan.Split(new char[] { '.' });
                return temp[0];
            }
        }

        [DisplayName("IPAddress")]
        public string nxIPAddress { get; set; }


        [DisplayName("ToDo")]
        public bool nxToDo
        {
            get { return bToDo; }
            set { bToDo = value; }
        }
        public void NXSet_ToDo(bool tf)
        {
            nxToDo = tf;
        }


        [DisplayName("LIF")]
        public bool nxLIF
        {
            get { return bLIF; }
            set { bLIF = value; }
        }
        public void NXSet_LIF(bool tf)
        {
            nxLIF = tf;
        }

        [DisplayName("Status")]
        public string nxStatus { get; set; } = "";
        public void NXSet_Status(string msg)
        {
            nxStatus = msg;
        }

        [DisplayName("Progress")]
        public int nxProgressValue { get; set; } = 0;

        /// <summary>
        /// For the first four events both the sender and the argument are this item, so a handler
        /// can read its status and progress directly.
        /// </summary>
        public event EventHandler<NXDeviceItem> nxCheckBox_StateChange_EventHandle;
        public event EventHandler<NXDeviceItem> nxSessionDownloadProgress_EventHandle;     // Downloading of single session has progressed
        public event EventHandler<NXDeviceItem> nxSessionDownloadCompleted_EventHandle;    // Downloading of single session has completed
        public event EventHandler<NXDeviceItem> nxDeviceDownloadCompleted_EventHandle;     // Downloading of session bundle has been completed
        public event EventHandler<string> nxSendMessage_Println_EventHandle;                    // Send Message to console
        public event EventHandler<string> nxSendMessage_Println_TimeStamp_EventHandle;          // Send message with TimeStamp to Console

        #endregion Items for nxDevices_DataGridView

        public string nxMacAddress = "";

        /// <summary>
        /// Starts as enTO_BE_DONE and is written both from the caller's thread in the producer and
        /// from the client's completion callback.
        /// </summary>
        public enDownloadStateType enNXDevice_DownloadState = enDownloadStateType.enTO_BE_DONE;
        public enDownloadStateType NXGet_DownloadState()
        {
            return enNXDevice_DownloadState;
        }
        public void NXSet_DownloadState(enDownloadStateType dst)
        {
            enNXDevice_DownloadState = dst;
        }


        /// <summary>
        /// Counts only the sessions that fell inside the date range, not every session on the
        /// device.
        /// </summary>
        public int NX_FileCount()
        {
            return fmiDownLoadList.Count;
        }

        /// <summary>
        /// Clears both fmiList and fmiDownLoadList
        /// </summary>
        public void NXReset_State_ToDo(bool tf)
        {
            // Only true has an effect: progress, status and state go back to their starting values
            // and both session lists are emptied so the next run rebuilds them.
            if (tf)
            {
                nxProgressValue = 0;
                NXSet_Status("TO_DO");
                NXSet_DownloadState(enDownloadStateType.enTO_BE_DONE);

                fmiDownLoadList.Clear();
                fmiList.Clear();
            }
            else
            {
            }
        }

        /// <summary>
        /// Every session's metadata as read from the device; filled by
        /// NXNXDevice_GetFileMetaDataList.
        /// </summary>
        List<NX_File_MetaData_Item> fmiList = new List<NX_File_MetaData_Item>();
        /// <summary>
        /// Subset of fmiList inside the date range, kept in fmiList order; idxCurrentSessionItem
        /// indexes into this list.
        /// </summary>
        List<NX_File_MetaData_Item> fmiDownLoadList = new List<NX_File_MetaData_Item>();


        /// <summary>
        /// Folder for NXDB output; NXDB_WriteFile joins it to the file name with a backslash.
        /// </summary>
        public string NX_IndividualSession_NXDB_FolderPath = "";
        /// <summary>
        /// Output folder handed to NX_Session when exporting a LIF file.
        /// </summary>
        public string NX_LIF_FolderPath = "";


        /// <summary>
        /// When true, each NXDB file is exported to LIF right after it is written, inside the
        /// completion handler.
        /// </summary>
        public bool isWrite_NX_LIF = false;

        /// <summary>
        /// When true, a power-off command is sent after the last session completes, before the
        /// connection is closed.
        /// </summary>
        public bool isNXDevicePowerOff = false;

        /// <summary>
        /// Read only after a session completes, so a stop request lets the running session finish
        /// and be written before the chain ends.
        /// </summary>
        private bool isStop_Downloading_Now = false;

        /// <summary>
        /// Set by NXGet_DeviceBasics; every UTC/local conversion and file name offset uses it, so
        /// it must be assigned before the producer runs.
        /// </summary>
        TimeZoneInfo timeZoneInfoLocal = null;

        #endregion Local Variables
          public Task taskProducerDeviceBasics = null;
          public Task taskConsumer = null;

        bool isProducerTaskRunning = false;

        /// <summary>
        /// Replaced on each connection open and set to null on close; the download methods
        /// dereference it, so they need an open connection.
        /// </summary>
        public NXDevice_NxNet_WiFi_Client nxDeviceWiFi = null;
        string Messages = "";

        /// <summary>
        /// Item for the session now downloading; its block count drives the progress percentage and
        /// the rate statistics.
        /// </summary>
        NX_File_MetaData_Item current_NXFile_MetaData_Item = null;
        /// <summary>
        /// Zero-based position in fmiDownLoadList; shown to the user as idx + 1.
        /// </summary>
        int idxCurrentSessionItem = -1;
        /// <summary>
        /// Reset to true before each session request; NXDB_WriteFile uses the session's own UTC
        /// time only while it is true.
        /// </summary>
        bool isUTCDateTime_OK = true;

        /// <summary>
        /// Filled by NXGet_DeviceConfig0; the serial number and model are written into each NXDB
        /// file and the serial into its name.
        /// </summary>
        string current_NXDevice_SerialNo = "";
        string current_NXDevice_Model  = "";
        string current_NxNet_SSID = "";
        string current_NxNet_Password = "";

        /// <summary>
        /// Start and stop times of one session, used only for the duration and kB/s figures shown
        /// after it completes.
        /// </summary>
        DateTime sessionDownloadTime_Start = DateTime.Now;
        DateTime sessionDownloadTime_Stop = DateTime.Now;

        string mtxdbFileExt = "nxdb";
        string nxLIF_FileExt = "nxlif";
        string current_NXDB_FilePath = "";

        /// <summary>
        /// Paths of the NXDB files written during the current run, cleared when the chain starts;
        /// the last entry is the file just written and is the one exported to LIF.
        /// </summary>
        List<string> nxDBFile_Export_To_LIF_List = new List<string>();


        #region Public Functions
        public NXDeviceItem()
        {
        }
        /// <summary>
        /// Stores the range and zone before starting, because the producer and the completion
        /// handler read them from fields rather than parameters.
        /// </summary>
        public void NXGet_DeviceBasics(DateTime _date_from_local, DateTime _date_to_local, TimeZoneInfo tzi)
        {
            timeZoneInfoLocal = tzi;
            dateRangeFromLocal = _date_from_local;
            dateRangeToLocal = _date_to_local;

            // Runs on the caller's thread; sessions after the first are requested from the
            // client's completion callback, not from here.
            mxProducerTask_DeviceBasics();
              
        }



        #endregion Public Functions

        #region Event Callbacks
        private void NXCheckBox_StateChange_EventHandler()
        {
            // The ?.Invoke form makes each raise a no-op when nothing is subscribed.
            nxCheckBox_StateChange_EventHandle?.Invoke(this, this);
        }
        private void NX_Session_Download_Progress_EventHandle()
        {
            nxSessionDownloadProgress_EventHandle?.Invoke(this, this);
        }
        private void NX_Session_Download_Completed_EventHandle()
        {
            nxSessionDownloadCompleted_EventHandle?.Invoke(this, this);
        }
        private void NX_Device_Download_Completed_EventHandle()
        {
            nxDeviceDownloadCompleted_EventHandle?.Invoke(this, this);
        }
        private void NXSendMessage_EventHandle(string msg)
        {
            nxSendMessage_Println_EventHandle?.Invoke(this, msg);
        }
        private void NXSendMessage_TimeStamp_EventHandle(string msg)
        {
            nxSendMessage_Println_TimeStamp_EventHandle?.Invoke(this, msg);
        }


        #endregion Event Callbacks

        #region Private Functions
        /// <summary>
        /// Any previous client is closed and dropped first so only one connection per item exists.
        /// </summary>
        public bool NXDevice_Client_SocketConnection_Open(string nexusDevice_IPAddress)
        {
            if (nxDeviceWiFi != null)
            {
                if (nxDeviceWiFi.IsConnected())
                    nxDeviceWiFi.ConnectionClose();
                nxDeviceWiFi = null;
            }
            NXConsole_Println("Connecting to NX Device");
            nxDeviceWiFi = new NXDevice_NxNet_WiFi_Client();
            // Port 80 is fixed; the result is false on a failed connect and the caller decides
            // what to do.
            bool bConnect = nxDeviceWiFi.ConnectionOpen(nexusDevice_IPAddress, 80);
            if (bConnect)
            {
                NXConsole_Println("Connection to " + nexusDevice_IPAddress + ": Success");
                NXConsole_Println("Is there any data on this buffer");
                // Waits 250 ms so bytes the device sends on connect have arrived, then drains them
                // so later request/response reads do not pick up stale data.
                Thread.Sleep(250);
                // Each pass reads exactly the count available at that moment, and the loop repeats
                // until nothing is waiting.
                while (nxDeviceWiFi.nxClientSocketStream.Available > 0)
                {
                    byte[] byteBuffer = new byte[nxDeviceWiFi.nxClientSocketStream.Available];
                    NXConsole_Println($"Connection Open Clearing buffer by Reading:{byteBuffer.Length}");

                    nxDeviceWiFi.nxClientSocketStream.Receive(byteBuffer);
                }
                NXConsole_Println("buffer is now empty");
            }
            else
            {
                NXConsole_Println("Connection to " + nexusDevice_IPAddress +  ": FAILED");
            }
            return bConnect;
        }
        /// <summary>
        /// Does nothing when there is no client; afterwards nxDeviceWiFi is null.
        /// </summary>
        public void NXDevice_Client_SocketConnection_Close()
        {
            if (nxDeviceWiFi != null)
            {
                NXConsole_Println("Disconnecting from " + nxIPAddress);
                NXDisplayMessage_Println("");
                NXDisplayMessage_TimeStamp_Println(nxHostname + ": Connection Closing");
                if (nxDeviceWiFi.IsConnected())
                    nxDeviceWiFi.ConnectionClose();
                nxDeviceWiFi = null;
                NXDisplayMessage_TimeStamp_Println(nxHostname + ": Connection Closed");
            }
        }

        /// <summary>
        /// The client fills fmiList by reference; the list is cleared first so repeated calls do
        /// not accumulate duplicates.
        /// </summary>
        public void NXNXDevice_GetFileMetaDataList()
        {
            fmiList.Clear();
            nxDeviceWiFi.nxGet_FileList_MetaData(ref fmiList);
        }



        /// <summary>
        /// Local bounds are converted to UTC with the stored zone and compared to each session's
        /// UTC time over a half-open range: from is included, to is excluded. For example, in a
        /// UTC+2 zone, local 00:00 on day D becomes 22:00 UTC on day D-1, and a session at exactly
        /// the converted "to" time is left out.
        /// </summary>
        private int NXGet_Download_FileList(DateTime dateFromLocal, DateTime dateToLocal)
        {
            fmiDownLoadList.Clear();

            DateTime dateTimeUtcFrom = TimeZoneInfo.ConvertTimeToUtc(dateFromLocal, timeZoneInfoLocal);
            DateTime dateTimeUtcTo = TimeZoneInfo.ConvertTimeToUtc(dateToLocal, timeZoneInfoLocal);
            foreach (NX_File_MetaData_Item fmi in fmiList)
            {
                DateTime dtSessionUtc = fmi.NXGet_Session_DateTime_UTC();
                if ((dateTimeUtcFrom <= dtSessionUtc) && (dtSessionUtc < dateTimeUtcTo))
                    fmiDownLoadList.Add(fmi);
            }
            return fmiDownLoadList.Count;
        }
        /// <summary>
        /// Writes only to the process console; the two methods below go to event subscribers
        /// instead.
        /// </summary>
        public void NXConsole_Println(string msg)
        {
            Console.WriteLine(msg);
        }
        private void NXDisplayMessage_Println(string msg)
        {
            NXSendMessage_EventHandle( msg);
        }
        public void NXDisplayMessage_TimeStamp_Println(string msg)
        {
            NXSendMessage_TimeStamp_EventHandle(msg);
        }

        /// <summary>
        /// On failure the serial number, model and network fields keep whatever values they had
        /// before.
        /// </summary>
        public bool NXGet_DeviceConfig0()
        {
            MX_CONFIG_0_STRUCT_ITEM cfg_0_Item = new MX_CONFIG_0_STRUCT_ITEM();
            bool bGet = nxDeviceWiFi.nxConfig0_ReadBlock(ref cfg_0_Item);
            if (bGet)
            {
                current_NXDevice_SerialNo = cfg_0_Item.nxSerialNo;
                current_NXDevice_Model = cfg_0_Item.nxModel;
                current_NxNet_SSID = cfg_0_Item.nxSSID;
                current_NxNet_Password = cfg_0_Item.nxSSID_Password;
            }
            return bGet;
        }

        /// <summary>
        /// Does nothing for an empty list; otherwise starts the chain at the first session.
        /// </summary>
        private void NXMultiSessionS_Download_Start()
        {
            if (fmiDownLoadList.Count > 0)
            {
                idxCurrentSessionItem = 0;
                NX_MultiSession_Download_Start();
            }
        }

        /// <summary>
        /// Only raises the flag; the chain checks it after the current session completes.
        /// </summary>
        public void NXMultiSession_Download_Stop_Now()
        {
            isStop_Downloading_Now = true;
        }

        private bool NX_MultiSession_Download_Start()
        {
            isStop_Downloading_Now = false;
            current_NXFile_MetaData_Item = fmiDownLoadList[idxCurrentSessionItem];
              
            uint StartFile_MemoryBlockAddress = current_NXFile_MetaData_Item.BlockAddressOf_FileData;
            uint MemoryBlockCount = current_NXFile_MetaData_Item.DataBlockCount;
            isUTCDateTime_OK = true;

            if (nxDeviceWiFi != null)
            {
                // Handlers are attached before the streaming threads start and the request is sent
                // so no progress or completion event is missed; the end and timeout branches
                // detach them.
                nxDeviceWiFi.OnMultiBlocksAsync_ProgressEvent_Handler += this.NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler;
                nxDeviceWiFi.OnMultiBlocksAsync_CompletedEvent_Handler += this.NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler;

                NXSet_DownloadState(enDownloadStateType.enInProgress);

                // Starting a new chain discards paths from any earlier run.
                nxDBFile_Export_To_LIF_List.Clear();

                nxDeviceWiFi.nxMultiBlock_StartThreads();
                NXMultiBlockParameterItem mbi = new NXMultiBlockParameterItem(StartFile_MemoryBlockAddress, MemoryBlockCount);
              
                nxDeviceWiFi.NX_Session_Download(mbi);
                // Timing starts after the request call returns, so the reported rate measures from
                // that point.
                sessionDownloadTime_Start = DateTime.Now;

                NXConsole_Println($"Start Download {StartFile_MemoryBlockAddress} : {MemoryBlockCount}");

                string dtSession = current_NXFile_MetaData_Item.NXGet_Session_DateTime_At_TimeZone_ToString(timeZoneInfoLocal);
                NXDisplayMessage_Println("");
                NXDisplayMessage_Println($"Downloading NXSession: {idxCurrentSessionItem + 1}");
                NXDisplayMessage_TimeStamp_Println($"{nxHostname}: {dtSession} Size: {current_NXFile_MetaData_Item.NXBGet_FileSize_KiloBytes():#,##0}kB");

            }

            return false;
        }

        /// <summary>
        /// The .nxlif name built here is only shown to the user; NX_Session decides the output file
        /// from the NXDB path and NX_LIF_FolderPath.
        /// </summary>
        private void NXLIF_WriteFile(int idx,  string nxdbFilePath)
        {
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(nxdbFilePath);

                string lifFilePath = fileName + "." + nxLIF_FileExt;

                NXConsole_Println("nxSessionNow = new NX_Session");
                NX_Session.NX_Session nxSessionNow = new NX_Session.NX_Session(nxdbFilePath, NX_LIF_FolderPath);
                // Both auto-correct options are set on the session before the file is loaded and
                // exported.
                nxSessionNow.bAutoCorrect_IMU_AccX_Baseline = true;
                nxSessionNow.bAutoCorrect_IMU_LAG = true;


                NXConsole_Println("NX_LoadFile");
                NXDisplayMessage_TimeStamp_Println("NXLIF: Processing NXDB file");
                nxSessionNow.NX_LoadFile();
                NXConsole_Println("Call ExportLIF File()");

                NXDisplayMessage_TimeStamp_Println("NXLIF: Exporting to NXLIF file");
                NXDisplayMessage_TimeStamp_Println(nxHostname + " " + lifFilePath);
                nxSessionNow.NX_LIF_Export_LIF_File();
                NXDisplayMessage_TimeStamp_Println("NXLIF: Export Completed");

                NXConsole_Println("Returned from ExportLIFFile()");
            }
            catch (Exception e)
            {
                NXConsole_Println("Export_LIF_File Exception:" + e.Message);
                NXDisplayMessage_TimeStamp_Println($"NXLIF: LIF File NOT generated");

            }
        }
        /// <summary>
        /// Writes one session to a new NXDB database: the raw received bytes go into the
        /// byte-stream table, then device and session details go in as name/value rows.
        /// </summary>
        private void NXDB_WriteFile(NXMultiBlockParameterItem multiBlockParameterItem)
        {
            DateTime dtSession;
            if (isUTCDateTime_OK)
            {
                dtSession = current_NXFile_MetaData_Item.NXGet_Session_DateTime_UTC();
            }
            else
                dtSession = DateTime.Now;

            // The file name uses local time while the stored ticks below stay in the time used for
            // dtSession.
            DateTime dt = TimeZoneInfo.ConvertTimeFromUtc(dtSession, timeZoneInfoLocal);
            // Produces yyyyMMdd_HHmmss from the local session time, so names sort by session
            // start.
            string fileName = String.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}", 
                    dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

            // Uses the zone's base offset, which excludes daylight saving: +05:30 gives "_UTC0530"
            // and -05:00 gives "_UTC-0500".
            fileName += String.Format("_UTC{0:00}{1:00}", timeZoneInfoLocal.BaseUtcOffset.Hours, timeZoneInfoLocal.BaseUtcOffset.Minutes);

            // With serial "1234" the name ends "_1234.nxdb"; with no serial read it ends
            // "_NX_0.nxdb".
            if (current_NXDevice_SerialNo.Length > 0)
            {
                fileName += "_" + current_NXDevice_SerialNo;
            }
            else
            {
                fileName += "_NX_0";
            }

            fileName += "." + mtxdbFileExt;
            NXDisplayMessage_TimeStamp_Println(nxHostname + ": " + fileName);
            string dataSessionFilePath = NX_IndividualSession_NXDB_FolderPath + "\\" + fileName;
            current_NXDB_FilePath = dataSessionFilePath;
            // Recorded before the file is created so the completion handler can export the last
            // entry to LIF.
            nxDBFile_Export_To_LIF_List.Add(current_NXDB_FilePath);
            // An existing file with the same name is deleted so the tables are created in an empty
            // database rather than added to old data.
            if (File.Exists(dataSessionFilePath))
            {
                File.Delete(dataSessionFilePath);
            }

            MTXSessionByteStreamItem mtxSessionByteStreamItem = new MTXSessionByteStreamItem();
            mtxSessionByteStreamItem.ByteStream = multiBlockParameterItem.rxBuffer;
            MTXSessionByteStream_Table mtxSessionByteStream_Table = new MTXSessionByteStream_Table(dataSessionFilePath);
            mtxSessionByteStream_Table.UpdateItem(mtxSessionByteStreamItem);

            NameValueTable nvTable = new NameValueTable(dataSessionFilePath);

            List<NameValueItem> nvData = new List<NameValueItem>();
            NameValueItem nvLoad = new NameValueItem();
            nvLoad.Name = "NXDevice_SerialNo";
            nvLoad.Value = current_NXDevice_SerialNo;
            nvData.Add(nvLoad);

            nvLoad = new NameValueItem();
            nvLoad.Name = "NXDevice_Model";
            nvLoad.Value = current_NXDevice_Model;
            nvData.Add(nvLoad);

            nvLoad = new NameValueItem();
            nvLoad.Name = "BlockStartAddress";
            nvLoad.Value = multiBlockParameterItem.dataBlock_StartAddress.ToString();
            nvData.Add(nvLoad);

            nvLoad = new NameValueItem();
            nvLoad.Name = "BlockCount";
            nvLoad.Value = multiBlockParameterItem.BlockCount.ToString();
            nvData.Add(nvLoad);

            nvLoad = new NameValueItem();
            nvLoad.Name = "Session_DateTimeTicks";
            // Ticks of dtSession: the session's UTC time normally, or the local current time when
            // isUTCDateTime_OK is false.
            nvLoad.Value = dtSession.Ticks.ToString();
            nvData.Add(nvLoad);

            nvLoad = new NameValueItem();
            nvLoad.Name = "Session_TimeZoneInfo";
            // Stores the zone's display name, not its offset, alongside the ticks.
            nvLoad.Value = timeZoneInfoLocal.DisplayName;
            nvData.Add(nvLoad);

            nvTable.InsertAll(nvData);
        }

        /// <summary>
        /// Raised by the client when one session's blocks are all received or the transfer timed
        /// out; it either chains the next session or ends the device run.
        /// </summary>
        private void NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler(object sender, OnMultiBlocksAsync_CompletedEventArgs event_Args)
        {
            // On timeout no file is written: the state and status record the failing session, the
            // streaming thread stops, both handlers are detached, the connection closes and the
            // device-completed event fires.
            if (event_Args.TimeoutError == true)
            {
                NXConsole_Println("NXDevice Session Download Timed-Out");
                NXSet_DownloadState(enDownloadStateType.enTimeOut);
                NXSet_ToDo(false);
                nxDeviceWiFi.NXDevice_Stop_NXDeviceStreamingThread();
                nxDeviceWiFi.OnMultiBlocksAsync_ProgressEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler;
                nxDeviceWiFi.OnMultiBlocksAsync_CompletedEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler;
                int nFileCount = fmiDownLoadList.Count;
                NXSet_Status($"Time-Out Error {idxCurrentSessionItem + 1}/{nFileCount}");
                NXDevice_Client_SocketConnection_Close();

                // The 100 ms pause separates closing the connection from raising the completion
                // event.
                Thread.Sleep(100);
                NX_Device_Download_Completed_EventHandle();
            }
            else
            {
                sessionDownloadTime_Stop = DateTime.Now;
                TimeSpan ts = new TimeSpan(sessionDownloadTime_Stop.Ticks - sessionDownloadTime_Start.Ticks);
                // Integer halving of the block count: 2048 blocks gives 1024 kB, an odd 2049 also
                // gives 1024; over 4.0 s that reports 256 kB/s.
                uint nKB = current_NXFile_MetaData_Item.DataBlockCount / 2;
                double kb_per_s = nKB / ts.TotalSeconds;
                NXDisplayMessage_Println($"Session Download Stats: Time:{ts.TotalSeconds:0.0}s Size:{nKB:#,##0}kB  Rate:{kb_per_s:#,##0} kB/s");

                NXConsole_Println($"Session Download Complete");
                nxProgressValue = 100;

                NXDisplayMessage_TimeStamp_Println("NXDB: Writing NXDB file");
                // The NXDB file is written before the LIF export because the export reads the path
                // it records.
                NXDB_WriteFile(event_Args.multiBlockParameterItem);
                if (isWrite_NX_LIF)
                {
                    NXConsole_Println("GoTo NXLIF_WriteFile");
                    // Exports only the file just written, so LIF generation happens session by
                    // session within the chain.
                    NXLIF_WriteFile(idxCurrentSessionItem, nxDBFile_Export_To_LIF_List[nxDBFile_Export_To_LIF_List.Count-1]);
                    NXConsole_Println("Returned from NXLIF_WriteFile");
                }
                NX_Session_Download_Progress_EventHandle();
                // Chains on only when no stop was requested and at least one more session remains;
                // with 5 sessions the index runs 0 to 4, and completion at index 4 ends the run.
                if ((isStop_Downloading_Now == false) && (idxCurrentSessionItem < (fmiDownLoadList.Count - 1)))
                {
                    idxCurrentSessionItem++;

                    current_NXFile_MetaData_Item = fmiDownLoadList[idxCurrentSessionItem];

                    uint StartFile_MemoryBlockAddress = current_NXFile_MetaData_Item.BlockAddressOf_FileData;
                    uint MemoryBlockCount = current_NXFile_MetaData_Item.DataBlockCount;
                    // Each session request repeats the setup from NX_MultiSession_Download_Start
                    // except that handlers stay attached and threads are not restarted.
                    isUTCDateTime_OK = true;

                    NXSet_DownloadState(enDownloadStateType.enInProgress);

                    NXConsole_Println("Having a Breather of 100ms before next NXSession request");
                    // A 100 ms pause after writing the previous files comes before the next
                    // request is sent to the device.
                    Thread.Sleep(100);

                    NXMultiBlockParameterItem mbi = new NXMultiBlockParameterItem(StartFile_MemoryBlockAddress, MemoryBlockCount);
                    nxDeviceWiFi.NX_Session_Download(mbi);

                    sessionDownloadTime_Start = DateTime.Now;

                    string dtSession = current_NXFile_MetaData_Item.NXGet_Session_DateTime_At_TimeZone_ToString(timeZoneInfoLocal);
                    NXDisplayMessage_Println("");
                    NXDisplayMessage_Println($"Downloading NXSession: {idxCurrentSessionItem + 1}");
                    NXDisplayMessage_TimeStamp_Println($"{nxHostname}: {dtSession} Size: {current_NXFile_MetaData_Item.NXBGet_FileSize_KiloBytes():#,##0}kB");
                    NXDisplayMessage_Println($"Generate NX-LIF file: {isWrite_NX_LIF}");

                }
                else
                {
                    // End of the run: the state becomes completed even when the user stopped
                    // early; only the status text tells the two apart.
                    NXSet_DownloadState(enDownloadStateType.enCompleted);
                    NXSet_ToDo(false);
                    nxDeviceWiFi.NXDevice_Stop_NXDeviceStreamingThread();
                    nxDeviceWiFi.OnMultiBlocksAsync_ProgressEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler;
                    nxDeviceWiFi.OnMultiBlocksAsync_CompletedEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler;
                    int nFileCount = fmiDownLoadList.Count;
                    // For example, 3 sessions finished gives "Done: 3/3", and a stop after session
                    // 2 of 5 gives "EndUser stopped Download  2/5".
                    if (isStop_Downloading_Now == false)
                        NXSet_Status($"Done: {idxCurrentSessionItem + 1}/{nFileCount}");
                    else
                        NXSet_Status($"EndUser stopped Download  {idxCurrentSessionItem + 1}/{nFileCount}");
                    // The power-off command is sent before the connection is closed, since it
                    // needs the open client.
                    if (isNXDevicePowerOff)
                    {
                        nxDeviceWiFi.nxDBase_SendCmd_NXDevice_PowerOff();
                    }

                    Thread.Sleep(100);
                    NXDevice_Client_SocketConnection_Close();

                    Thread.Sleep(100);
                    NX_Device_Download_Completed_EventHandle();
                }
            }
        }
        private void Original_NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler(object sender, OnMultiBlocksAsync_CompletedEventArgs event_Args)
        {
            if (event_Args.TimeoutError == true)
            {
                NXConsole_Println("NXDevice Session Download Timed-Out");
                NXSet_DownloadState(enDownloadStateType.enTimeOut);
                NXSet_ToDo(false);
                nxDeviceWiFi.NXDevice_Stop_NXDeviceStreamingThread();
                nxDeviceWiFi.OnMultiBlocksAsync_ProgressEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler;
                nxDeviceWiFi.OnMultiBlocksAsync_CompletedEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler;
                int nFileCount = fmiDownLoadList.Count;
                NXSet_Status($"Time-Out Error {idxCurrentSessionItem + 1}/{nFileCount}");
                NXDevice_Client_SocketConnection_Close();

                Thread.Sleep(100);
                NX_Device_Download_Completed_EventHandle();
            }

            else
            {
                sessionDownloadTime_Stop = DateTime.Now;
                TimeSpan ts = new TimeSpan(sessionDownloadTime_Stop.Ticks - sessionDownloadTime_Start.Ticks);
                uint nKB = current_NXFile_MetaData_Item.DataBlockCount / 2;
                double kb_per_s = nKB / ts.TotalSeconds;
                NXDisplayMessage_Println($"Session Download Stats: {nKB} kB {ts.TotalSeconds:0.0}s {kb_per_s:0} kB/s");

                NXConsole_Println($"Session Download Complete");
                nxProgressValue = 100;

                MX_DataArrayItem dataArrayItem = new MX_DataArrayItem()
                {
                    BlockStartAddress = event_Args.multiBlockParameterItem.dataBlock_StartAddress,
                    BlockCount = event_Args.multiBlockParameterItem.BlockCount,
                    byteData = event_Args.multiBlockParameterItem.rxBuffer,
                };


                NXDB_WriteFile(event_Args.multiBlockParameterItem);

                NX_Session_Download_Progress_EventHandle();
                if ((isStop_Downloading_Now == false) && (idxCurrentSessionItem < (fmiDownLoadList.Count - 1)))
                {
                    idxCurrentSessionItem++;

                    current_NXFile_MetaData_Item = fmiDownLoadList[idxCurrentSessionItem];

                    uint StartFile_MemoryBlockAddress = current_NXFile_MetaData_Item.BlockAddressOf_FileData;
                    uint MemoryBlockCount = current_NXFile_MetaData_Item.DataBlockCount;
                    isUTCDateTime_OK = true;

                    NXSet_DownloadState(enDownloadStateType.enInProgress);

                    NXMultiBlockParameterItem mbi = new NXMultiBlockParameterItem(StartFile_MemoryBlockAddress, MemoryBlockCount);
                    nxDeviceWiFi.NX_Session_Download(mbi);

                    sessionDownloadTime_Start = DateTime.Now;

                    NX_File_MetaData_Item nX_File_MetaData_Item = fmiDownLoadList[idxCurrentSessionItem];
                    string dtSession = current_NXFile_MetaData_Item.NXGet_Session_DateTime_At_TimeZone_ToString(timeZoneInfoLocal);
                    NXDisplayMessage_TimeStamp_Println(nxHostname + ": " + dtSession + " KB:" + current_NXFile_MetaData_Item.NXBGet_FileSize_KiloBytes());

                }
                else
                {
                    if ((isStop_Downloading_Now == false) && isWrite_NX_LIF) 
                    {
                        NXDisplayMessage_Println("");
                        NXDisplayMessage_TimeStamp_Println($"{nxHostname}: Creating {nxDBFile_Export_To_LIF_List.Count} NXLIF files");
                        int idxNXLIF = 1;
                        foreach (string nxdbFilePath in nxDBFile_Export_To_LIF_List)
                        {
                            try
                            {
                                NXLIF_WriteFile(idxNXLIF++, nxdbFilePath);
                            }                            
                            catch (Exception ex)
                            {
                                NXDisplayMessage_Println($"{nxHostname}: {ex.Message}");
                                NXDisplayMessage_TimeStamp_Println($"{nxHostname}: LIF file NOT created" );

                            }


                        }
                    }

                    NXSet_DownloadState(enDownloadStateType.enCompleted);
                    NXSet_ToDo(false);
                    nxDeviceWiFi.NXDevice_Stop_NXDeviceStreamingThread();
                    nxDeviceWiFi.OnMultiBlocksAsync_ProgressEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler;
                    nxDeviceWiFi.OnMultiBlocksAsync_CompletedEvent_Handler -= this.NxDeviceWiFi_OnMultiBlocksAsync_CompletedEvent_Handler;
                    int nFileCount = fmiDownLoadList.Count;
                    if (isStop_Downloading_Now == false)
                        NXSet_Status($"Done: {idxCurrentSessionItem + 1}/{nFileCount}");
                    else
                        NXSet_Status($"EndUser stopped Download  {idxCurrentSessionItem + 1}/{nFileCount}");
                    if (isNXDevicePowerOff)
                    {
                        nxDeviceWiFi.nxDBase_SendCmd_NXDevice_PowerOff();
                    }

                    Thread.Sleep(100);
                    NXDevice_Client_SocketConnection_Close();

                    Thread.Sleep(100);
                    NX_Device_Download_Completed_EventHandle();
                }
            }
        }

        /// <summary>
        /// Percentage of the current session's blocks: 512 of 2048 gives 25.0, and the int cast
        /// truncates fractions such as 33.3 to 33.
        /// </summary>
        private void BlockCountReceived_Progress(int blockCountReceived)
        {
            NXSet_Status($"InProgress {idxCurrentSessionItem + 1}/{fmiDownLoadList.Count}");

            double fv = (blockCountReceived * 1.0 / current_NXFile_MetaData_Item.DataBlockCount) * 100;
            nxProgressValue = (int)(fv);
            NX_Session_Download_Progress_EventHandle();
        }
        /// <summary>
        /// Raised by the client during a transfer; forwards the received block count to the
        /// progress calculation.
        /// </summary>
        private void NxDeviceWiFi_OnMultiBlocksAsync_ProgressEvent_Handler(object sender, OnMultiBlocksAsync_ProgressEventArgs e)
        {
            BlockCountReceived_Progress(e.BlockCountReceived);
        }

        #endregion Private Functions


        private void mxProducerTask_DeviceBasics()
        {
            NXDisplayMessage_Println("");
            NXDisplayMessage_Println("******************************");
            NXDisplayMessage_TimeStamp_Println(nxHostname + ": Connecting");
            if (NXDevice_Client_SocketConnection_Open(nxIPAddress))
            {
                NXDisplayMessage_TimeStamp_Println(nxHostname + ": Connected");

                NXConsole_Println("Having a Breather of 500ms before next Config0 request");
                Thread.Sleep(500);

                bool bSuccess = NXGet_DeviceConfig0();
                // A failed config read ends the run here, since the serial number it supplies is
                // needed for file names.
                if (!bSuccess)
                {
                    NXSet_DownloadState(enDownloadStateType.enError);
                    NXDisplayMessage_TimeStamp_Println(nxHostname + ": Error on call to Config0()");

                    NXSet_Status("Error in COMMS");
                    NXSet_ToDo(false);

                    NXDevice_Client_SocketConnection_Close();
                    Thread.Sleep(100);
                    NX_Device_Download_Completed_EventHandle();
                    return;
                }


                NXDisplayMessage_TimeStamp_Println(nxHostname + ": Get Session List");

                NXConsole_Println("Having a Breather of 250ms before next FileMetaDataList request");
                Thread.Sleep(250);

                // The full list is read first, then filtered by the stored local range.
                NXNXDevice_GetFileMetaDataList();
                int fileCount = NXGet_Download_FileList(dateRangeFromLocal, dateRangeToLocal);


                NXDisplayMessage_Println("");
                NXDisplayMessage_TimeStamp_Println("Session List for Date Range");
                int i = 1;
                // Lists only the in-range sessions, numbered from 01, so the user sees what will
                // be downloaded.
                foreach (NX_File_MetaData_Item fmi in fmiDownLoadList)
                {
                    string dtSession = $"{i:00}\t{fmi.NXGet_Session_DateTime_At_TimeZone(timeZoneInfoLocal)} \tSize:{fmi.NXBGet_FileSize_KiloBytes()}kB";
                    NXDisplayMessage_Println(dtSession);
                    i++;
                }
                // No sessions in range ends the run with status "Done: 0/0" and the connection
                // closed.
                if (fileCount == 0)
                {
                    NXSet_DownloadState(enDownloadStateType.enNoSessions);
                    NXDisplayMessage_TimeStamp_Println(nxHostname + ": No Sessions within DateTime Range");
                    int nFileCount = fmiDownLoadList.Count;
                    NXSet_Status($"Done: 0/{nFileCount}");
                    NXSet_ToDo(false);
                    NXDevice_Client_SocketConnection_Close();
                    Thread.Sleep(100);
                    NX_Device_Download_Completed_EventHandle();
                }
                else
                {
                    NXDisplayMessage_Println("");
                    NXDisplayMessage_TimeStamp_Println($"{nxHostname}: Downloading {fileCount} Sessions to NXDB files");

                    NXConsole_Println("Having a Breather of 100ms before next NXMultiSessionS_Download_Start() request");
                    Thread.Sleep(100);

                    // Only the first session request is issued from here; the completion handler
                    // takes over from there.
                    NXMultiSessionS_Download_Start();
                }
            }
            else
            {
                NXSet_DownloadState(enDownloadStateType.enError);
                NXDisplayMessage_TimeStamp_Println("Connection ERROR to " + nxHostname);
                NXSet_Status("Connection ERROR");
                NXSet_ToDo(false);
                NX_Device_Download_Completed_EventHandle();
            }
        }
    }
}
