using System.Net;
using System.Net.Sockets;

namespace renroNo;

/// <summary>
/// 异步TCP客户：连接服务器后在后台接收数据
/// </summary>
public class AsyncTcpClient
{
    private IPAddress[] mRemoteIPAddresses;
    private int mRemotePort;
    private TcpClient mTcpClient;

    public event EventHandler<TcpClientServerConnectedEventArgs> ServerConnected;
    public event EventHandler<TcpClientServerDisconnectedEventArgs> ServerDisconnected;
    public event EventHandler<TcpClientDatagramReceivedEventArgs<byte[]>> DatagramReceived;

    public AsyncTcpClient(IPAddress remoteIPAddress, int remotePort)
    {
        mRemoteIPAddresses = new IPAddress[] { remoteIPAddress };
        mRemotePort = remotePort;
    }

    /// <summary>
    /// 是否已连接服务器
    /// </summary>
    public bool Connected
    {
        get { return mTcpClient != null && mTcpClient.Connected; }
    }

    /// <summary>
    /// 连接服务器，timeoutS秒内连不上则抛出异常
    /// </summary>
    public void Connect(int timeoutS)
    {
        Close();
        TcpClient client = new TcpClient(mRemoteIPAddresses[0].AddressFamily);
        try
        {
            using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutS));
            client.ConnectAsync(mRemoteIPAddresses, mRemotePort, cts.Token).AsTask().GetAwaiter().GetResult();
        }
        catch
        {
            client.Close();
            throw;
        }
        mTcpClient = client;
        ServerConnected?.Invoke(this, new TcpClientServerConnectedEventArgs(mRemoteIPAddresses));
        Task.Run(() => ReceiveLoop(client));
    }

    /// <summary>
    /// 断开连接
    /// </summary>
    public void Close()
    {
        if (mTcpClient != null)
        {
            mTcpClient.Close();
        }
    }

    /// <summary>
    /// 向服务器发送数据
    /// </summary>
    public void Send(byte[] datagram)
    {
        if (!Connected)
        {
            throw new InvalidOperationException("TCP客户未连接服务器");
        }
        mTcpClient.GetStream().Write(datagram, 0, datagram.Length);
    }

    private async Task ReceiveLoop(TcpClient client)
    {
        await AsyncTcpServer.ReadUntilClosed(client, data => DatagramReceived?.Invoke(this, new TcpClientDatagramReceivedEventArgs<byte[]>(client, data)));
        client.Close();
        ServerDisconnected?.Invoke(this, new TcpClientServerDisconnectedEventArgs(mRemoteIPAddresses));
    }
}
