/*
 * Wraps one active transport (serial port, TCP client, TCP server, UDP client or UDP server)
 * behind a single send and receive interface, chosen by a semicolon-separated config string. OnRun
 * first stops the previous transport. It then parses the config through GetRunParams, starts the
 * selected transport and sets the shared state to RUN; Stop, Pause and Resume later move that
 * state. Every transport's receive callback reduces the sender to a host address or port name and
 * passes the data through OnDatagramReceived, which updates byte-rate statistics and forwards to
 * the DatagramReceived delegate. Callbacks drop data unless the state is RUN. OnSend dispatches on
 * the stored transport type, and status and error text goes out through SaveInfor and
 * SaveErrorInfor to InforDelegate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;

namespace renroNo;

public class NetworkManager
{
    // 状态
    private MODULESTATE mState;
    /// <summary>
    /// State to return to on Resume. Pause saves the current state here only when not already
    /// paused, and Stop sets it to STOP.
    /// </summary>
    private MODULESTATE mStatePrv;

    // 通信类型
    private COMMTYPE mCommType;

    /// <summary>
    /// Receives every status and error message; its return value is ignored at each call site.
    /// </summary>
    public delegate bool NetworkInforDelegate(string infor);
    public NetworkInforDelegate InforDelegate;

    // 数据接收
    public delegate bool DatagramReceivedDelegate(string client, byte[] data, bool isStream);
    /// <summary>
    /// Receives each accepted datagram with its source: a host address for TCP and UDP, or the port
    /// name for serial. isStream is true for TCP and serial data and false for UDP; returning false
    /// makes OnDatagramReceived return false.
    /// </summary>
    public DatagramReceivedDelegate DatagramReceived;

    // 统计接收字节速率
    private long mTotalByteCount;
    /// <summary>
    /// Set when the first bytes of a run arrive, that is while mTotalByteCount is still zero. OnRun
    /// zeroes the count, so each run restarts this timer.
    /// </summary>
    private DateTime mBeginReceivedDateTime;
    /// <summary>
    /// Bytes per second since mBeginReceivedDateTime, recomputed on every datagram and on every
    /// GetAvgSpeed call.
    /// </summary>
    private double mAvgSpeed;

    // UDP服务
    private AsyncUdpServer mAsyncUdpServer;
    /// <summary>
    /// Known UDP peers keyed by host address without port; the newest endpoint seen from a host
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<string, IPEndPoint> mUdpClientList;
    /// <summary>
    /// Optional fixed target built from remoteIP. When set, sends without a target go only here
    /// instead of to the known peers.
    /// </summary>
    private IPEndPoint mUdpServerRemoteIPEndPoint;

    // UDP客户
    private AsyncUdpClient mAsyncUdpClient;

    // TCP服务
    private AsyncTcpServer mAsyncTcpServer;
    /// <summary>
    /// Connected TCP peers keyed by host address, locked by the connect and disconnect handlers and
    /// by the broadcast send.
    /// </summary>
    private Dictionary<string, TcpClient> mTcpClientList;
    /// <summary>
    /// Raised with the peer's host address before the peer is stored in mTcpClientList.
    /// </summary>
    public event EventHandler<string>? TcpClientConnected;
    public event EventHandler<string>? TcpClientDisconnected;

    // TCP客户
    private AsyncTcpClient mAsyncTcpClient;
    /// <summary>
    /// Raised with the first address reported for the server the client connected to.
    /// </summary>
    public event EventHandler<string>? TcpClientServerConnected;
    public event EventHandler<string>? TcpClientServerDisconnected;

    // 串口
    protected SerialPort mSerialPort;
    private Mutex mSerialPortMutex;
    /// <summary>
    /// Passed as the source name to OnDatagramReceived for serial data.
    /// </summary>
    private string mSerialPortName;

    // 错误信息
    private string mErrorInfor = "";

    /// <summary>
    /// Only resets handles and state; nothing is opened until OnRun is called with a config string.
    /// </summary>
    public NetworkManager()
    {
        OnInit();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInit()
    {
        mState = MODULESTATE.NULL;
        mStatePrv = MODULESTATE.NULL;

        // Each init helper only resets its fields to null or empty, so their order does not
        // matter.
        OnInitSerialPort();
        OnInitTCPClient();
        OnInitTCPServer();
        OnInitUDPClient();
        OnInitUDPServer();

        return true;
    }

    /// <summary>
    /// 执行
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    public bool OnRun(string config)
    {
        // Tears down whatever transport the previous run used, because mCommType still holds the
        // old type at this point. Its result is ignored, so a failed stop does not block the new
        // run.
        Stop();
        // Zeroing the count makes the next received datagram restart the speed timer.
        mTotalByteCount = 0;
        //
        COMMTYPE commType;
        string remoteIP;
        Int32 remotePort;
        string localIP;
        Int32 localPort;
        string portName;
        Int32 baudRate;
        string stopBit;
        Int32 dataBit;
        string parity;
        //
        if (!GetRunParams(config, out commType, out remoteIP, out remotePort, out localIP, out localPort, out portName, out baudRate, out stopBit, out dataBit, out parity))
        {
            return false;
        }
        // Stored before the NULL check, so even a NULL type is what the next Stop and OnSend
        // dispatch on.
        mCommType = commType;
        // A missing or unrecognised commType text yields NULL, and the run fails with the state
        // left at STOP by the Stop call above.
        if (mCommType == COMMTYPE.NULL)
        {
            return false;
        }
        if (mCommType == COMMTYPE.COMM)
        {
            // Each start helper reports its own exception through SaveErrorInfor before returning
            // false, leaving the state at STOP.
            if (!OnRunSerialPort(portName, baudRate, stopBit, dataBit, parity))
            {
                return false;
            }
        }
        if (mCommType == COMMTYPE.TCPClient)
        {
            if (!OnRunTCPClient(remoteIP, remotePort, localIP, localPort))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPServer)
        {
            if (!OnRunTCPServer(remoteIP, remotePort, localIP, localPort))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPClient)
        {
            if (!OnRunUDPClient(remoteIP, remotePort, localIP, localPort))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPServer)
        {
            if (!OnRunUDPServer(remoteIP, remotePort, localIP, localPort))
            {
                return false;
            }
        }
        // RUN is set only after the transport started. The receive handlers and the TCP and serial
        // send paths check for it.
        mState = MODULESTATE.RUN;
        return true;
    }

    /// <summary>
    /// Only TCP client mode attempts a reconnect. Every other mode, including no run yet, returns
    /// true without doing anything.
    /// </summary>
    public bool KeepConnect()
    {
        if (mCommType == COMMTYPE.TCPClient)
        {
            if (!KeepConnectTCPClient())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Parses key=value pairs separated by semicolons. For example,
    /// "commType=串口;portName=COM3;baudRate=9600;dataBit=8;stopBit=1;parity=无" gives COMM on COM3 at
    /// 9600 baud with 8 data bits. Missing keys keep the empty or zero defaults set below.
    /// </summary>
    private bool GetRunParams(string config, out COMMTYPE commType, out string remoteIP, out Int32 remotePort, out string localIP, out Int32 localPort, out string portName, out Int32 baudRate, out string stopBit, out Int32 dataBit, out string parity)
    {
        commType = COMMTYPE.NULL;
        remoteIP = "";
        remotePort = 0;
        localIP = "";
        localPort = 0;
        portName = "";
        baudRate = 0;
        stopBit = "";
        dataBit = 0;
        parity = "";
        //
        Dictionary<string, string> cParam = new Dictionary<string, string>();
        // RemoveEmptyEntries drops empty pieces, so a trailing ';' or ";;" is harmless.
        string[] tKeys = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        if (tKeys != null)
        {
            foreach (string var in tKeys) // Loop through List with foreach
            {
                string[] tKeys2 = var.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (tKeys2 != null)
                {
                    // A piece must split into exactly two non-empty parts. "a=b=c" gives three and
                    // "a=" gives one, and both are silently ignored.
                    if (tKeys2.Length == 2)
                    {
                        string key = tKeys2[0];
                        string value = tKeys2[1];
                        key = key.Trim();
                        value = value.Trim();
                        // Dictionary.Add throws ArgumentException on a repeated key, for example
                        // "baudRate=9600;baudRate=115200".
                        cParam.Add(key, value);
                    }
                }
            }
        }
        //
        commType = COMMTYPE.NULL;
        // Only these five exact texts are recognised; any other value leaves commType at NULL.
        if (cParam.ContainsKey("commType"))
        {
            string vCommType = cParam["commType"];
            if (vCommType == "串口")
            {
                commType = COMMTYPE.COMM;
            }
            else if (vCommType == "TCP客户端")
            {
                commType = COMMTYPE.TCPClient;
            }
            else if (vCommType == "TCP服务端")
            {
                commType = COMMTYPE.TCPServer;
            }
            else if (vCommType == "UDP客户端")
            {
                commType = COMMTYPE.UDPClient;
            }
            else if (vCommType == "UDP服务端")
            {
                commType = COMMTYPE.UDPServer;
            }
        }
        remoteIP = "";
        if (cParam.ContainsKey("remoteIP"))
        {
            remoteIP = cParam["remoteIP"];
        }
        remotePort = 0;
        if (cParam.ContainsKey("remotePort"))
        {
            // A non-numeric remotePort ends parsing with false; OnRun then discards the values
            // already filled.
            if (!Int32.TryParse(cParam["remotePort"], out remotePort))
            {
                return false;
            }
        }
        localIP = "";
        if (cParam.ContainsKey("localIP"))
        {
            localIP = cParam["localIP"];
        }
        localPort = 0;
        if (cParam.ContainsKey("localPort"))
        {
            // Unlike the other numbers, a bad localPort is not an error: TryParse leaves 0 and
            // parsing continues.
            Int32.TryParse(cParam["localPort"], out localPort);
        }
        portName = "";
        if (cParam.ContainsKey("portName"))
        {
            portName = cParam["portName"];
        }
        baudRate = 0;
        if (cParam.ContainsKey("baudRate"))
        {
            if (!Int32.TryParse(cParam["baudRate"], out baudRate))
            {
                return false;
            }
        }
        stopBit = "";
        if (cParam.ContainsKey("stopBit"))
        {
            stopBit = cParam["stopBit"];
        }
        dataBit = 0;
        if (cParam.ContainsKey("dataBit"))
        {
            if (!Int32.TryParse(cParam["dataBit"], out dataBit))
            {
                return false;
            }
        }
        parity = "";
        if (cParam.ContainsKey("parity"))
        {
            parity = cParam["parity"];
        }

        return true;
    }


    /// <summary>
    /// 停止
    /// </summary>
    /// <returns></returns>
    public bool Stop()
    {
        // Both fields become STOP. A later Resume therefore does nothing, and Pause followed by
        // Resume returns to STOP.
        mStatePrv = MODULESTATE.STOP;
        mState = MODULESTATE.STOP;

        // Only the helper for the current mCommType runs. With NULL, as before the first run, no
        // transport is touched and true is returned.
        if (mCommType == COMMTYPE.COMM)
        {
            if (!OnStopSerialPort())
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPClient)
        {
            if (!OnStopTCPClient())
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPServer)
        {
            if (!OnStopTCPServer())
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPClient)
        {
            if (!OnStopUDPClient())
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPServer)
        {
            if (!OnStopUDPServer())
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// 暂停
    /// </summary>
    /// <returns></returns>
    public bool Pause()
    {
        // Keeps a second Pause from overwriting the saved state with PAUSE, which would make
        // Resume leave the module paused.
        if (mState != MODULESTATE.PAUSE)
        {
            mStatePrv = mState;
        }
        mState = MODULESTATE.PAUSE;

        return true;
    }


    /// <summary>
    /// 恢复
    /// </summary>
    /// <returns></returns>
    public bool Resume()
    {
        // Resume does nothing and returns true unless the module is currently paused.
        if (mState != MODULESTATE.PAUSE)
        {
            return true;
        }
        // Restores the state saved by Pause, normally RUN, so the receive handlers accept data
        // again.
        mState = mStatePrv;

        return true;
    }


    /// <summary>
    /// 状态
    /// </summary>
    /// <returns></returns>
    public MODULESTATE GetState()
    {
        return mState;
    }

    /// <summary>
    /// Keeps only the latest error text for GetErrorInfor and also forwards it like an ordinary
    /// status message.
    /// </summary>
    public void SaveErrorInfor(string infor)
    {
        mErrorInfor = infor;
        if (InforDelegate != null)
        {
            InforDelegate(infor);
        }
    }

    /// <summary>
    /// Returns the last error saved, possibly from an earlier run, since nothing clears it.
    /// </summary>
    public string GetErrorInfor()
    {
        return mErrorInfor;
    }

    public void SaveInfor(string infor)
    {
        if (InforDelegate != null)
        {
            InforDelegate(infor);
        }
    }

    /// <summary>
    /// Averages over the time since the first datagram of the current run; for example, 1000 bytes
    /// over 2 seconds gives 500. With nothing received this run the count is 0, so the result is 0
    /// unless the elapsed time is also 0, in which case double division gives NaN.
    /// </summary>
    public double GetAvgSpeed()
    {
        TimeSpan ts = (DateTime.Now - mBeginReceivedDateTime);
        mAvgSpeed = mTotalByteCount / ts.TotalSeconds;
        return mAvgSpeed;
    }

    /// <summary>
    /// Common sink for all five transports' receive callbacks: it updates the byte-rate statistics,
    /// then hands the data to DatagramReceived.
    /// </summary>
    public bool OnDatagramReceived(string client, byte[] data, bool isStream)
    {
        if (data == null)
        {
            return false;
        }
        // The first datagram after OnRun starts the timer, so the speed computed for it divides by
        // an elapsed time of zero or nearly zero.
        if (mTotalByteCount == 0)
        {
            mBeginReceivedDateTime = DateTime.Now;
        }
        mTotalByteCount += data.Length;
        TimeSpan ts = (DateTime.Now - mBeginReceivedDateTime);
        mAvgSpeed = mTotalByteCount / ts.TotalSeconds;

        if (DatagramReceived != null)
        {
            if (!DatagramReceived(client, data, isStream))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Sends to the current mode's default destination. The TCP server sends to every client, and
    /// the UDP server sends to its fixed endpoint or else to every known peer. Returns false when
    /// no transport type is set.
    /// </summary>
    public bool OnSend(byte[] data)
    {
        if (mCommType == COMMTYPE.COMM)
        {
            if (!OnSerialPortSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPClient)
        {
            if (!OnTcpClientSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPServer)
        {
            if (!OnTcpSeverSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPClient)
        {
            if (!OnUdpClientSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPServer)
        {
            if (!OnUdpSeverSend(data))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same dispatch as OnSend(data), but for the TCP and UDP servers the target, a host address as
    /// passed to DatagramReceived, selects a single peer. The other modes ignore the target.
    /// </summary>
    public bool OnSend(string target, byte[] data)
    {
        if (mCommType == COMMTYPE.COMM)
        {
            if (!OnSerialPortSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPClient)
        {
            if (!OnTcpClientSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.TCPServer)
        {
            if (!OnTcpSeverSend(target, data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPClient)
        {
            if (!OnUdpClientSend(data))
            {
                return false;
            }
        }
        else if (mCommType == COMMTYPE.UDPServer)
        {
            if (!OnUdpSeverSend(target, data))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    

    /// <summary>
    /// UDP服务初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInitUDPServer()
    {
        // Leaving every handle null lets Stop and the send helpers find nothing to act on before
        // the first run.
        mAsyncUdpServer = null;
        mUdpClientList = null;
        mUdpServerRemoteIPEndPoint = null;

        return true;
    }


    /// <summary>
    /// UDP服务运行
    /// </summary>
    /// <returns></returns>
    private bool OnRunUDPServer(string remoteIP, int remotePort, string localIP, int localPort)
    {
        // IPAddress.Parse throws on a malformed localIP or remoteIP; the catch reports the message
        // and the run fails.
        try
        {
            // An empty localIP uses the port-only constructor instead of parsing an address.
            if (localIP == "")
            {
                mAsyncUdpServer = new AsyncUdpServer(localPort);
            }
            else
            {
                mAsyncUdpServer = new AsyncUdpServer(IPAddress.Parse(localIP), localPort);
            }
            // The fixed target is optional; its port is remotePort, which is 0 if not configured.
            if (remoteIP != "")
            {
                mUdpServerRemoteIPEndPoint = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);
            }
            // A fresh peer map is created for each run, so peers from a previous run are never
            // reused.
            mUdpClientList = new Dictionary<string, IPEndPoint>();
            mAsyncUdpServer.DatagramReceived += OnUdpSeverDatagramReceived;
            mAsyncUdpServer.Start();
            SaveInfor("UDP服务启动");
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }

        return true;
    }


    /// <summary>
    /// UDP服务
    /// </summary>
    /// <returns></returns>
    private bool OnStopUDPServer()
    {
        try
        {
            // The map is cleared but kept, so sends by host after Stop find no peer and return
            // false.
            if (mUdpClientList != null)
            {
                mUdpClientList.Clear();
            }
            if (mAsyncUdpServer != null)
            {
                mAsyncUdpServer.Stop();
            }
            SaveInfor("UDP服务停止");
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// UDP服务数据接收响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnUdpSeverDatagramReceived(object? sender, UdpServerDatagramReceivedEventArgs<byte[]> e)
    {
        try
        {
            if (sender == null)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            //
            if (MODULESTATE.RUN != mState)
            {
                // Datagrams arriving while not running are dropped before the peer map is updated,
                // so their senders are not recorded.
                return;
            }
            //
            var ip = e.IP.ToString().Split(':')[0];
            //
            if (mUdpClientList != null)
            {
                // The key is the text before the first ':' of the endpoint, the host part of
                // "host:port". Two ports on one host therefore share one entry, and the latest
                // datagram's endpoint wins.
                if (!mUdpClientList.ContainsKey(ip))
                {
                    mUdpClientList.Add(ip, e.IP);
                }
                else
                {
                    mUdpClientList[ip] = e.IP;
                }
            }
            //
            OnDatagramReceived(ip, e.Datagram, false);
        }
        catch (Exception ex)
        {
            // Exceptions thrown by the consumer's DatagramReceived handler also land here and are
            // reported, never rethrown to the server.
            SaveErrorInfor(ex.Message);
        }
    }

    /// <summary>
    /// UDP服务数据发送
    /// </summary>
    /// <param name="datagram"></param>
    /// <returns></returns>
    private bool OnUdpSeverSend(byte[] datagram)
    {
        try
        {
            // A configured remote endpoint takes precedence, so the known peers are never used by
            // this overload while it is set.
            if (mUdpServerRemoteIPEndPoint != null)
            {
                return OnUdpSeverSend(mUdpServerRemoteIPEndPoint, datagram);
            }
            if (mUdpClientList != null && mUdpClientList.Count > 0)
            {
                // All stops at the first failed send, so peers after it in the map get nothing and
                // the result is false.
                return mUdpClientList.Values.ToList().All(ipEndPoint => OnUdpSeverSend(ipEndPoint, datagram));
            }
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
        // Reached when there is no fixed endpoint and no peer has sent anything yet in this run.
        return false;
    }


    /// <summary>
    /// UDP服务数据发送
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="datagram"></param>
    /// <returns></returns>
    private bool OnUdpSeverSend(string ip, byte[] datagram)
    {
        try
        {
            // The target must be a host that has already sent a datagram in this run; an unknown
            // host returns false without an error message.
            if (mUdpClientList != null && mUdpClientList.ContainsKey(ip))
            {
                var ipEndPoint = mUdpClientList[ip];
                return OnUdpSeverSend(ipEndPoint, datagram);
            }
            return false;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// UDP服务数据发送
    /// </summary>
    /// <param name="ipEndPoint"></param>
    /// <param name="datagram"></param>
    /// <returns></returns>
    private bool OnUdpSeverSend(IPEndPoint ipEndPoint, byte[] datagram)
    {
        try
        {
            // Null before the first UDP server run.
            if (mAsyncUdpServer == null)
            {
                return false;
            }
            if (!mAsyncUdpServer.Send(ipEndPoint, datagram))
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// UDP客户初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInitUDPClient()
    {
        mAsyncUdpClient = null;
        return true;
    }

    /// <summary>
    /// UDP客户运行
    /// </summary>
    /// <returns></returns>
    private bool OnRunUDPClient(string remoteIP, int remotePort, string localIP, int localPort)
    {
        try
        {
            // Unlike the server, this mode requires remoteIP: an empty value makes IPAddress.Parse
            // throw and the run fails through the catch.
            mAsyncUdpClient = new AsyncUdpClient(IPAddress.Parse(remoteIP), remotePort, localIP, localPort);
            mAsyncUdpClient.DatagramReceived += OnUdpClientDatagramReceived;
            mAsyncUdpClient.Start();
            SaveInfor("UDP客户启动");
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// UDP客户停止
    /// </summary>
    /// <returns></returns>
    private bool OnStopUDPClient()
    {
        try
        {
            // The client object stays assigned after stopping; the next UDP client run replaces
            // it.
            if (mAsyncUdpClient != null)
            {
                mAsyncUdpClient.Stop();
            }
            SaveInfor("UDP客户停止");
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// UDP客户接收数据响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnUdpClientDatagramReceived(object? sender, UdpClientDatagramReceivedEventArgs<byte[]>? e)
    {
        try
        {
            if (sender == null)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            //
            if (MODULESTATE.RUN != mState)
            {
                // Data is dropped unless running. The source passed on is e.IP's full text, not
                // split at ':' as the server handlers do.
                return;
            }
            //
            OnDatagramReceived(e.IP.ToString(), e.Datagram, false);
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }

    /// <summary>
    /// UDP客户数据发送
    /// </summary>
    /// <param name="datagram"></param>
    /// <returns></returns>
    public bool OnUdpClientSend(byte[] datagram)
    {
        try
        {
            // This send path does not check the run state, so UDP client data still goes out while
            // paused.
            if (mAsyncUdpClient != null)
            {
                mAsyncUdpClient.Send(datagram);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP服务初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInitTCPServer()
    {
        mAsyncTcpServer = null;
        mTcpClientList = null;
        return true;
    }

    /// <summary>
    /// TCP服务
    /// </summary>
    /// <returns></returns>
    private bool OnRunTCPServer(string remoteIP, int remotePort, string localIP, int localPort)
    {
        try
        {
            // As with the UDP server, an empty localIP uses the port-only constructor.
            if (localIP == "")
            {
                mAsyncTcpServer = new AsyncTcpServer(localPort);
            }
            else
            {
                mAsyncTcpServer = new AsyncTcpServer(IPAddress.Parse(localIP), localPort);
            }
            //
            mTcpClientList = new Dictionary<string, TcpClient>();
            // The handlers attach to this run's server object; the client map was recreated just
            // before, so earlier connections are not carried over.
            mAsyncTcpServer.ClientConnected += OnTcpServerClientConnected;
            mAsyncTcpServer.ClientDisconnected += OnTcpServerClientDisconnected;
            mAsyncTcpServer.DatagramReceived += OnTcpServerDatagramReceived;
            mAsyncTcpServer.Start();
            SaveInfor("TCP服务启动");

            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP服务
    /// </summary>
    /// <returns></returns>
    private bool OnStopTCPServer()
    {
        try
        {
            // Each stored connection is closed before the map is cleared and the listener stopped.
            if (mTcpClientList != null)
            {
                foreach (var item in mTcpClientList.Values)
                {
                    if (item != null)
                    {
                        item.Close();
                    }
                }
                mTcpClientList.Clear();
            }
            if (mAsyncTcpServer != null)
            {
                mAsyncTcpServer.Stop();
            }
            SaveInfor("TCP服务停止");
            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP服务客户连接响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTcpServerClientConnected(object? sender, TcpServerClientConnectedEventArgs e)
    {
        try
        {
            if (sender == null)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            // Connections accepted while not running are closed at once and are never stored or
            // announced.
            if (MODULESTATE.RUN != mState)
            {
                e.TcpClient.Close();
                return;
            }
            if (e.TcpClient == null)
            {
                return;
            }
            if (e.TcpClient.Client == null)
            {
                return;
            }
            if (e.TcpClient.Client.RemoteEndPoint == null)
            {
                return;
            }
            if (e.TcpClient.Client.RemoteEndPoint == null)
            {
                return;
            }
            //
            string ss = e.TcpClient.Client.RemoteEndPoint.ToString();
            if (ss == null)
            {
                return;
            }
            // Splits "host:port" at ':'. Fewer than two parts means no separator, and the
            // connection is then ignored without being stored or announced.
            string[] tCH = ss.Split(':');
            if (tCH == null)
            {
                return;
            }
            if (tCH.Length < 2)
            {
                return;
            }
            string ip = tCH[0];
            //
            if (TcpClientConnected != null)
            {
                // Subscribers hear of the peer before it is stored, so a send by host from inside
                // their handler does not find it yet.
                TcpClientConnected(this, ip);
            }
            //
            if (mTcpClientList != null)
            {
                // The same lock is taken by the disconnect handler and the broadcast send.
                lock (mTcpClientList)
                {
                    if (!mTcpClientList.ContainsKey(ip))
                    {
                        mTcpClientList.Add(ip, e.TcpClient);
                    }
                    else
                    {
                        // A second connection from the same host replaces the stored one; the
                        // earlier TcpClient is not closed here.
                        mTcpClientList[ip] = e.TcpClient;
                    }
                }
            }
            SaveInfor("TCP服务有接入：" + ip);
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }

    /// <summary>
    /// TCP服务客户断开响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTcpServerClientDisconnected(object? sender, TcpServerClientDisconnectedEventArgs e)
    {
        try
        {
            if (sender == null)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            if (e.TcpClient == null)
            {
                return;
            }
            if (e.TcpClient.Client == null)
            {
                return;
            }
            if (e.TcpClient.Client.RemoteEndPoint == null)
            {
                return;
            }
            //
            var x = e.TcpClient.Client.RemoteEndPoint;
            if (x == null)
            {
                return;
            }
            string? ss = x.ToString();
            if (ss == null)
            {
                return;
            }
            string[] tCH = ss.Split(':');
            if (tCH == null)
            {
                return;
            }
            if (tCH.Length < 1)
            {
                return;
            }
            // Only the host part is used, so the entry removed is whichever connection is
            // currently stored for that host.
            string ip = tCH[0];
            //
            if (TcpClientDisconnected != null)
            {
                // Raised even when the host is not in the map.
                TcpClientDisconnected(this, ip);
            }
            //
            if (mTcpClientList != null)
            {
                lock (mTcpClientList)
                {
                    if (mTcpClientList.ContainsKey(ip))
                    {
                        mTcpClientList.Remove(ip);
                    }
                }
            }
            SaveInfor("TCP服务接入断开：" + ip);
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }

    /// <summary>
    /// TCP服务有接入数据到达响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTcpServerDatagramReceived(object? sender, TcpServerDatagramReceivedEventArgs<byte[]> e)
    {
        try
        {
            if (sender == null)
            {
                return;
            }
            // The state is checked before the arguments, so data arriving while not running is
            // always dropped.
            if (MODULESTATE.RUN != mState)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            if (e.TcpClient == null)
            {
                return;
            }
            if (e.TcpClient.Client == null)
            {
                return;
            }
            if (e.TcpClient.Client.RemoteEndPoint == null)
            {
                return;
            }
            //
            var x = e.TcpClient.Client.RemoteEndPoint;
            if (x == null)
            {
                return;
            }
            string? ss = x.ToString();
            if (ss == null)
            {
                return;
            }
            string[] tCH = ss.Split(':');
            if (tCH == null)
            {
                return;
            }
            if (tCH.Length < 1)
            {
                return;
            }
            string ip = tCH[0];
            //
            if (e.Datagram == null)
            {
                return;
            }
            // TCP server data is passed on with isStream set to true, keyed by the sender's host
            // part.
            OnDatagramReceived(ip, e.Datagram, true);
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }


    /// <summary>
    /// TCP服务数据发送
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="datagram"></param>
    /// <returns></returns>
    private bool OnTcpSeverSend(string ip, byte[] datagram)
    {
        try
        {
            // Sending by host requires RUN and a host currently in the map; an unknown host
            // returns false without an error message.
            if (MODULESTATE.RUN != mState)
            {
                return false;
            }
            if (mTcpClientList != null)
            {
                if (mTcpClientList.ContainsKey(ip))
                {
                    TcpClient x = mTcpClientList[ip];
                    if (x == null)
                    {
                        return false;
                    }
                    if (mAsyncTcpServer != null)
                    {
                        mAsyncTcpServer.Send(x, datagram);
                    }
                    return true;
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP服务向所有客户发送数据
    /// </summary>
    /// <param name="datagram"></param>
    /// <returns></returns>
    public bool OnTcpSeverSend(byte[] datagram)
    {
        try
        {
            if (MODULESTATE.RUN != mState)
            {
                return false;
            }
            if (mAsyncTcpServer == null)
            {
                return false;
            }
            if (mTcpClientList == null)
            {
                return false;
            }
            List<TcpClient> clients;
            // The clients are copied under the lock, so sending does not hold it and connect or
            // disconnect events cannot change the collection being iterated.
            lock (mTcpClientList)
            {
                clients = new List<TcpClient>(mTcpClientList.Values);
            }
            foreach (TcpClient client in clients)
            {
                // Sends to every stored peer; returns true even when there are none.
                mAsyncTcpServer.Send(client, datagram);
            }
            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP客户初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInitTCPClient()
    {
        mAsyncTcpClient = null;
        return true;
    }

    /// <summary>
    /// TCP客户
    /// </summary>
    /// <returns></returns>
    private bool OnRunTCPClient(string remoteIP, int remotePort, string localIP, int localPort)
    {
        try
        {
            // Only remoteIP and remotePort are used in this mode; localIP and localPort are
            // ignored. An empty remoteIP makes Parse throw, and the run fails.
            mAsyncTcpClient = new AsyncTcpClient(IPAddress.Parse(remoteIP), remotePort);
            mAsyncTcpClient.ServerConnected += OnTCPClientServerConnected;
            mAsyncTcpClient.ServerDisconnected += OnTCPClientServerDisconnected;
            mAsyncTcpClient.DatagramReceived += OnTCPClientDatagramReceived;
            // Success here only means Connect did not throw; the ServerConnected handler reports
            // when a connection is announced.
            mAsyncTcpClient.Connect(2);
            SaveInfor("TCP客户启动");

            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP客户端断开与服务器的连接后重新连接
    /// </summary>
    /// <returns></returns>
    private bool KeepConnectTCPClient()
    {
        try
        {
            // Does nothing until a TCP client run has created the client object.
            if (mAsyncTcpClient != null)
            {
                if (!mAsyncTcpClient.Connected)
                {
                    mAsyncTcpClient.Connect(2);
                }
            }
        }
        catch
        {
            // Reconnect failures return false without recording error text, unlike the other
            // operations.
            return false;
        }
        return true;
    }

    /// <summary>
    /// TCP客户
    /// </summary>
    /// <returns></returns>
    private bool OnStopTCPClient()
    {
        try
        {
            if (mAsyncTcpClient != null)
            {
                mAsyncTcpClient.Close();
            }
            SaveInfor("TCP客户停止");

            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// TCP客户连接服务器响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTCPClientServerConnected(object? sender, TcpClientServerConnectedEventArgs e)
    {
        if (sender == null)
        {
            return;
        }
        if (e == null)
        {
            return;
        }
        if (TcpClientServerConnected != null)
        {
            // Reports only the first entry of e.Addresses.
            TcpClientServerConnected(this, e.Addresses[0].ToString());
        }
        SaveInfor("TCP客户已经连接服务器");
    }

    /// <summary>
    /// TCP客户断开已经连接服务器响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTCPClientServerDisconnected(object? sender, TcpClientServerDisconnectedEventArgs e)
    {
        // Unlike the connect handler, this one does not check sender.
        if (e == null)
        {
            return;
        }
        if (TcpClientServerDisconnected != null)
        {
            TcpClientServerDisconnected(this, e.Addresses[0].ToString());
        }
        SaveInfor("TCP客户已经断开服务器");
    }

    /// <summary>
    /// TCP客户数据接收响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTCPClientDatagramReceived(object? sender, TcpClientDatagramReceivedEventArgs<byte[]> e)
    {
        try
        {
            // Checked first, before the arguments, so data is dropped whenever the module is not
            // running.
            if (MODULESTATE.RUN != mState)
            {
                return;
            }
            if (e == null)
            {
                return;
            }
            if (e.TcpClient == null)
            {
                return;
            }
            if (e.TcpClient.Client == null)
            {
                return;
            }
            if (e.TcpClient.Client.RemoteEndPoint == null)
            {
                return;
            }
            //
            var x = e.TcpClient.Client.RemoteEndPoint;
            if (x == null)
            {
                return;
            }
            string? ss = x.ToString();
            if (ss == null)
            {
                return;
            }
            string[] tCH = ss.Split(':');
            if (tCH == null)
            {
                return;
            }
            if (tCH.Length < 1)
            {
                return;
            }
            // Host part of the server's endpoint; a null Datagram reaches OnDatagramReceived,
            // which then returns false.
            string ip = tCH[0];
            //
            OnDatagramReceived(ip, e.Datagram, true);
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }

    
    /// <summary>
    /// TCP客户数据发送
    /// </summary>
    /// <param name="datagram"></param>
    /// <returns></returns>
    public bool OnTcpClientSend(byte[] datagram)
    {
        try
        {
            // TCP client sends need RUN, so a paused module refuses to send; this path does not
            // check whether the connection is currently up.
            if (MODULESTATE.RUN != mState)
            {
                return false;
            }
            if (mAsyncTcpClient == null)
            {
                return false;
            }
            mAsyncTcpClient.Send(datagram);
            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 串口初始化
    /// </summary>
    /// <returns></returns>
    private bool OnInitSerialPort()
    {
        mSerialPort = null;
        mSerialPortName = "";
        mSerialPortMutex = new Mutex();

        return true;
    }

    /// <summary>
    /// 串口运行
    /// </summary>
    /// <returns></returns>
    private bool OnRunSerialPort(string portName, Int32 baudRate, string stopBit, Int32 dataBit, string parity)
    {
        try
        {
            //
            mSerialPortName = portName;
            // SerialPort validates these properties on assignment. A missing dataBit leaves 0 and
            // a missing baudRate leaves 0; both are out of range and throw, and the catch reports
            // the error and fails the run.
            mSerialPort = new SerialPort()
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = dataBit
            };
            //
            if (stopBit == "0")
            {
                mSerialPort.StopBits = StopBits.None;
            }
            else if (stopBit == "1.5")
            {
                mSerialPort.StopBits = StopBits.OnePointFive;
            }
            else if (stopBit == "1")
            {
                mSerialPort.StopBits = StopBits.One;
            }
            else
            {
                // Any other text, including an empty or missing stopBit, selects two stop bits.
                mSerialPort.StopBits = StopBits.Two; ;
            }
            //
            if (parity == "无")
            {
                mSerialPort.Parity = Parity.None;
            }
            else if (parity == "奇")
            {
                mSerialPort.Parity = Parity.Odd;
            }
            else if (parity == "偶")
            {
                mSerialPort.Parity = Parity.Even;
            }
            else if (parity == "标志")
            {
                mSerialPort.Parity = Parity.Mark;
            }
            else if (parity == "空格")
            {
                mSerialPort.Parity = Parity.Space;
            }
            else
            {
                // An unrecognised or missing parity text falls back to no parity.
                mSerialPort.Parity = Parity.None;
            }
            //
            mSerialPort.DataReceived += OnSerialPortDatagramReceived;
            // A new SerialPort is created on every run, so IsOpen is false here and Open is always
            // attempted.
            if (!mSerialPort.IsOpen)
            {
                mSerialPort.Open();
            }
            SaveInfor("串口启动");

            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 串口停止
    /// </summary>
    /// <returns></returns>
    private bool OnStopSerialPort()
    {
        try
        {
            if (mSerialPort != null)
            {
                // Closing only when open lets Stop succeed before the port was ever opened or
                // after a failed open.
                if (mSerialPort.IsOpen)
                {
                    mSerialPort.Close();
                }
            }
            SaveInfor("串口关闭");

            return true;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 串口数据接收响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSerialPortDatagramReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            if (MODULESTATE.RUN != mState)
            {
                return;
            }
            // Read Datagram
            if (mSerialPort == null)
            {
                return;
            }
            // Reads exactly the bytes buffered at this moment. SerialPort raises DataReceived on a
            // secondary thread, so DatagramReceived is called from that thread.
            byte[] bytes = new byte[mSerialPort.BytesToRead];
            if (bytes == null)
            {
                return;
            }
            if (bytes.Length == 0)
            {
                return;
            }
            mSerialPort.Read(bytes, 0, bytes.Length);
            //
            if (mSerialPortName != null)
            {
                // The port name is the source id in serial mode, and OnSend ignores any target for
                // this mode.
                OnDatagramReceived(mSerialPortName, bytes, true);
            }
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
        }
    }

    /// <summary>
    /// 串口数据发送
    /// </summary>
    /// <param name="datagram"></param>
    /// <returns></returns>
    public bool OnSerialPortSend(byte[] datagram)
    {
        try
        {
            // Serial sends require RUN. A null datagram throws at its Length, and the catch
            // reports it and returns false.
            if (MODULESTATE.RUN != mState)
            {
                return false;
            }
            if (mSerialPort != null)
            {
                mSerialPort.Write(datagram, 0, datagram.Length);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            SaveErrorInfor(ex.Message);
            return false;
        }
    }
}
