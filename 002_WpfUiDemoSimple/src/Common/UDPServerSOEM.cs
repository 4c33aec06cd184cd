/*
 * Listens on a UDP port and decodes each payload as one force/torque record from a numbered slave.
 * Start creates the server and routes its DatagramReceived event through
 * OnUdpSeverDatagramReceived to OnDataReceived. OnDataReceived stores each slave's status text in
 * SoemStatus and raises SOEMDataDataReceived for status-8 records from the slave chosen with
 * SetSlaveId. SoemStatus is read and written without locking.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Wpf.Ui.Demo.Simple.Common
{
    internal class UdpServerSOEM
    {
        private renroNo.AsyncUdpServer mAsyncUdpServer;
        public OnSOEMDataReceivedDelegate SOEMDataDataReceived;
        /// <summary>
        /// Maps SlaveId to the last status text seen; entries persist until ClearStatus.
        /// </summary>
        public Dictionary<int, string> SoemStatus;

        private int _slaveId;
        public delegate bool OnSOEMDataReceivedDelegate(ForceTorqueDataFloat data);

        #region Key props ====================================================
        
        /// <summary>
        /// Counts payloads handled since construction or the last ClearStatus, including ones with
        /// the wrong length.
        /// </summary>
        private int count;
        public UdpServerSOEM()
        {
            SoemStatus = new Dictionary<int, string>();
            _slaveId = 0;
        }

        #endregion

        /// <summary>
        /// Subscribes before starting so the first datagram is not missed.
        /// </summary>
        public void Start(int port)
        {
            mAsyncUdpServer = new renroNo.AsyncUdpServer(port);
           
            mAsyncUdpServer.DatagramReceived += OnUdpSeverDatagramReceived;
            mAsyncUdpServer.Start();
        }

        /// <summary>
        /// Passes on only the payload; the sender's endpoint is not used.
        /// </summary>
        private void OnUdpSeverDatagramReceived(object sender, renroNo.UdpServerDatagramReceivedEventArgs<byte[]> e)
        {

            if (sender == null) return;
            if (e == null) return;

            OnDataReceived(e.Datagram);
        }

        /// <summary>
        /// Start must have run first, since the server reference is null until then.
        /// </summary>
        public void Stop()
        {

            mAsyncUdpServer.Stop();


        }


        #region Private function ===========================================================================
        /// <summary>  
        /// 字节数组到结构体  
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="bytes"></param>  
        /// <returns></returns>  
        private T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pins the array so PtrToStructure reads from a fixed address; it must hold at least
            // Marshal.SizeOf(T) bytes, and the pin is released even when the read throws.
            IntPtr ptr = IntPtr.Zero;
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                //将数组pin住
                ptr = handle.AddrOfPinnedObject();
                return (T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                //释放句柄
                handle.Free();
            }
        }
        #endregion
        /// <summary>
        /// Resets both the status table and the payload counter.
        /// </summary>
        public void ClearStatus()
        {
            SoemStatus.Clear();
            count = 0;
        }
        public void SetSlaveId(int id)
        {
            _slaveId = id;
        }
        /// <summary>
        /// An unknown slave reads as NONE, the same text as status 0.
        /// </summary>
        public string GetSlaveStatus(int id)
        {
            if (SoemStatus.ContainsKey(id))
            {
                return SoemStatus[id];
            }
            return "NONE";
        }
        /// <summary>
        /// Only a payload whose length equals the marshalled size of ForceTorqueData is parsed;
        /// others only increase count. Fields become floats from their byte form, status codes map
        /// as 0 NONE, 1 INIT, 2 PreOP, 3 BOOT, 4 SAFE_OP, 8 OP and anything else ERROR, and an
        /// exception is printed and the payload dropped.
        /// </summary>
        protected virtual void OnDataReceived(byte[] data)
        {
            try
            {
                count++;

                if(data.Length == Marshal.SizeOf(typeof(ForceTorqueData)))
                {
                    ForceTorqueData dataStruct = (ForceTorqueData)ByteArrayToStructure<ForceTorqueData>(data);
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
                    // Only status-8 records from the selected slave reach the callback; records
                    // from every slave still update SoemStatus.
                    if (structData.Status == 8 && _slaveId == structData.SlaveId)
                        SOEMDataDataReceived?.Invoke(structData);
                }
                

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            
        }
    }
}
