using System.Net;
using System.Net.Sockets;

namespace renroNo;

/// <summary>
/// 异步UDP客户：向远端发送，在本地端口后台接收数据
/// </summary>
public class AsyncUdpClient
{
    private IPEndPoint mRemoteIPEndPoint;
    private IPEndPoint mLocalIPEndPoint;
    private UdpClient mUdpClient;
    private bool mIsRunning;

    public event EventHandler<UdpClientDatagramReceivedEventArgs<byte[]>> DatagramReceived;

    /// <summary>
    /// localIP为空时绑定所有地址，localPort为0时由系统分配
    /// </summary>
    public AsyncUdpClient(IPAddress remoteIPAddress, int remotePort, string localIP, int localPort)
    {
        mRemoteIPEndPoint = new IPEndPoint(remoteIPAddress, remotePort);
        mLocalIPEndPoint = new IPEndPoint(string.IsNullOrEmpty(localIP) ? IPAddress.Any : IPAddress.Parse(localIP), localPort);
    }

    /// <summary>
    /// 开始接收
    /// </summary>
    public void Start()
    {
        if (mIsRunning)
        {
            return;
        }
        UdpClient udpClient = new UdpClient(mLocalIPEndPoint);
        mUdpClient = udpClient;
        mIsRunning = true;
        Task.Run(() => ReceiveLoop(udpClient));
    }

    /// <summary>
    /// 停止接收并关闭端口
    /// </summary>
    public void Stop()
    {
        mIsRunning = false;
        if (mUdpClient != null)
        {
            mUdpClient.Close();
        }
    }

    /// <summary>
    /// 向远端发送数据
    /// </summary>
    public void Send(byte[] datagram)
    {
        mUdpClient.Send(datagram, datagram.Length, mRemoteIPEndPoint);
    }

    private async Task ReceiveLoop(UdpClient udpClient)
    {
        while (mIsRunning)
        {
            try
            {
                UdpReceiveResult result = await udpClient.ReceiveAsync();
                DatagramReceived?.Invoke(this, new UdpClientDatagramReceivedEventArgs<byte[]>(result.RemoteEndPoint, result.Buffer));
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                // 对端端口不可达等，停止前继续接收
            }
        }
    }
}
