using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;

namespace NX_AppTemplate
{
    public class NxNet_Dispatcher
    {
        public NxNet_Dispatcher()
        {

        }
    }

    public class NXNexus_WiFi : NXNexus_Base
    {
        public NXNexus_WiFi(NXDeviceItem nxDeviceItem) : base(nxDeviceItem)
        {
        }
    }

    public class NXNexus_Base
    {
        public NXDeviceItem nxDeviceItem = null;

        public NXNexus_Base(NXDeviceItem _nxdeviceItem)
        {
            nxDeviceItem = _nxdeviceItem;
        }
    }


    public class NX_NetLan_WiFiItem
    {
        public string nxHostname { get; set; }
        public string nxIPAddress { get; set; }
        public string nxMacAddress { get; set; }
    }


    public class ThresholdReachedEventArgs : EventArgs
    {
        public int Threshold { get; set; }
        public DateTime TimeReached { get; set; }
    }

    public class NX_NxNet_Scanner
    {
        public DateTime _date_from_utc;
        public DateTime _date_to_utc;

        // *** NX_NxNet_ScannerEvents ***   
        public event EventHandler<string> NXScan_MessageEvent;
        public event EventHandler<NX_NetLan_WiFiItem> NXScan_ArpItem_FoundEvent;
        public event EventHandler<NX_NetLan_WiFiItem> NXScan_NXDeviceItem_FoundEvent;
        public event EventHandler<int> NXScan_StateEvent;
        public event EventHandler<int> NXScan_ThreadShutdwon_CompleteEvent;


        public Task nxTaskProducer_DynamicsArpItems = null;
        public Task nxTaskConsume_NXDeviceItem = null;

        void NX_SendMessage(string msg)
        {
            NXScan_MessageEvent?.Invoke(this, msg);
        }

        void NXScanningState_SendHandler(int i)
        {
            NXScan_StateEvent?.Invoke(this, i);
        }

        void NXScan_ThreadShutdwon_CompleteEventHandler()
        {
            NXScan_ThreadShutdwon_CompleteEvent?.Invoke(this, 0);
        }


        /// <summary>
        /// The flag is read and written under a lock because the UI thread sets it and the producer
        /// task polls it.
        /// </summary>
        private bool NX_Get_isTasks_KeepLoopingState()
        {
            bool ret = false;
            lock (Tasks_KeepLooping_LockState_Object)
            {
                ret = isTasks_KeepLooping_BoolState;
            }
            return ret;
        }

        private void NX_Set_isTasks_KeepLoopingState(bool tfState)
        {
            lock (Tasks_KeepLooping_LockState_Object)
            {
                isTasks_KeepLooping_BoolState = tfState;
            }
        }


        /// <summary>
        /// Only clears the flag. The producer finishes its current pass before it notices, and the
        /// consumer ends only after the producer calls CompleteAdding.
        /// </summary>
        public void NXScanningTasks_Stop()
        {
            NX_Set_isTasks_KeepLoopingState(false);
        }

        /// <summary>
        /// Only these four events are detached. The shutdown-complete event keeps its handlers.
        /// </summary>
        public void NX_Events_Clear()
        {
            NXScan_MessageEvent = null;
            NXScan_ArpItem_FoundEvent = null;
            NXScan_NXDeviceItem_FoundEvent = null;
            NXScan_StateEvent = null;
        }

