using System.Net;
using System.Net.Sockets;

namespace renroNo;

/// <summary>
/// 异步TCP服务：监听端口，每个接入的客户在后台接收数据
/// </summary>
public class AsyncTcpServer
{
    private TcpListener mListener;
    private List<TcpClient> mClients = new List<TcpClient>();
    private bool mIsRunning;

    public event EventHandler<TcpServerClientConnectedEventArgs> ClientConnected;
    public event EventHandler<TcpServerClientDisconnectedEventArgs> ClientDisconnected;
    public event EventHandler<TcpServerDatagramReceivedEventArgs<byte[]>> DatagramReceived;

    public AsyncTcpServer(int listenPort) : this(IPAddress.Any, listenPort)
    {
    }

    public AsyncTcpServer(IPAddress localIPAddress, int listenPort)
    {
        mListener = new TcpListener(localIPAddress, listenPort);
    }

    /// <summary>
    /// 开始监听
    /// </summary>
    public void Start()
    {
        if (mIsRunning)
        {
            return;
        }
        mListener.Start();
        mIsRunning = true;
        Task.Run(AcceptLoop);
    }

    /// <summary>
    /// 停止监听并关闭所有客户
    /// </summary>
    public void Stop()
    {
        if (!mIsRunning)
        {
            return;
        }
        mIsRunning = false;
        mListener.Stop();
        lock (mClients)
        {
            foreach (TcpClient client in mClients)
            {
                client.Close();
            }
            mClients.Clear();
        }
    }

    /// <summary>
    /// 向一个客户发送数据
    /// </summary>
    public void Send(TcpClient tcpClient, byte[] datagram)
    {
        tcpClient.GetStream().Write(datagram, 0, datagram.Length);
    }

    private async Task AcceptLoop()
    {
        while (mIsRunning)
        {
            TcpClient client;
            try
            {
                client = await mListener.AcceptTcpClientAsync();
            }
            catch
            {
                return; // 监听已停止
            }
            lock (mClients)
            {
                mClients.Add(client);
            }
            ClientConnected?.Invoke(this, new TcpServerClientConnectedEventArgs(client));
            _ = ReceiveLoop(client);
        }
    }

    private async Task ReceiveLoop(TcpClient client)
    {
        await ReadUntilClosed(client, data => DatagramReceived?.Invoke(this, new TcpServerDatagramReceivedEventArgs<byte[]>(client, data)));
        lock (mClients)
        {
            mClients.Remove(client);
        }
        ClientDisconnected?.Invoke(this, new TcpServerClientDisconnectedEventArgs(client));
        client.Close();
    }

    /// <summary>
    /// 读取一个连接的数据直到它关闭（服务与客户共用）
    /// </summary>
    internal static async Task ReadUntilClosed(TcpClient client, Action<byte[]> received)
    {
        byte[] buffer = new byte[8192];
        try
        {
            NetworkStream stream = client.GetStream();
            int count;
            while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                received(buffer[..count]);
            }
        }
        catch
        {
            // 连接已关闭
        }
    }
}
