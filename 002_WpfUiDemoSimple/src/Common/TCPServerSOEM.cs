/*
 * Runs a TCP server that tracks connected clients and decodes incoming payloads as force/torque
 * records from numbered slaves. Start creates the server and wires its connect, disconnect and
 * datagram events into this class. Each payload flows through OnTcpServerDatagramReceived to
 * OnDataReceived, which either forwards the raw bytes or parses one or several fixed-size records.
 * Parsed records update the shared SoemStatus table under mSoemStatusLock, and status-8 records go
 * to the single-slave or all-slaves callback depending on the auto-test flag. Client sockets are
 * kept in mTcpClientList under mTcpClientListLock so OnTcpSeverSend can broadcast to them, and
 * Stop closes them before stopping the server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Wpf.Ui.Demo.Simple.Common
{
    internal class TCPServerSOEM
    {
        private renroNo.AsyncTcpServer mAsyncTcpServer;
        /// <summary>
        /// Keyed by the full remote endpoint string (address and port), so two connections from one
        /// host are separate entries; null until Start.
        /// </summary>
        private Dictionary<string, System.Net.Sockets.TcpClient> mTcpClientList;
        /// <summary>
        /// Serialises access to mTcpClientList between the connect and disconnect handlers and
        /// OnTcpSeverSend.
        /// </summary>
        private readonly object mTcpClientListLock = new object();
        /// <summary>
        /// Guards SoemStatus for the writes in OnDataReceived and the reads and clears in
        /// GetSlaveStatus and ClearStatus.
        /// </summary>
        private readonly object mSoemStatusLock = new object();
        public event EventHandler<string> TcpClientConnected;
        public event EventHandler<string> TcpClientDisconnected;

        /// <summary>
        /// Raised for a status-8 record whose SlaveId equals the value set by SetSlaveId, and only
        /// while auto-test is off.
        /// </summary>
        public OnSOEMDataReceivedDelegate SOEMDataDataReceived;


        /// <summary>
        /// Receives each whole raw payload, tagged "SOEM" with isStream true, in place of parsing
        /// while upload is stopped.
        /// </summary>
        public DatagramReceivedDelegate DatagramReceived;

        /// <summary>
        /// Raised for every status-8 record from any slave while auto-test is on; it is invoked
        /// directly, so a handler must be attached before auto-test is switched on, otherwise the
        /// exception is caught in OnDataReceived and the remaining records of that payload are
        /// skipped.
        /// </summary>
        public OnSOEMDataReceivedDelegate SOEMSlavesDataReceived;
        public delegate bool DatagramReceivedDelegate(string client, byte[] data, bool isStream);
        public delegate bool OnSOEMDataReceivedDelegate(ForceTorqueDataFloat data);
        /// <summary>
        /// Maps SlaveId to the last status text seen for that slave; entries persist until
        /// ClearStatus.
        /// </summary>
        public Dictionary<int, string> SoemStatus;

        /// <summary>
        /// Slave whose status-8 records go to SOEMDataDataReceived; 0 until SetSlaveId is called.
        /// </summary>
        private int _slaveId;
        private bool _isStopUploadData;
        private bool _isAutoTest;

        /// <summary>
        /// Leaves the server and client list null, so OnTcpSeverSend returns false until Start has
        /// run.
        /// </summary>
        public TCPServerSOEM()
        {
            SoemStatus = new Dictionary<int, string>();
            _slaveId = 0;
            mAsyncTcpServer = null;
            mTcpClientList = null;
            _isStopUploadData = false;
            _isAutoTest = false;
        }
        #region Public functions  ===============================================================================
        /// <summary>
        /// Creates a fresh server and client list on each call and subscribes all three handlers
        /// before starting, so no event raised after Start is missed.
        /// </summary>
        public void Start(int port)
        {
            mAsyncTcpServer = new renroNo.AsyncTcpServer(port);
            mTcpClientList = new Dictionary<string, System.Net.Sockets.TcpClient>();
            mAsyncTcpServer.ClientConnected += OnTcpServerClientConnected;
            mAsyncTcpServer.ClientDisconnected += OnTcpServerClientDisconnected;
            mAsyncTcpServer.DatagramReceived += OnTcpServerDatagramReceived;
            mAsyncTcpServer.Start();
        }

        /// <summary>
        /// Closes every tracked client socket, empties the list and then stops the server; returns
        /// false if any step throws, in which case the later steps are skipped.
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (this.mTcpClientList != null)
                {
                    foreach (System.Net.Sockets.TcpClient it in this.mTcpClientList.Values)
                    {
                        if (it != null)
                        {
                            it.Close();
                        }
                    }
                    this.mTcpClientList.Clear();
                }

                if (this.mAsyncTcpServer != null)
                {
                    this.mAsyncTcpServer.Stop();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts a connection only when the endpoint text splits into at least two
        /// colon-separated parts, then raises TcpClientConnected with the host part and stores the
        /// socket under the full endpoint string, replacing any earlier socket with the same key.
        /// Exceptions are caught and ignored.
        /// </summary>
        private void OnTcpServerClientConnected(object sender, renroNo.TcpServerClientConnectedEventArgs e)
        {
            try
            {
                if (sender == null) return;
                if (e == null) return;
                if (e.TcpClient == null) return;
                if (e.TcpClient.Client == null) return;
                if (e.TcpClient.Client.RemoteEndPoint == null) return;
                if (e.TcpClient.Client.RemoteEndPoint == null) return;
                string ip = e.TcpClient.Client.RemoteEndPoint.ToString();
                if (ip == null) return;
                String[] strIp = ip.Split(':');
                if (strIp == null) return;
                if (strIp.Length < 2)
                {
                    return;
                }
                String txtIp = strIp[0];
                // The event fires before the client is stored, so a handler that calls
                // OnTcpSeverSend straight away may not reach this client yet.
                this.TcpClientConnected?.Invoke(this, txtIp);
                lock (mTcpClientListLock)
                if (this.mTcpClientList != null)
                {
                    if (!this.mTcpClientList.ContainsKey(ip))
                    {
                        this.mTcpClientList.Add(ip, e.TcpClient);
                    }
                    else
                    {
                        this.mTcpClientList[ip] = e.TcpClient;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Raises TcpClientDisconnected with the host part, then removes the entry keyed by the
        /// full endpoint string; an endpoint not in the list is simply ignored.
        /// </summary>
        private void OnTcpServerClientDisconnected(object sender, renroNo.TcpServerClientDisconnectedEventArgs e)
        {
            try
            {
                if (sender == null) return;
                if (e == null) return;
                if (e.TcpClient == null) return;
                if (e.TcpClient.Client == null) return;
                if (e.TcpClient.Client.RemoteEndPoint == null) return;
                System.Net.EndPoint iEndPoint = e.TcpClient.Client.RemoteEndPoint;
                if (iEndPoint == null) return;
                string ip = iEndPoint.ToString();
                if (ip == null) return;
                String[] strIp = ip.Split(':');
                if (strIp == null) return;
                if (strIp.Length < 1)
                {
                    return;
                }
                String txtIp = strIp[0];
                this.TcpClientDisconnected?.Invoke(this, txtIp);
                lock (mTcpClientListLock)
                if (this.mTcpClientList != null)
                {
                    if (this.mTcpClientList.ContainsKey(ip))
                    {
                        this.mTcpClientList.Remove(ip);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Drops a payload whose client, socket, endpoint or datagram is null, then passes it on;
        /// parsing errors are caught inside OnDataReceived, and anything else thrown here is
        /// ignored.
        /// </summary>
        private void OnTcpServerDatagramReceived(object sender, renroNo.TcpServerDatagramReceivedEventArgs<Byte[]> e)
        {
            try
            {
                if (sender == null) return;
                if (e == null) return;
                if (e.TcpClient == null) return;
                if (e.TcpClient.Client == null) return;
                if (e.TcpClient.Client.RemoteEndPoint == null) return;
                System.Net.EndPoint iEndPoint = e.TcpClient.Client.RemoteEndPoint;
                if (iEndPoint == null) return;
                string ip = iEndPoint.ToString();
                if (ip == null) return;
                String[] strIp = ip.Split(':');
                if (strIp == null) return;
                if (strIp.Length < 1)
                {
                    return;
                }
                String txtIp = strIp[0];
                if (e.Datagram == null) return;
                this.OnTcpSeverDatagramReceived(sender, e);


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Forwards only the payload bytes, so OnDataReceived has no information about which client
        /// sent them.
        /// </summary>
        private void OnTcpSeverDatagramReceived(object sender, renroNo.TcpServerDatagramReceivedEventArgs<Byte[]> e)
        {
            if (sender == null) return;
            if (e == null) return;

            OnDataReceived(e.Datagram);
        }
        #endregion
        /// <summary>
        /// Pins the array so its address stays fixed while Marshal.PtrToStructure copies the bytes
        /// into a new T, and frees the pin in finally even if the copy throws; the array must hold
        /// at least Marshal.SizeOf(T) bytes.
        /// </summary>
        private T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                //将数组pin住
                ptr = handle.AddrOfPinnedObject();
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                //释放句柄
                handle.Free();
            }
        }
        /// <summary>
        /// Handles one payload in one of three ways: forwards it raw while upload is stopped,
        /// parses it as a single record when its length equals the marshalled size of
        /// ForceTorqueData, or splits it into 30-byte records when its length is a multiple of 30;
        /// any other length is ignored. For example a 90-byte payload, if the marshalled size is
        /// not 90, yields three records read from offsets 0, 30 and 60.
        /// </summary>
        protected virtual void OnDataReceived(byte[] data)
        {
            try
            {
                if (_isStopUploadData)
                {
                    DatagramReceived?.Invoke("SOEM", data, true);
                    return;
                }


                // Checked before the multiple-of-30 branch, so a payload of exactly one record
                // takes this path even when that size is itself a multiple of 30.
                if (data.Length == Marshal.SizeOf(typeof(ForceTorqueData)))
                {
                    ForceTorqueData dataStruct = (ForceTorqueData)ByteArrayToStructure<ForceTorqueData>(data);
                    // Each force and moment field is turned into its byte form and read back as a
                    // float from the first four of those bytes.
                    ForceTorqueDataFloat structData = new ForceTorqueDataFloat()
                    {
                        DataNo = dataStruct.DataNo,
                        Fx = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fx), 0),
                        Fy = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fy), 0),
                        Fz = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fz), 0),
                        Mx = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Mx), 0),
                        My = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.My), 0),
                        Mz = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Mz), 0),
                        SlaveId = dataStruct.SlaveId,
                        Status = dataStruct.Status
                    };
                    // Status codes map to text as 0 NONE, 1 INIT, 2 PreOP, 3 BOOT, 4 SAFE_OP, 8
                    // OP, and 16 or any other value ERROR; the lock covers only this switch.
                    lock (mSoemStatusLock)
                    switch (structData.Status)
                    {
                        case 0:
                            SoemStatus[(int)structData.SlaveId] = "NONE";
                            break;
                        case 1:
                            SoemStatus[(int)structData.SlaveId] = "INIT";
                            break;
                        case 2:
                            SoemStatus[(int)structData.SlaveId] = "PreOP";
                            break;
                        case 3:
                            SoemStatus[(int)structData.SlaveId] = "BOOT";
                            break;
                        case 4:
                            SoemStatus[(int)structData.SlaveId] = "SAFE_OP";
                            break;
                        case 8:
                            SoemStatus[(int)structData.SlaveId] = "OP";
                            break;
                        case 16:
                            SoemStatus[(int)structData.SlaveId] = "ERROR";
                            break;
                        default:
                            SoemStatus[(int)structData.SlaveId] = "ERROR";
                            break;
                    }

                    // Outside auto-test, only the selected slave's status-8 records reach the
                    // single-slave callback; other slaves only update SoemStatus.
                    if (structData.Status == 8 && _slaveId == structData.SlaveId && _isAutoTest == false)
                        SOEMDataDataReceived?.Invoke(structData);



                    // In auto-test every status-8 record goes to the all-slaves callback whatever
                    // its SlaveId, and the single-slave callback is not raised.
                    if (_isAutoTest==true && structData.Status == 8)
                    {
                        SOEMSlavesDataReceived.Invoke(structData);
                    }
                    
                }
                else if (data.Length % 30 == 0)
                {
                    // Each 30-byte slice is copied into its own array so ByteArrayToStructure can
                    // pin it and read from offset zero.
                    int size=30;
                    int pos = 0;
                    while (pos < data.Length)
                    {
                        byte[] subData = new byte[size];
                        Array.Copy(data, pos, subData, 0, size);
                        

                        ForceTorqueData dataStruct = (ForceTorqueData)ByteArrayToStructure<ForceTorqueData>(subData);
                        ForceTorqueDataFloat structData = new ForceTorqueDataFloat()
                        {
                            DataNo = dataStruct.DataNo,
                            Fx = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fx), 0),
                            Fy = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fy), 0),
                            Fz = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Fz), 0),
                            Mx = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Mx), 0),
                            My = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.My), 0),
                            Mz = BitConverter.ToSingle(BitConverter.GetBytes(dataStruct.Mz), 0),
                            SlaveId = dataStruct.SlaveId,
                            Status = dataStruct.Status
                        };
                        lock (mSoemStatusLock)
                        switch (structData.Status)
                        {
                            case 0:
                                SoemStatus[(int)structData.SlaveId] = "NONE";
                                break;
                            case 1:
                                SoemStatus[(int)structData.SlaveId] = "INIT";
                                break;
                            case 2:
                                SoemStatus[(int)structData.SlaveId] = "PreOP";
                                break;
                            case 3:
                                SoemStatus[(int)structData.SlaveId] = "BOOT";
                                break;
                            case 4:
                                SoemStatus[(int)structData.SlaveId] = "SAFE_OP";
                                break;
                            case 8:
                                SoemStatus[(int)structData.SlaveId] = "OP";
                                break;
                            case 16:
                                SoemStatus[(int)structData.SlaveId] = "ERROR";
                                break;
                            default:
                                SoemStatus[(int)structData.SlaveId] = "ERROR";
                                break;
                        }
                        if (structData.Status == 8 && _slaveId == structData.SlaveId && _isAutoTest == false)
                            SOEMDataDataReceived?.Invoke(structData);


                        if (_isAutoTest == true && structData.Status == 8)
                        {
                            SOEMSlavesDataReceived.Invoke(structData);
                        }
                        // Advances by one record; since the length is a multiple of 30, pos ends
                        // exactly at data.Length and Array.Copy never reads past the end.
                        pos += size;

                    }



                }
                

            }
            catch (Exception ex)
            {
                // An exception stops processing of the rest of this payload, while records already
                // handled keep their effects.
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Clears under the same lock the writers use, so GetSlaveStatus reports NONE for every
        /// slave until new records arrive.
        /// </summary>
        public void ClearStatus()
        {
            lock (mSoemStatusLock)
            SoemStatus.Clear();
        }
        public void SetSlaveId(int id)
        {
            _slaveId = id;
        }
        /// <summary>
        /// While true, OnDataReceived skips parsing and status updates and only forwards raw bytes
        /// through DatagramReceived.
        /// </summary>
        public void SetIsStopUploadData(bool flag)
        {
            _isStopUploadData = flag;
        }
        public void SetIsAutoTest(bool flag)
        {
            _isAutoTest = flag;
        }
        
        /// <summary>
        /// Returns NONE both for a slave never seen and for one last reported with status 0.
        /// </summary>
        public string GetSlaveStatus(int id)
        {
            lock (mSoemStatusLock)
            if (SoemStatus.ContainsKey(id))
            {
                return SoemStatus[id];
            }
            return "NONE";
        }
        /// <summary>
        /// Copies the client list under the lock and sends outside it, so connects and disconnects
        /// are not blocked while sending; returns false if the server was never started or any send
        /// throws, leaving the remaining clients unsent.
        /// </summary>
        public bool OnTcpSeverSend(byte[] datagram)
        {
            try
            {
                if (mAsyncTcpServer == null) return false;
                if (this.mTcpClientList == null) return false;
                List<System.Net.Sockets.TcpClient> iTcpClients;
                lock (mTcpClientListLock)
                {
                    iTcpClients = new List<System.Net.Sockets.TcpClient>(this.mTcpClientList.Values);
                }
                foreach (System.Net.Sockets.TcpClient iTcpClient in iTcpClients)
                {
                    mAsyncTcpServer.Send(iTcpClient, datagram);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
