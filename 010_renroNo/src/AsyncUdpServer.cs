using System.Net;
using System.Net.Sockets;

namespace renroNo;

/// <summary>
/// 异步UDP服务：绑定本地端口，在后台接收任意发送方的数据
/// </summary>
public class AsyncUdpServer
{
    private IPEndPoint mLocalIPEndPoint;
    private UdpClient mUdpClient;
    private bool mIsRunning;

    public event EventHandler<UdpServerDatagramReceivedEventArgs<byte[]>> DatagramReceived;

    public AsyncUdpServer(int listenPort) : this(IPAddress.Any, listenPort)
    {
    }

    public AsyncUdpServer(IPAddress localIPAddress, int listenPort)
    {
        mLocalIPEndPoint = new IPEndPoint(localIPAddress, listenPort);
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
    /// 向一个端点发送数据
    /// </summary>
    public bool Send(IPEndPoint remoteIPEndPoint, byte[] datagram)
    {
        return mUdpClient.Send(datagram, datagram.Length, remoteIPEndPoint) == datagram.Length;
    }

    private async Task ReceiveLoop(UdpClient udpClient)
    {
        while (mIsRunning)
        {
            try
            {
                UdpReceiveResult result = await udpClient.ReceiveAsync();
                DatagramReceived?.Invoke(this, new UdpServerDatagramReceivedEventArgs<byte[]>(result.RemoteEndPoint, result.Buffer));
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
