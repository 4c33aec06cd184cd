/*
 * Front end of the acquisition stack: it loads SensorParameter.Config, owns the DASManager, and
 * passes connection, protocol and command calls down to that manager's NetworkManager or
 * WorkManager after null checks. Incoming sensor packages and raw datagrams arrive through
 * OnSensorDataReceived and OnDatagramReceived and go onto two concurrent queues. Two background
 * threads started in the constructor drain those queues, so subscribers run off the receiving
 * thread. When forwarding, the source name is replaced by CAN if the device is flagged as CAN,
 * otherwise by the serial port name when one is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using sriModernUI.Presentation;
using sriConfiger;
using System.Threading;

namespace pelmeNex
{
    /// <summary>
    /// One decoded sample package queued by OnSensorDataReceived and forwarded unchanged except for
    /// its name.
    /// </summary>
    public class SensorDataItem
    {
        public string sensorName { get; set; }
        public DateTime t { get; set; }
        public List<object> sensorData { get; set; }
        public string dataType { get; set; }
        public int packageNo { get; set; }
    }

    /// <summary>
    /// One raw datagram queued by OnDatagramReceived; data holds the caller's array itself.
    /// </summary>
    public class DataItem
    {
        public string client { get; set; }
        public byte[] data { get; set; }
        public bool isStream { get; set; }

    }
    public class DASModule
    {
        /// <summary>
        /// Public so callers can reach the manager directly; Run and Run_N replace it with a new
        /// instance.
        /// </summary>
        public DASManager mDASManager;
        private Thread mCloseConnectThread;
        private string fileName = "Log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
        /// <summary>
        /// Filled by OnSensorDataReceived and emptied only by OnSensorDataThreadFunction.
        /// </summary>
        private ConcurrentQueue<SensorDataItem> mSensorDataItemQueue;
        private ConcurrentQueue<DataItem> mDataItemQueue;

        /// <summary>
        /// Set to the port name by RunSerialPort and cleared by RunNetworkConnect. When not empty,
        /// it replaces the source name on every forwarded item unless mIsCanDevice is set.
        /// </summary>
        private string mClientName;

        
        
        /// <summary>
        /// Configuration that every DASManager reads through GetModuleConfiger; Run reloads it from
        /// the file.
        /// </summary>
        ParamHelper mParamHelper = null;

        public delegate bool  ChDataReceivedDelegate(string sensorName, DateTime t, string Uint, List<float> ChfloatData, List<UInt16> ChADcountData);
        public delegate bool DatagramReceivedDelegate(string client, byte[] data, bool isStream);
        public delegate bool ForceDataReceivedDelegate(string sensorName, byte SensorID, DateTime t, double fx, double fy, double fz, double mx, double my, double mz);
        public delegate bool OnSensorDataReceivedDelegate(string sensorName, DateTime t, List<object> sensorData, string dataType, int packageNo);
		public delegate bool iGrinerForceDataReceivedDelegate(string sensorName,DateTime t, double F, double DA);
		
		/// <summary>
		/// Invoked on the sensor-data thread, once per dequeued package.
		/// </summary>
		public OnSensorDataReceivedDelegate SensorDataReceived;
        /// <summary>
        /// Invoked on the datagram thread, once per dequeued datagram.
        /// </summary>
        public DatagramReceivedDelegate DatagramReceived;
        public ForceDataReceivedDelegate ForceDataReceived;
        public ChDataReceivedDelegate ChDataReceived;
        public iGrinerForceDataReceivedDelegate iGrinderForceDataReceived;

        private object thisLock = new object();

        /// <summary>
        /// Checked before mClientName on each forwarded item, so a CAN device always reports the
        /// source name CAN.
        /// </summary>
        private bool mIsCanDevice;

        

        /// <summary>
        /// Loads the configuration from the application's system path, then creates a DASManager
        /// whose initial NetworkManager already forwards raw datagrams to OnDatagramReceived.
        /// </summary>
        public DASModule()
        {
            
            string paramFileName =AppearanceManager.GetSystemPath() +"\\SensorParameter.Config";
            mParamHelper = new ParamHelper();
            mParamHelper.OnLoadConfig(paramFileName);
            mDASManager = new DASManager(this);
            mDASManager.mNetworkManager.DatagramReceived += new NetworkManager.DatagramReceivedDelegate(OnDatagramReceived);

            mSensorDataItemQueue = new ConcurrentQueue<SensorDataItem>();
            mDataItemQueue = new ConcurrentQueue<DataItem>();
            // Both drain threads loop with no stop signal; as background threads they end with the
            // process.
            Thread mSensorDataThread = new Thread(OnSensorDataThreadFunction);
            mSensorDataThread.IsBackground = true;
            mSensorDataThread.Start();

            Thread mDataThread = new Thread(OnDataThreadFunction);
            mDataThread.IsBackground = true;
            mDataThread.Start();

            mIsCanDevice = false;
        }

        public void SetIsCanDevice(bool flag)
        {
            mIsCanDevice = flag;
        }



        /// <summary>
        /// Passes bytes straight to the current NetworkManager, whichever instance the latest
        /// DASManager created.
        /// </summary>
        public void EnqueueData(byte[] data)
        {
            mDASManager.mNetworkManager.EnqueueData(data);
        }

        public string GetErrorMsg()
        {
            if (mDASManager.mNetworkManager != null)
            {
                return mDASManager.mNetworkManager.GetErrorInfor();
            }
            return "";
        }

        /// <summary>
        /// Polls the queue and sleeps 1 ms whenever it is empty or TryDequeue returns nothing, so
        /// items leave in arrival order with about a millisecond of latency. The forwarded name is
        /// CAN when mIsCanDevice is set, the package's own name when no client name is set, and
        /// otherwise the client name.
        /// </summary>
        private void OnSensorDataThreadFunction()
        {
            while (true)
            {
                if (!mSensorDataItemQueue.IsEmpty)
                {
                    SensorDataItem item;
                    if (mSensorDataItemQueue.TryDequeue(out item))
                    {
                        if (mIsCanDevice)
                        {
                            SensorDataReceived?.Invoke("CAN", item.t, item.sensorData, item.dataType, item.packageNo);
                        }
                        else if (String.IsNullOrEmpty(mClientName))
                        {
                            SensorDataReceived?.Invoke(item.sensorName, item.t, item.sensorData, item.dataType, item.packageNo);
                        }
                        else
                        {
                            SensorDataReceived?.Invoke(mClientName, item.t, item.sensorData, item.dataType, item.packageNo);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Uses the same polling scheme for raw datagrams. For example, after RunSerialPort with
        /// port COM3, a datagram from any client is forwarded as COM3.
        /// </summary>
        private void OnDataThreadFunction()
        {
            while (true)
            {
                if (!mDataItemQueue.IsEmpty)
                {
                    DataItem item;
                    if (mDataItemQueue.TryDequeue(out item))
                    {
                        if (mIsCanDevice)
                        {
                            DatagramReceived?.Invoke("CAN", item.data, item.isStream);
                        }
                        else if (String.IsNullOrEmpty(mClientName))
                        {
                            DatagramReceived?.Invoke(item.client, item.data, item.isStream);
                        }
                        else
                        {
                            DatagramReceived?.Invoke(mClientName, item.data, item.isStream);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }
        public DASManager GetDASManager()
        {
            return mDASManager;
        }

        /// <summary>
        /// mClientName is set before the null checks, so it changes even when this returns false.
        /// The DASManager is stopped first, then the port is opened directly on its NetworkManager;
        /// no protocol managers or worker thread are started here.
        /// </summary>
        public bool RunSerialPort(string portName, int baudRate, string stopBit, int dataBit, string parity)
        {
            mClientName = portName;
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mNetworkManager == null)
            {
                return false;
            }
            mDASManager.Stop();
            return mDASManager.mNetworkManager.OnRunSerialPort(portName, baudRate, stopBit, dataBit, parity);
        }

        public bool StopSerialPort()
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mNetworkManager == null)
            {
                return false;
            }
            return mDASManager.mNetworkManager.OnStopSerialPort();
        }

        public bool ClearSerialPort()
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mNetworkManager == null)
            {
                return false;
            }
            return mDASManager.mNetworkManager.OnClearSerialPort();
        }

        public bool RunNetworkConnect(COMMTYPE connectType, string remoteIP,int remotePort,string localIP,int localPort)
        {
            // Clearing the client name lets forwarded datagrams keep the names the NetworkManager
            // supplies.
            mClientName = "";
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mNetworkManager == null)
            {
                return false;
            }
            // Stop sends GSD=STOP and closes the current transport before the new connection is
            // opened.
            mDASManager.Stop();
            return mDASManager.mNetworkManager.OnRunNetworkConnect(connectType,remoteIP, remotePort, localIP, localPort);
        }

        public bool StopNetworkConnect(COMMTYPE connectType)
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mNetworkManager == null)
            {
                return false;
            }
            return mDASManager.mNetworkManager.OnStopNetworkConnect(connectType);
        }


        /// <summary>
        /// Stops protocol parsing and the worker loop but leaves the connection open.
        /// </summary>
        public bool OnStopNeworkProtocol()
        {
            if (mDASManager == null)
            {
                return false;
            }
            return mDASManager.OnStopNeworkProtocol();
        }

        public int GetCrcErrorCount()
        {
            if (mDASManager != null)
            {
                return mDASManager.GetCrcErrorCount();
            }
            return 0;
        }
        public void ResetCrcErrorCount()
        {
            mDASManager.ResetCrcErrorCount();
        }

        /// <summary>
        /// Rebuilds the protocol layer on the existing transport and reattaches this module's
        /// OnDatagramReceived; see DASManager.OnRunNeworkProtocol.
        /// </summary>
        public bool OnRunNewworkProtocol(string sensorDateUint = "", string protocolName = "", int chNum = 0, bool isCanFd = false)
        {
            if(mDASManager == null)
            {
                return false;
            }
            return mDASManager.OnRunNeworkProtocol(sensorDateUint,protocolName, chNum, isCanFd);
        }
       
        
        /// <summary>
        /// Returns false until a WorkManager exists, which requires the AT and ACK protocols to
        /// have been created. With timeoutSeconds of 0 or less it returns right after sending, and
        /// returnParams is left null.
        /// </summary>
        public bool SendCommand(string command, string commandParams, out string returnParams,double timeoutSeconds = 5)
        {
            returnParams = "";
            if(mDASManager==null)
            {
                return false;
            }
            if(mDASManager.mWorkManager==null)
            {
                return false;
            }
            return mDASManager.mWorkManager.OnSendCommand(command, commandParams, out returnParams, timeoutSeconds);
        }

        

        /// <summary>
        /// Sends a GETSD command built from the unit and channel list. Returns false for an
        /// unsupported unit name or when no WorkManager exists.
        /// </summary>
        public bool StartRealTime(string sensorUint, int[] channalIndexs,int wMAcount)
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mWorkManager == null)
            {
                return false;
            }
            return mDASManager.mWorkManager.OnStartRealTime(sensorUint,channalIndexs, wMAcount);
        }

        public bool StartRealTimeNew(string sensorUint, int[] channalIndexs, string wMAcount, string PointPerPackage)
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mWorkManager == null)
            {
                return false;
            }
            return mDASManager.mWorkManager.OnStartRealTimeNew(sensorUint, channalIndexs, wMAcount, PointPerPackage);
        }

        /// <summary>
        /// Producer side of the sensor queue: it returns as soon as the package is queued, so the
        /// caller does not wait on subscribers; the list is queued by reference.
        /// </summary>
        public bool OnSensorDataReceived(string sensorName, DateTime t, List<object> sensorData, string dataType, int packageNo){
            SensorDataItem sensorDataItem = new SensorDataItem();
            sensorDataItem.sensorName=sensorName;
            sensorDataItem.t =  t;
            sensorDataItem.sensorData = sensorData;
            sensorDataItem.dataType = dataType;
            sensorDataItem.packageNo = packageNo;
            mSensorDataItemQueue.Enqueue(sensorDataItem);
            return true;
        }

        /// <summary>
        /// Producer side of the datagram queue. The byte array is queued by reference, so a caller
        /// that reuses its buffer changes what subscribers later receive.
        /// </summary>
        public bool OnDatagramReceived(string client, byte[] data, bool isStream)
        {
            DataItem dataItem = new DataItem();
            dataItem.client = client;
            dataItem.data = data;
            dataItem.isStream = isStream;
            mDataItemQueue.Enqueue(dataItem);            
            return true;
        }

        /// <summary>
        /// Full restart: stops the current manager, reloads the configuration file so edits take
        /// effect, and runs a new DASManager. Run itself subscribes only the protocol managers to
        /// the new transport; this module's OnDatagramReceived is attached by a later
        /// OnRunNewworkProtocol call.
        /// </summary>
        public bool Run()
        {
            try
            {
                this.Stop();
                string paramFileName = AppearanceManager.GetSystemPath() + "\\SensorParameter.Config";
                mParamHelper = new ParamHelper();
                mParamHelper.OnLoadConfig(paramFileName);
                mDASManager = new DASManager(this);
                mDASManager.Run();
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Run", ex.Message);
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                if(mDASManager != null)
                {
                    mDASManager.Stop();
                }
               
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Stop", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts a new DASManager without stopping the previous one or reloading the
        /// configuration; the old instance is only removed from mDASManager.
        /// </summary>
        public bool Run_N()
        {
            try
            {
                mDASManager = new DASManager(this);
                mDASManager.Run();
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Run", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the stop on a separate background thread so the caller does not block on
        /// DASManager.Stop, which joins the worker thread. Returns true once that thread starts,
        /// not when the stop completes.
        /// </summary>
        public bool Stop_N()
        {
            try
            {
                mCloseConnectThread = new Thread(OnCloseConnectThreadFunction);
                mCloseConnectThread.IsBackground = true;
                mCloseConnectThread.Start(mDASManager);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogError("Stop", ex.Message);
                return false;
            }
        }

        private void OnCloseConnectThreadFunction(object manager)
        {
            // The manager is the one running when Stop_N was called, not whatever Run_N put there since.
            if (manager is DASManager dasManager)
            {
                dasManager.Stop();
            }
        }

        

        public bool OnSend(byte[] data)
        {
            if (mDASManager == null)
            {
                return false;
            }
            return mDASManager.OnSend(data);
        }

        /// <summary>
        /// Same as SendCommand, but the reply parameters are discarded.
        /// </summary>
        public bool OnSendATCommand(string Command, string Param,double TimeoutS)
        {
            if (mDASManager == null)
            {
                return false;
            }
            if (mDASManager.mWorkManager == null)
            {
                return false;
            }
            string returnParams;
            return mDASManager.mWorkManager.OnSendCommand(Command,Param,out returnParams, TimeoutS);
        }

        public bool ShowForceData(DateTime t, double fx, double fy, double fz, double mx, double my, double mz)
        {            
            return true;
        }

        public bool ShowChData(DateTime t,List<float> ChfloatData, List<UInt16> ChADcountData)
        {            
            return true;
        }
        public bool ShowM3612Data(DateTime t, Dictionary< string, float[]> sensorData)
        {
    
            return true;
        }

        public void SaveInfor(string infor)
        {
        }

        public void SaveATInfor(string infor)
        {
        }

        /// <summary>
        /// Returns the configuration that DASManager reads every setting from; after Run this is
        /// the freshly loaded instance.
        /// </summary>
        public ParamHelper GetModuleConfiger()
        {
            return mParamHelper;
        }

        /// <summary>
        /// Returns false only when there is no DASManager; otherwise the result comes from
        /// DASManager.GetBufferLenInfor.
        /// </summary>
        public bool GetBufferLenInfor(out string lenInfor)
        {
            lenInfor = "";
            if (mDASManager == null)
            {
                return false;
            }
            return mDASManager.GetBufferLenInfor(out lenInfor);
        }
        
        public void WriteLogError(string functionName,string infor)
        {
        }

    }

}
