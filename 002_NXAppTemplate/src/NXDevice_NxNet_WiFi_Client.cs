// The program's link to an NX device over NxNet WiFi: TCP port 80, one request at a time.
//
// Wire protocol (all numbers little-endian; a block is 512 bytes of the device memory):
//   Request, 9 bytes:  [cmd:1 byte][blockAddress:uint32][blockCount:uint32]
//     'R' (0x52) read blocks: the device answers with blockCount * 512 bytes from blockAddress on.
//     'P' (0x50) power off:   no answer; the device closes the connection and switches off.
//   Device memory:
//     block 0   config record:    "NXC0", then zero-padded ASCII fields of 32 bytes each at offsets
//                                 4 serial number, 36 model, 68 SSID, 100 SSID password.
//     block 1   session list:     [count:uint32], then count entries of 12 bytes
//                                 [start UTC:uint32 seconds since 1970-01-01][first block:uint32][block count:uint32]
//                                 (at most 42 sessions).
//     block 2.. session data:     each session's NX byte stream, block-aligned.
using NS_NXDevice;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NX_WirelessCommsLIB
{
    /// <summary>
    /// TCP client of one NX device. Config and session list are read on the caller's thread;
    /// session downloads are queued and served by one streaming thread that raises the progress
    /// and completed events.
    /// </summary>
    public class NXDevice_NxNet_WiFi_Client
    {
        /// <summary>
        /// No data for this long (or a socket closed mid-transfer) ends a read: Completed with TimeoutError.
        /// </summary>
        public static int nxTimeOut_ms = 5000;

        const int nxBlockSize = 512;
        const uint nxProgress_BatchBlockCount = 64;

        public Socket nxClientSocketStream = null;

        public event EventHandler<OnMultiBlocksAsync_ProgressEventArgs> OnMultiBlocksAsync_ProgressEvent_Handler;
        public event EventHandler<OnMultiBlocksAsync_CompletedEventArgs> OnMultiBlocksAsync_CompletedEvent_Handler;

        Queue<NXMultiBlockParameterItem> nxDownloadQueue = new Queue<NXMultiBlockParameterItem>();
        AutoResetEvent nxDownloadQueued = new AutoResetEvent(false);
        volatile bool isStop_StreamingThread = false;

        public NXDevice_NxNet_WiFi_Client()
        {
        }

        public bool ConnectionOpen(string ipAddress, int port)
        {
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult ar = socket.BeginConnect(IPAddress.Parse(ipAddress), port, null, null);
                if (ar.AsyncWaitHandle.WaitOne(nxTimeOut_ms) && socket.Connected)
                {
                    socket.EndConnect(ar);
                    nxClientSocketStream = socket;
                    return true;
                }
                socket.Close();
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool IsConnected()
        {
            return (nxClientSocketStream != null) && nxClientSocketStream.Connected;
        }

        public void ConnectionClose()
        {
            Socket socket = nxClientSocketStream;
            nxClientSocketStream = null;
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                socket.Close();
            }
        }

        /// <summary>
        /// Reads the config record (block 0); false when it does not arrive or is not one.
        /// </summary>
        public bool nxConfig0_ReadBlock(ref MX_CONFIG_0_STRUCT_ITEM cfg_0_Item)
        {
            byte[] block = new byte[nxBlockSize];
            if (!nxReadBlocks(0, 1, block, null) || Encoding.ASCII.GetString(block, 0, 4) != "NXC0")
                return false;
            cfg_0_Item.nxSerialNo = nxGet_String(block, 4);
            cfg_0_Item.nxModel = nxGet_String(block, 36);
            cfg_0_Item.nxSSID = nxGet_String(block, 68);
            cfg_0_Item.nxSSID_Password = nxGet_String(block, 100);
            return true;
        }

        /// <summary>
        /// Adds every session of the session list (block 1) to fmiList; adds nothing when it does not arrive.
        /// </summary>
        public void nxGet_FileList_MetaData(ref List<NX_File_MetaData_Item> fmiList)
        {
            byte[] block = new byte[nxBlockSize];
            if (!nxReadBlocks(1, 1, block, null))
                return;
            uint count = Math.Min(BitConverter.ToUInt32(block, 0), (nxBlockSize - 4) / 12);
            for (int i = 0; i < count; i++)
            {
                int offset = 4 + i * 12;
                fmiList.Add(new NX_File_MetaData_Item()
                {
                    Session_DateTime_UTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BitConverter.ToUInt32(block, offset)),
                    BlockAddressOf_FileData = BitConverter.ToUInt32(block, offset + 4),
                    DataBlockCount = BitConverter.ToUInt32(block, offset + 8),
                });
            }
        }

        /// <summary>
        /// Starts the streaming thread that serves NX_Session_Download requests.
        /// </summary>
        public void nxMultiBlock_StartThreads()
        {
            isStop_StreamingThread = false;
            new Thread(nxStreamingThread_Run) { IsBackground = true, Name = "NXDeviceStreaming" }.Start();
        }

        /// <summary>
        /// Queues one session download and returns; the streaming thread reads it.
        /// </summary>
        public void NX_Session_Download(NXMultiBlockParameterItem multiBlockParameterItem)
        {
            lock (nxDownloadQueue)
            {
                nxDownloadQueue.Enqueue(multiBlockParameterItem);
            }
            nxDownloadQueued.Set();
        }

        /// <summary>
        /// Only signals: called from inside the completed handler, which runs on the streaming thread.
        /// </summary>
        public void NXDevice_Stop_NXDeviceStreamingThread()
        {
            isStop_StreamingThread = true;
            nxDownloadQueued.Set();
        }

        public void nxDBase_SendCmd_NXDevice_PowerOff()
        {
            nxSendRequest((byte)'P', 0, 0);
        }

        private void nxStreamingThread_Run()
        {
            while (!isStop_StreamingThread && (nxClientSocketStream != null))
            {
                NXMultiBlockParameterItem mbi = null;
                lock (nxDownloadQueue)
                {
                    if (nxDownloadQueue.Count > 0)
                        mbi = nxDownloadQueue.Dequeue();
                }
                if (mbi == null)
                {
                    nxDownloadQueued.WaitOne(100);
                    continue;
                }
                bool bOK = nxReadBlocks(mbi.dataBlock_StartAddress, mbi.BlockCount, mbi.rxBuffer, (n) =>
                    OnMultiBlocksAsync_ProgressEvent_Handler?.Invoke(this, new OnMultiBlocksAsync_ProgressEventArgs() { BlockCountReceived = n }));
                OnMultiBlocksAsync_CompletedEvent_Handler?.Invoke(this, new OnMultiBlocksAsync_CompletedEventArgs() { TimeoutError = !bOK, multiBlockParameterItem = mbi });
            }
        }

        /// <summary>
        /// Sends a read request and receives blockCount blocks into rxBuffer, calling progress after each
        /// batch of blocks. False when no data comes for nxTimeOut_ms or the connection is lost.
        /// </summary>
        private bool nxReadBlocks(uint blockAddress, uint blockCount, byte[] rxBuffer, Action<int> progress)
        {
            if (!nxSendRequest((byte)'R', blockAddress, blockCount))
                return false;
            try
            {
                int received = 0;
                int batchBytes = (int)nxProgress_BatchBlockCount * nxBlockSize;
                while (received < rxBuffer.Length)
                {
                    int batchEnd = Math.Min(rxBuffer.Length, (received / batchBytes + 1) * batchBytes);
                    Socket socket = nxClientSocketStream;
                    if ((socket == null) || !socket.Poll(nxTimeOut_ms * 1000, SelectMode.SelectRead))
                        return false;
                    int n = socket.Receive(rxBuffer, received, batchEnd - received, SocketFlags.None);
                    if (n == 0)
                        return false;
                    received += n;
                    if ((progress != null) && (received == batchEnd))
                        progress(received / nxBlockSize);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool nxSendRequest(byte cmd, uint blockAddress, uint blockCount)
        {
            byte[] request = new byte[9];
            request[0] = cmd;
            BitConverter.GetBytes(blockAddress).CopyTo(request, 1);
            BitConverter.GetBytes(blockCount).CopyTo(request, 5);
            try
            {
                return nxClientSocketStream.Send(request) == request.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string nxGet_String(byte[] block, int offset)
        {
            return Encoding.ASCII.GetString(block, offset, 32).TrimEnd('\0');
        }
    }

    /// <summary>
    /// One session download: its first block and block count; rxBuffer receives the whole session.
    /// </summary>
    public class NXMultiBlockParameterItem
    {
        public uint dataBlock_StartAddress;
        public uint BlockCount;
        public byte[] rxBuffer;

        public NXMultiBlockParameterItem(uint startAddress, uint blockCount)
        {
            dataBlock_StartAddress = startAddress;
            BlockCount = blockCount;
            rxBuffer = new byte[blockCount * 512];
        }
    }

    public class OnMultiBlocksAsync_ProgressEventArgs : EventArgs
    {
        public int BlockCountReceived;
    }

    public class OnMultiBlocksAsync_CompletedEventArgs : EventArgs
    {
        public bool TimeoutError;
        public NXMultiBlockParameterItem multiBlockParameterItem;
    }
}

namespace NS_NXDevice
{
    /// <summary>
    /// One recorded session in the device's session list.
    /// </summary>
    public class NX_File_MetaData_Item
    {
        public DateTime Session_DateTime_UTC;
        public uint BlockAddressOf_FileData;
        public uint DataBlockCount;

        public DateTime NXGet_Session_DateTime_UTC()
        {
            return Session_DateTime_UTC;
        }

        public DateTime NXGet_Session_DateTime_At_TimeZone(TimeZoneInfo tzi)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(Session_DateTime_UTC, tzi);
        }

        public string NXGet_Session_DateTime_At_TimeZone_ToString(TimeZoneInfo tzi)
        {
            return NXGet_Session_DateTime_At_TimeZone(tzi).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Two blocks make one kB.
        /// </summary>
        public uint NXBGet_FileSize_KiloBytes()
        {
            return DataBlockCount / 2;
        }
    }

    /// <summary>
    /// The device's config record (block 0).
    /// </summary>
    public class MX_CONFIG_0_STRUCT_ITEM
    {
        public string nxSerialNo = "";
        public string nxModel = "";
        public string nxSSID = "";
        public string nxSSID_Password = "";
    }

    public class MX_DataArrayItem
    {
        public uint BlockStartAddress;
        public uint BlockCount;
        public byte[] byteData;
    }
}