        /// <summary>
        /// Every list and queue is recreated, so a restart does not see items from an earlier run.
        /// pingIdx is reset so the first pass pings the lower half.
        /// </summary>
        public void NXScanningTasks_Start()
        {
            // *** LIFE CYCLE of Scanning Tasks ***
            NX_Set_isTasks_KeepLoopingState(true);

            // *** NX_ArpTableScanner *** We Define & Get list of ALL dynamicAddress (from ARP) List of found ARP Items  
            nxScannerListOf_Dynamic_ArpTableItems = new List<NX_NetLan_WiFiItem>();

            // *** BlockingCollections: NX Producers & Consumers *** List of found NXDevice (from PING) in the NXScan_Subnet /24
            bcNXDeviceItem_List = new BlockingCollection<NX_NetLan_WiFiItem>();

            // *** NX_NxNetDevice_Scanner *** We Define & Get list of ALL found NX Devices  
            nxScannerListOf_NXDevices = new List<NX_NetLan_WiFiItem>();

            // *** BlockingCollections: NX Producers & Consumers *** List of found ARP Items in the NXScan_Subnet /24
            bcArpItem_List = new BlockingCollection<NX_NetLan_WiFiItem>();


            // Producer (-> Task 1): As ARP Items are found, Producer() signals & inserts them into BlockingCollection queue simultaneously  
            // Consumer (-> Task 2): Consumer() just loop thru the enumerable collection ...
            //                       ... & takes only available/completed ARP Items (those items that can be deque-ed via its BlockingCollection.Take)
            // and attempts to get NXDevice..

            pingIdx = 0;

            int from = 0;
            int to = 255;
            string currentIp = System.Configuration.ConfigurationManager.AppSettings["NXScan_Subnet"];
            ipAddress_SearchList = NX_GetListOfSubnetIps(currentIp, from, to);
            // The consumer starts first so it is already waiting on the device queue when the
            // producer begins adding.
            nxTaskConsume_NXDeviceItem = Task.Factory.StartNew(() => mxTaskConsume_NXDeviceItem());
            nxTaskProducer_DynamicsArpItems = Task.Factory.StartNew(() => mxTaskProduce_ArpItem());
        }


        public void NXResetLists()
        {
        }


        void mxTaskProduce_ArpItem()
        {
            while (NX_Get_isTasks_KeepLoopingState())
            {
                NXScanningState_SendHandler(3);
                NX_PingIpAddressList(ipAddress_SearchList);

                // These arp runs are started and not awaited or read. Only the run below reads the
                // table that the pings above have just filled.
                NX_ProcessRunCommand_ARP();
                NX_ProcessRunCommand_ARP();

                // Reads the ARP table and resolves each new dynamic entry inline on this producer
                // thread, feeding the device queue directly.
                NX_ProcessRunCommand_ARP_With_Ouput_EXT();

                NXScanningState_SendHandler(1);

                // The 2-second pause is skipped once a stop is requested, so the loop exits right
                // after the pass that saw the flag cleared.
                if (NX_Get_isTasks_KeepLoopingState()) Thread.Sleep(2000);
            }

            // Completing the device queue is what ends the consumer's foreach, which then raises
            // the shutdown-complete event. Without it the consumer task waits forever.
            bcNXDeviceItem_List.CompleteAdding();
            Console.WriteLine("mxTaskProduce_ArpItem completed");
        }


