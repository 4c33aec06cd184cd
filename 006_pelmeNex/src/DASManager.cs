/*
 * Builds and runs one data-acquisition session from the module's configuration: a NetworkManager
 * for the transport, one NetworkProtocolManager per enabled protocol entry, and a WorkManager that
 * needs the protocols named AT and ACK. Run creates these in that order, subscribes every protocol
 * manager to the network's DatagramReceived event, then starts a background thread that calls the
 * WorkManager's CheckSensorSystem every half second. mIsStopEvent is the shared signal that ends
 * that loop, and Stop sets it, shuts the parts down and joins the thread. OnRunNeworkProtocol
 * rebuilds only the protocol layer and rewires the event handlers, without touching the worker
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sriConfiger;

namespace pelmeNex
{
    /// <summary>
    /// Owns the transport, protocol and command layers for one DASModule; Run can be called again
    /// on the same instance because it begins by stopping whatever is running.
    /// </summary>
    public class DASManager
    {

        /// <summary>
        /// Back-reference used to read the configuration through GetModuleConfiger and handed to
        /// every part this class creates.
        /// </summary>
        private DASModule mDASModule;
        private Thread mThread = null;
        /// <summary>
        /// Signals the worker loop to exit; it starts signaled so a fresh instance counts as
        /// stopped, and Run resets it just before starting the thread.
        /// </summary>
        private ManualResetEvent mIsStopEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set by the worker thread when its loop ends, whether normally or through an exception;
        /// Run resets it together with the stop event.
        /// </summary>
        private ManualResetEvent mIsStopedEvent = new ManualResetEvent(true);

        /// <summary>
        /// Public so DASModule can attach handlers and call it directly; OnCreateNetwork replaces
        /// this instance, and handlers attached to the earlier one stay on that object.
        /// </summary>
        public NetworkManager mNetworkManager = null;
        /// <summary>
        /// Null until OnCreateNetworkProtocol runs; each rebuild assigns a new list.
        /// </summary>
        List<NetworkProtocolManager> mNetworkProtocolManagerList = null;
        public WorkManager mWorkManager = null;

       
        /// <summary>
        /// Serializes Stop and OnStopNeworkProtocol so two shutdowns do not interleave.
        /// </summary>
        private object thisLock = new object();


        /// <summary>
        /// Creates a NetworkManager at once so DASModule's constructor can subscribe to its
        /// DatagramReceived before any Run.
        /// </summary>
        public DASManager(DASModule module)
        {
            mDASModule = module;
            mNetworkManager = new NetworkManager(mDASModule);
        }

        public WorkManager GetWorkManager() { return mWorkManager; }

        /// <summary>
        /// Returns false at the first layer that cannot be created; in that case the worker thread
        /// is not started and both events stay as Stop left them.
        /// </summary>
        public bool Run()
        {
            // Tears down the previous session first, including joining its worker thread, so one
            // instance has at most one running worker.
            this.Stop();
            
            if (!OnCreateNetwork())
            {
                return false;
            }
            if (!OnCreateNetworkProtocol())
            {
                return false;
            }
            if (!OnCreateWorkManager())
            {
                return false;
            }
            // Every protocol manager is subscribed to the same event, so each one is called with
            // every datagram the transport raises.
            foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
            {
                mNetworkManager.DatagramReceived += new NetworkManager.DatagramReceivedDelegate(item.OnDatagramReceived);
            }
            // Both events must be cleared before the thread starts; otherwise the loop would see
            // the stop signal on its first check and exit at once.
            mIsStopEvent.Reset();
            mIsStopedEvent.Reset();
            mThread = new Thread(OnThreadFunction);
            // A background thread does not keep the process alive if Stop is never called.
            mThread.IsBackground = true;
            mThread.Start();
            return true;
        }

        /// <summary>
        /// Rebuilds the protocol list with the caller's options and creates a new WorkManager, then
        /// rewires the network event; it neither recreates the transport nor starts the worker
        /// thread. sensorDateUint matters only through the AD check, and protocolName starts a
        /// protocol even when its IsEnable setting is not TRUE.
        /// </summary>
        public bool OnRunNeworkProtocol(string sensorDateUint = "", string protocolName = "", int chNum = 0, bool isCanFd = false)
        {
            if (!OnCreateNetworkProtocol(sensorDateUint, protocolName, chNum,isCanFd))
            {
                return false;
            }
            if (!OnCreateWorkManager())
            {
                return false;
            }
            // Assigning null drops every handler on the event, including those added by Run and by
            // the DASModule constructor, so the old protocol managers stop receiving datagrams.
            mNetworkManager.DatagramReceived = null;
            foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
            {
                // Delegate equality compares target and method, so a freshly built delegate
                // matches one already in the invocation list; this check keeps any handler from
                // being added twice.
                if (mNetworkManager.DatagramReceived == null || !mNetworkManager.DatagramReceived.GetInvocationList().Contains(new NetworkManager.DatagramReceivedDelegate(item.OnDatagramReceived)))
                {
                    mNetworkManager.DatagramReceived += new NetworkManager.DatagramReceivedDelegate(item.OnDatagramReceived);
                }
            }
            // The module's own handler is added last, so it is called after the protocol managers
            // and feeds the raw datagram queue that DASModule drains.
            if (mNetworkManager.DatagramReceived == null || !mNetworkManager.DatagramReceived.GetInvocationList().Contains(new NetworkManager.DatagramReceivedDelegate(mDASModule.OnDatagramReceived)))
            {
                mNetworkManager.DatagramReceived += new NetworkManager.DatagramReceivedDelegate(mDASModule.OnDatagramReceived);
            }
            return true;
        }

        
            

        /// <summary>
        /// Reads the interface settings into a semicolon-separated key=value string and starts a
        /// new NetworkManager with it. A missing setting returns false before mNetworkManager is
        /// replaced.
        /// </summary>
        private bool OnCreateNetwork()
        {
            ParamHelper paramHelper = mDASModule.GetModuleConfiger();
            if (paramHelper == null)
            {
                return false;
            }
            string infor = "";
            string paramVal = "";
            if (!paramHelper.GetParam("Communication/Interface", "Type", out paramVal))
            {
                return false;
            }
            infor = infor + "commType=" + paramVal + ";";
            // Type is compared with one fixed literal: a match reads the SerialPort section, and
            // any other value reads the Networks section, giving
            // commType=<Type>;remoteIP=<RemoteIP>;remotePort=<RemotePort>;localIP=<LocalIP>;localPort=<LocalPort>;.
            if (paramVal != "串口")
            {
                string paramVal1 = "";
                string paramVal2 = "";
                string paramVal3 = "";
                string paramVal4 = "";
                if (!paramHelper.GetParam("Communication/Interface/Networks", "RemoteIP", out paramVal1))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/Networks", "RemotePort", out paramVal2))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/Networks", "LocalIP", out paramVal3))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/Networks", "LocalPort", out paramVal4))
                {
                    return false;
                }
                infor = infor + "remoteIP=" + paramVal1 + ";";
                infor = infor + "remotePort=" + paramVal2 + ";";
                infor = infor + "localIP=" + paramVal3 + ";";
                infor = infor + "localPort=" + paramVal4 + ";";
            }
            else
            {
                string paramVal1 = "";
                string paramVal2 = "";
                string paramVal3 = "";
                string paramVal4 = "";
                string paramVal5 = "";
                if (!paramHelper.GetParam("Communication/Interface/SerialPort", "PortName", out paramVal1))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/SerialPort", "BaudRate", out paramVal2))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/SerialPort", "StopBit", out paramVal3))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/SerialPort", "DataBit", out paramVal4))
                {
                    return false;
                }
                if (!paramHelper.GetParam("Communication/Interface/SerialPort", "Parity", out paramVal5))
                {
                    return false;
                }
                infor = infor + "portName=" + paramVal1 + ";";
                infor = infor + "baudRate=" + paramVal2 + ";";
                infor = infor + "stopBit=" + paramVal3 + ";";
                infor = infor + "dataBit=" + paramVal4 + ";";
                infor = infor + "parity=" + paramVal5 + ";";
            }
            
            // A new instance replaces the one made in the constructor; handlers subscribed on the
            // old instance are not moved to it.
            mNetworkManager = new NetworkManager(mDASModule);
            if (!mNetworkManager.OnRun(infor))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops only the protocol managers and signals the worker loop to end. The transport and
        /// WorkManager keep running and the thread is not joined, so the loop may finish its
        /// current iteration after this returns.
        /// </summary>
        public bool OnStopNeworkProtocol()
        {
            lock (thisLock)
            {
                mIsStopEvent.Set();
                if (mNetworkProtocolManagerList != null)
                {
                    foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
                    {
                        if (item != null)
                        {
                            item.Stop();
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Rebuilds mNetworkProtocolManagerList from the Communication/Protocols entries. An entry
        /// missing Name or IsEnable is skipped, and so is a manager whose OnRun fails. The list can
        /// therefore end up empty while the method still returns true; OnCreateWorkManager then
        /// reports the failure.
        /// </summary>
        private bool OnCreateNetworkProtocol(string sensorDateUint = "", string protocolName = "", int chNum = 0,bool isCanFd = false)
        {
            ParamHelper paramHelper = mDASModule.GetModuleConfiger();
            if (paramHelper == null)
            {
                return false;
            }
            int subCount;
            if (!paramHelper.GetParamSubCount("Communication/Protocols", out subCount))
            {
                return false;
            }
            mNetworkProtocolManagerList = new List<NetworkProtocolManager>();
            for (int index = 0; index < subCount; index++)
            {
                string paramValue = "";
                string paramValue1 = "";
                string paramValue2 = "";
                if (!paramHelper.GetParamSubParam("Communication/Protocols", index, "Name", out paramValue))
                {
                    continue;
                }
                if (!paramHelper.GetParamSubParam("Communication/Protocols", index, "IsEnable", out paramValue1))
                {
                    continue;
                }
                // The entry is skipped unless its ProtocolParams section has a Type setting.
                if (!paramHelper.GetParam("Communication/Protocols/" + paramValue + "/ProtocolParams", "Type", out paramValue2))
                {
                    continue;
                }
                // IsEnable is compared case-insensitively, so True, TRUE and true all enable the
                // entry. An entry whose Name equals protocolName is started even when IsEnable is
                // false.
                if (paramValue1.ToUpper() == "TRUE" || paramValue == protocolName)
                {
                    bool crcErrorIsShow = false;
                    // For example the unit AD Count contains AD and turns CRC error display on,
                    // while ENG or MV/V leave it off.
                    if (sensorDateUint.Contains("AD"))
                    {
                        crcErrorIsShow = true;
                    }
                    NetworkProtocolManager protocolManager = new NetworkProtocolManager(mDASModule);
                    
                    if (protocolManager.OnRun(paramValue, paramHelper, chNum, crcErrorIsShow, isCanFd))
                    {
                        mNetworkProtocolManagerList.Add(protocolManager);
                    }

                }
            }
            return true;
        }
        public void ResetCrcErrorCount()
        {
            foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
            {
                item.ResetCrcErrorCount();
            }
        }

        /// <summary>
        /// Returns the count of the first protocol manager in list order that is neither AT nor
        /// ACK, so with several data protocols only one is reported. Returns 0 when the list is
        /// null or holds only AT and ACK.
        /// </summary>
        public int GetCrcErrorCount()
        {
            if (mNetworkProtocolManagerList != null)
            {
                foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
                {
                    if (item.mProtocolName == "AT")
                    {
                        continue;
                    }
                    if (item.mProtocolName == "ACK")
                    {
                        continue;
                    }
                    return item.GetCrcErrorCount();
                }
            }
            return 0;
        }

        /// <summary>
        /// Requires a protocol manager named AT for sending commands and one named ACK for
        /// receiving replies; if several share a name, the last one in the list is used. Each
        /// successful call replaces mWorkManager.
        /// </summary>
        private bool OnCreateWorkManager()
        {
            NetworkProtocolManager protocolAT = null;
            NetworkProtocolManager protocolACK = null;
            foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
            {
                if (item.GetName() == "AT")
                {
                    protocolAT = item;
                }
                if (item.GetName() == "ACK")
                {
                    protocolACK = item;
                }
            }
            if (mDASModule == null)
            {
                return false;
            }
            if (protocolAT == null)
            {
                return false;
            }
            if (protocolACK == null)
            {
                return false;
            }
            mWorkManager = new WorkManager(mDASModule, protocolAT, protocolACK);
            return true;
        }

        /// <summary>
        /// Shuts down in a fixed order. GSD=STOP is sent through the WorkManager while the
        /// transport is still open, then the worker loop is signaled, the transport, WorkManager
        /// and protocol managers are stopped, and the worker thread is joined.
        /// </summary>
        public bool Stop()
        {
            lock (thisLock)
            {
                if (mWorkManager != null)
                {
                    // Sent with no reply wait, so a sensor that does not answer does not delay
                    // shutdown.
                    mWorkManager.ATCommandGSDSTOP();
                }
                mIsStopEvent.Set();
                if (mNetworkManager != null)
                {
                    mNetworkManager.Stop();
                }
                if (mWorkManager != null)
                {
                    mWorkManager.Stop();
                }

                if (mNetworkProtocolManagerList != null)
                {
                    foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
                    {
                        if (item != null)
                        {
                            item.Stop();
                        }
                    }
                }
                // Joining from the worker thread itself would never return, so that case is
                // skipped. The join can block for one CheckSensorSystem call plus the 500 ms
                // sleep, all while thisLock is held.
                if (mThread != null && mThread != Thread.CurrentThread)
                {
                    mThread.Join();
                }
                return true;
            }
        }

        public bool OnSend(byte[] data)
        {
            if (mNetworkManager == null)
            {
                return false;
            }
            return mNetworkManager.OnSend(data);
        }


        /// <summary>
        /// Worker loop that applies the IsAutoRun setting once, then repeats the sensor check until
        /// the stop event is seen.
        /// </summary>
        private void OnThreadFunction()
        {
            try
            {
                ParamHelper paramHelper = mDASModule.GetModuleConfiger();
                if (paramHelper == null)
                {
                    return;
                }

                string isAutoRun;
                // A missing setting counts as False, and the comparison below is case-sensitive,
                // so only the exact value True turns real-time monitoring on.
                if (!paramHelper.GetParam("Communication/Interface", "IsAutoRun", out isAutoRun))
                {
                    isAutoRun = "False";
                }
                if (isAutoRun == "True")
                {
                    mWorkManager.SetRealTimeStatus(true);
                }
                else
                {
                    mWorkManager.SetRealTimeStatus(false);
                }

                while (true)
                {
                    // WaitOne(0) tests the event without blocking, so a stop request is noticed
                    // within one check plus 500 ms.
                    if (mIsStopEvent.WaitOne(0))
                    {
                        break;
                    }
                    if (mWorkManager != null)
                    {
                        mWorkManager.CheckSensorSystem();
                    }
                    Thread.Sleep(500);
                }
                mIsStopedEvent.Set();
            }
            catch (Exception)
            {
                // An exception ends the loop, but the thread is still marked as stopped.
                mIsStopedEvent.Set();
            }
        }

        /// <summary>
        /// Builds Name=length; pairs for each protocol manager that reports its buffer length, for
        /// example AT=0;ACK=12;. Managers that report failure are left out, and false is returned
        /// only when no list exists yet.
        /// </summary>
        public bool GetBufferLenInfor(out string lenInfor)
        {
            lenInfor = "";
            if (mNetworkProtocolManagerList == null)
            {
                return false;
            }
            foreach (NetworkProtocolManager item in mNetworkProtocolManagerList)
            {
                long len;
                if (item.GetBufferLen(out len))
                {
                    lenInfor = lenInfor + item.GetName() + "=" + len.ToString() + ";";
                }
            }
            return true;
        }

    }
}
