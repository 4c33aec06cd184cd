using System.Net;

namespace renroNo;

/// <summary>
/// 异步UDP客户：向远端发送，在本地端口后台接收数据（收发由绑定本地端口的 AsyncUdpServer 完成）
/// </summary>
public class AsyncUdpClient
{
    private IPEndPoint mRemoteIPEndPoint;
    private AsyncUdpServer mUdpServer;

    public event EventHandler<UdpClientDatagramReceivedEventArgs<byte[]>> DatagramReceived;

    /// <summary>
    /// localIP为空时绑定所有地址，localPort为0时由系统分配
    /// </summary>
    public AsyncUdpClient(IPAddress remoteIPAddress, int remotePort, string localIP, int localPort)
    {
        mRemoteIPEndPoint = new IPEndPoint(remoteIPAddress, remotePort);
        mUdpServer = new AsyncUdpServer(string.IsNullOrEmpty(localIP) ? IPAddress.Any : IPAddress.Parse(localIP), localPort);
        mUdpServer.DatagramReceived += (sender, e) =>
            DatagramReceived?.Invoke(this, new UdpClientDatagramReceivedEventArgs<byte[]>(e.IP, e.Datagram));
    }

    /// <summary>
    /// 开始接收
    /// </summary>
    public void Start()
    {
        mUdpServer.Start();
    }

    /// <summary>
    /// 停止接收并关闭端口
    /// </summary>
    public void Stop()
    {
        mUdpServer.Stop();
    }

    /// <summary>
    /// 向远端发送数据
    /// </summary>
    public void Send(byte[] datagram)
    {
        mUdpServer.Send(mRemoteIPEndPoint, datagram);
    }
}