        public bool NXPingHost(string nameOrAddress)
        {
            bool pinged = false;

            Ping pinger = null;

            try
            {
                pinger = new Ping();
                // Returns false for any status other than Success, and also when a PingException
                // is thrown. Other exceptions still propagate.
                PingReply reply = pinger.Send(nameOrAddress, 3000);
                pinged = reply.Status == IPStatus.Success;

            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pinged;
        }


        void mxTaskConsume_NXDeviceItem()
        {
            // Blocks until an item is queued or CompleteAdding is called; the loop ends only after
            // completion and an empty queue.
            foreach (NX_NetLan_WiFiItem ndItem in bcNXDeviceItem_List.GetConsumingEnumerable())
            {
                // If devicedId NotFoundIn nxDeviceItem List ..
                int foundAt_nd = nxScannerListOf_NXDevices.FindIndex(x => x.nxIPAddress == ndItem.nxIPAddress);
                if (foundAt_nd < 0)
                {
                    // The device is pinged again with a 3-second timeout before it is reported. An
                    // item with no reply is dropped, and since it was removed from the search list
                    // it is reported only if a later ARP pass queues it again.
                    if (NXPingHost(ndItem.nxIPAddress) == false) continue;

                    // -> Task 2] Get/Copy NXDevice Item ..
                    lock (NXDevices_LockObject)
                        nxScannerListOf_NXDevices.Add(ndItem);            // Add (NXDevices Item) to the list ..
                    // Handlers run on the consumer task's thread, so anything touching Windows
                    // Forms controls has to marshal to the UI thread.
                    NXScan_NXDeviceItem_FoundEvent?.Invoke(this, ndItem);   // Fire event for listeners ..
                }

            }

            // Broadcast COMPLETION of the task
            Console.WriteLine("NXNet Scanner mxTaskConsume_NXDeviceItem() Exiting method");
            NXScan_ThreadShutdwon_CompleteEventHandler();
        }


        // *** Private HELPER functions *** 
        List<string> ipAddress_SearchList = null;

        BlockingCollection<NX_NetLan_WiFiItem> bcArpItem_List = new BlockingCollection<NX_NetLan_WiFiItem>();

        public List<NX_NetLan_WiFiItem> nxScannerListOf_Dynamic_ArpTableItems = new List<NX_NetLan_WiFiItem>();


        BlockingCollection<NX_NetLan_WiFiItem> bcNXDeviceItem_List = new BlockingCollection<NX_NetLan_WiFiItem>();
        public List<NX_NetLan_WiFiItem> nxScannerListOf_NXDevices = new List<NX_NetLan_WiFiItem>();

        bool isTasks_KeepLooping_BoolState = false;  // false default
        readonly Object Tasks_KeepLooping_LockState_Object = new Object();

        readonly Object CanPingNowLock = new Object();

        readonly Object NXDevices_LockObject = new Object();


        /// <summary>
        /// Only the first three octets of currentIp are used. Bounds are inclusive, so 0 to 255
        /// gives 256 entries.
        /// </summary>
        List<string> NX_GetListOfSubnetIps(string currentIp, int fromIPSubnet, int toIPSubnet)
        {
            string[] arrIpAddress = currentIp.Split('.');
            List<string> arrIpAddresses = new List<string>();
            for (int j = fromIPSubnet; j <= toIPSubnet; j++)
            {
                arrIpAddresses.Add($"{arrIpAddress[0]}.{arrIpAddress[1]}.{arrIpAddress[2]}.{j}");
            }
            return arrIpAddresses;
        }


        bool NX_IsValidIpAddress(string ipAddress)
        {
            IPAddress parsedAddress;
            return IPAddress.TryParse(ipAddress, out parsedAddress);
        }


        int pingIdx = 0;

        public void NX_PingIpAddressList(List<string> _ipAddress_SearchList)
        {
            int from = 0;
            int to = 0;

            // pingIdx alternates each pass, so one pass covers the lower half of the list and the
            // next the upper half.
            switch (pingIdx)
            {
                case 0:
                    from = 0;
                    // For the full 256-entry list, case 0 gives from = 0 and to = 127, and case 1
                    // gives from = 128 and to = 255.
                    to = _ipAddress_SearchList.Count / 2 - 1;
                    pingIdx = 1;
                    break;

                case 1:
                    from = _ipAddress_SearchList.Count / 2;
                    to = _ipAddress_SearchList.Count - 1;
                    pingIdx = 0;
                    break;
            }

            // Parallel.For treats its upper bound as exclusive, so it is given to + 1 and index
            // "to" itself is visited. With 256 entries this visits 0 to 127, then 128 to 255.
            Parallel.For(from, to + 1, delegate (int i)
            {
                NX_ProcessCommand_Ping(_ipAddress_SearchList[i]);
            });
        }


        void NX_ProcessCommand_Ping(string ipAddress)
        {
            // Skips any string that IPAddress.TryParse rejects before it is passed to the command
            // line.
            if (NX_IsValidIpAddress(ipAddress) == false) return;

            Process cmdProcess = new Process();
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdProcess.StartInfo.CreateNoWindow = true;
            cmdProcess.StartInfo.FileName = "ping";
            // Started and never awaited: one 8-byte echo with a 250 ms wait, sent only so the
            // address gets an ARP cache entry. The process is disposed when it exits.
            cmdProcess.StartInfo.Arguments = "-n 1 -w 250 -l 8  " + ipAddress;
            cmdProcess.EnableRaisingEvents = true;
            cmdProcess.Exited += (s, e) => cmdProcess.Dispose();

            cmdProcess.Start();

        }


        void NX_ProcessRunCommand_ARP()
        {
            Process cmdProcess = new Process();
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = false;
            cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdProcess.StartInfo.CreateNoWindow = true;
            cmdProcess.StartInfo.FileName = "arp";
            cmdProcess.StartInfo.Arguments = "-a";

            cmdProcess.Start();
            cmdProcess.Dispose();
        }

        void NX_ProcessRunCommand_ARP_With_Ouput_EXT()
        {
            Process cmdProcess = new Process();
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdProcess.StartInfo.CreateNoWindow = true;
            cmdProcess.StartInfo.FileName = "arp";
            cmdProcess.StartInfo.Arguments = "-a";

            
            cmdProcess.Start();
            string cmdResult = cmdProcess.StandardOutput.ReadToEnd();
            cmdProcess.WaitForExit();
            cmdProcess.Dispose();


            // Splitting on both '\r' and '\n' leaves an empty string between every CR and LF pair.
            // The loop below drops those.
            String[] resultArr = cmdResult.Split(new[] { '\r', '\n' });
            List<string> cmdStringList = resultArr.ToList();

            // Clean the Arp String
            for (int i = cmdStringList.Count - 1; i >= 0; i--)
            {
                if (cmdStringList[i].Length == 0)
                {
                    cmdStringList.RemoveAt(i);
                    continue;
                }

                // Only dynamic entries are kept. Static, broadcast and multicast rows and the
                // interface and header lines are discarded.
                if (cmdStringList[i].Contains("dynamic") == false)
                {
                    cmdStringList.RemoveAt(i);
                    continue;

                }
            }

            try
            {
                foreach (var cmdString in cmdStringList)
                {
                    string[] stringItems = cmdString.Split(' ');

                    var filteredStringItems = stringItems.Where(x => x.Length > 0);

                    // Query array's filtered extension method
                    // >> This will return all strings in array parameter where 'x' (for each string (x))
                    //    has a length grater than 0 , i.e. all extraneous whitespace and null strings are filtered out
                    stringItems = (filteredStringItems).ToArray();

                    // A usable row has at least three columns: address, physical address and type.
                    if (stringItems.Length > 2)
                    {
                        // Column 0 is the IP and column 1 the MAC in arp -a output.
                        NX_NetLan_WiFiItem nxArpItem_Req = new NX_NetLan_WiFiItem() { nxIPAddress = stringItems[0], nxMacAddress = stringItems[1] };
                        // Addresses already classified as non-devices are not resolved again.
                        int foundAt = nxScannerListOf_Dynamic_ArpTableItems.FindIndex(x => x.nxIPAddress == nxArpItem_Req.nxIPAddress);
                        if (foundAt < 0)
                        {
                            // -> Task 2] Get/Copy ARP Item ..
                            DoIsNXDeviceItem_EXT(nxArpItem_Req);
                        }
                    }
                    else
                    {
                        Console.WriteLine("NX_ProcessRunCommand_ARP_With_Ouput() -> stringItems.Length < 2 ");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }  
            
        }


        void DoIsNXDeviceItem_EXT(NX_NetLan_WiFiItem arpItem)
        {

            int foundAt_nd;
            lock (NXDevices_LockObject)
                foundAt_nd = nxScannerListOf_NXDevices.FindIndex(x => x.nxIPAddress == arpItem.nxIPAddress);
            if (foundAt_nd >= 0)
            {
                return;
            }

            // Only addresses that parse as IPs are passed to ping as an argument.
            if (NX_IsValidIpAddress(arpItem.nxIPAddress) == false) return;

            Process cmdProcess = new Process();
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdProcess.StartInfo.CreateNoWindow = true;
            cmdProcess.StartInfo.FileName = "ping";
            cmdProcess.StartInfo.Arguments = "-n 1 -w 250 -l 8  -a " + arpItem.nxIPAddress;


            string cmdResult = "";
            cmdProcess.Start();

            cmdProcess.WaitForExit();


            cmdResult = cmdProcess.StandardOutput.ReadToEnd();
            cmdProcess.Dispose();
            String[] resultArr = cmdResult.Split(new[] { '\r', '\n' });
            for (int idx = 0; idx < resultArr.Length; idx++)
            {
                if (resultArr[idx].Contains("Pinging") == true)
                {
                    // Old pattern (Still works fine) ..

                    string[] stringItems = resultArr[idx].Split(' ');
                    // Matching devices are recognised only by the "NX-" prefix in the resolved
                    // hostname.
                    if (stringItems[1].Contains("NX-") == true)
                    {
                        arpItem.nxHostname = stringItems[1];

                        // Remove IPaddress from queue so we don't keep Pinging it
                        int foundAt = ipAddress_SearchList.FindIndex(x => x == arpItem.nxIPAddress);
                        if (foundAt >= 0)
                        {
                            // Removing the address shrinks the search list, so later half-splits
                            // cover different addresses. This list is also read by the ping pass
                            // on the same producer thread.
                            ipAddress_SearchList.RemoveAt(foundAt);
                        }

                        // It means we got a Response, Now have found new NXDevice ..
                        NX_NetLan_WiFiItem nxItemNew = new NX_NetLan_WiFiItem() { nxHostname = arpItem.nxHostname, nxIPAddress = arpItem.nxIPAddress, nxMacAddress = arpItem.nxMacAddress };
                        // A copy is queued, so later changes to the ARP item do not reach the
                        // consumer.
                        bcNXDeviceItem_List.TryAdd(nxItemNew);
                    }
                    else
                    {
                        // 20230725/NEW: if this IP adress is in ipAddress_SearchList 
                        // Remove IPaddress from queue as this is not an NXNode Device so we don't keep Pinging it ..
                        int foundAt = ipAddress_SearchList.FindIndex(x => x == arpItem.nxIPAddress);
                        if (foundAt >= 0)
                        {
                            ipAddress_SearchList.RemoveAt(foundAt);
                        }
                        // Non-devices are remembered here, so later ARP passes skip them through
                        // the FindIndex check on this list.
                        nxScannerListOf_Dynamic_ArpTableItems.Add(arpItem);
                    }
                    // Only the first "Pinging" line is examined.
                    break;  //  inner loop ... we're done 
                }
            }
        }

        /// <summary>
        /// Queue-based variant: it consumes ARP items from bcArpItem_List, resolves their hostnames
        /// and feeds the device queue. A stop request is honoured between items.
        /// </summary>
        void mxTaskConsume_ArpItem_Produce_NXDeviceItem()
        {
            foreach (NX_NetLan_WiFiItem arpItem in bcArpItem_List.GetConsumingEnumerable())
            {
                if (NX_Get_isTasks_KeepLoopingState() == false)
                {
                    // Asking for a cancellation..must exit from thread ..
                    break;
                }


                // If ArpItem is not an existing KnownDevice, then ping it to see if it's an NXDevice ..
                int foundAt_nd;
                lock (NXDevices_LockObject)
                    foundAt_nd = nxScannerListOf_NXDevices.FindIndex(x => x.nxIPAddress == arpItem.nxIPAddress);

                if (foundAt_nd >= 0)
                {
                    continue; 
                }

                if (NX_IsValidIpAddress(arpItem.nxIPAddress) == false)
                {
                    continue;
                }

                    // Get Hostname to see if it's an NX-Device
                    Process cmdProcess = new Process();
                    cmdProcess.StartInfo.UseShellExecute = false;
                    cmdProcess.StartInfo.RedirectStandardOutput = true;
                    cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    cmdProcess.StartInfo.CreateNoWindow = true;
                    cmdProcess.StartInfo.FileName = "ping";
                    cmdProcess.StartInfo.Arguments = "-n 1 -w 250 -l 8  -a " + arpItem.nxIPAddress;


                    string cmdResult = "";
                    // The lock covers only the process start. Reading the output happens outside
                    // it, so several resolves can run at once.
                    lock (CanPingNowLock)
                    {
                        cmdProcess.Start();
                    }

                    cmdResult = cmdProcess.StandardOutput.ReadToEnd();
                    cmdProcess.Dispose();
                    String[] resultArr = cmdResult.Split(new[] { '\r', '\n' });
                    for (int idx = 0; idx < resultArr.Length; idx++)
                    {
                        if (resultArr[idx].Contains("Pinging") == true)
                        {
                            // Old pattern (still works)

                            string[] stringItems = resultArr[idx].Split(' ');
                            if (stringItems[1].Contains("NX-") == true)
                            {
                                arpItem.nxHostname = stringItems[1];

                                // Remove IPaddress from queue so we don't keep Pinging it ..
                                int foundAt = ipAddress_SearchList.FindIndex(x => x == arpItem.nxIPAddress);
                                if (foundAt >= 0)
                                {
                                    ipAddress_SearchList.RemoveAt(foundAt);
                                }

                                // It means we got a Response, Now we found new NXDevice ..
                                NX_NetLan_WiFiItem nxItemNew = new NX_NetLan_WiFiItem() { nxHostname = arpItem.nxHostname, nxIPAddress = arpItem.nxIPAddress, nxMacAddress = arpItem.nxMacAddress };
                                bcNXDeviceItem_List.TryAdd(nxItemNew);
                            }
                            else
                            {
                                // 20230725/NEW: if this IP adress is in ipAddress_SearchList

                                // Remove IPaddress from queue as this is not an NXNode Device so we don't keep Pinging it ..
                                int foundAt = ipAddress_SearchList.FindIndex(x => x == arpItem.nxIPAddress);
                                if (foundAt >= 0)
                                {
                                    ipAddress_SearchList.RemoveAt(foundAt);
                                }
                                nxScannerListOf_Dynamic_ArpTableItems.Add(arpItem);
                            }
                            break;  //  inner loop ... we're done 
                        }
                    }
            }

            // Do this to complete bcNXDeviceItem_List.GetConsumingEnumerable() and say Task.run() is completed
            bcNXDeviceItem_List.CompleteAdding();
            Console.WriteLine("mxTaskConsume_ArpItem_Produce_NXDeviceItem completed");


        }

        /// <summary>
        /// Same parsing as the _EXT version, except that new entries are handed to bcArpItem_List
        /// instead of being resolved inline.
        /// </summary>
        void NX_ProcessRunCommand_ARP_With_Ouput()
        {
            Process cmdProcess = new Process();
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            cmdProcess.StartInfo.CreateNoWindow = true;
            cmdProcess.StartInfo.FileName = "arp";
            cmdProcess.StartInfo.Arguments = "-a";

            cmdProcess.Start();
            string cmdResult = cmdProcess.StandardOutput.ReadToEnd();
            cmdProcess.WaitForExit();
            cmdProcess.Dispose();


            String[] resultArr = cmdResult.Split(new[] { '\r', '\n' });
            List<string> cmdStringList = resultArr.ToList();

            // Clean the Arp String
            for (int i = cmdStringList.Count - 1; i >= 0; i--)
            {
                if (cmdStringList[i].Length == 0)
                {
                    cmdStringList.RemoveAt(i);
                    continue;
                }

                if (cmdStringList[i].Contains("dynamic") == false)
                {
                    cmdStringList.RemoveAt(i);
                    continue;

                }
            }





            try
            {
                foreach (var cmdString in cmdStringList)
                {
                    string[] stringItems = cmdString.Split(' ');

                    var filteredStringItems = stringItems.Where(x => x.Length > 0);

                    // Query array's filtered extension method
                    // >> This will return all strings in array parameter where 'x' (for each string (x))
                    //    has a length grater than 0 , i.e. all extraneous whitespace and null strings are filtered out
                    stringItems = (filteredStringItems).ToArray();

                    if (stringItems.Length > 2)
                    {
                        NX_NetLan_WiFiItem nxArpItem_Req = new NX_NetLan_WiFiItem() { nxIPAddress = stringItems[0], nxMacAddress = stringItems[1] };
                        int foundAt = nxScannerListOf_Dynamic_ArpTableItems.FindIndex(x => x.nxIPAddress == nxArpItem_Req.nxIPAddress);
                        if (foundAt < 0)
                        {
                            // -> Task 2] Get/Copy ARP Item ..
                            bcArpItem_List.Add(nxArpItem_Req);  // Add to BlockingCollection ..
                        }
                    }
                    else
                    {
                        Console.WriteLine("NX_ProcessRunCommand_ARP_With_Ouput() -> stringItems.Length < 2 ");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

















        /// <summary>
        /// "to" is exclusive here as well.
        /// </summary>
        public void NX_PingIpAddressList(List<string> ipAddress_SearchList, int from, int to)
        {
            Parallel.For(from, to, delegate (int i)
            {
                NX_ProcessCommand_Ping(ipAddress_SearchList[i]);
            });
        }

        public void NX_PingIpAddressListBy2(List<string> ipAddress_SearchList)
        {
            // Flips the start index each call, so successive calls begin at 0 or 1.
            pingIdx = pingIdx == 0 ? 1 : 0;

            int to = ipAddress_SearchList.Count - 1;
            Parallel.For(0, to, delegate (int i)
            {
                // With k = i * 2 + pingIdx, an index of about half the count already passes the
                // last entry. Those iterations do nothing because of the k > to check.
                int k = i * 2 + pingIdx;   // Step by 2

                if (k > to)
                {

                }
                else
                {
                    NX_ProcessCommand_Ping(ipAddress_SearchList[k]);
                }
            });
        }

    }
}
