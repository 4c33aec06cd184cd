using System.Net;
using System.Net.Sockets;

namespace renroNo;

/// <summary>
/// TCP服务：客户接入
/// </summary>
public class TcpServerClientConnectedEventArgs : EventArgs
{
    public TcpServerClientConnectedEventArgs(TcpClient tcpClient)
    {
        TcpClient = tcpClient;
    }

    public TcpClient TcpClient { get; private set; }
}

/// <summary>
/// TCP服务：客户断开
/// </summary>
public class TcpServerClientDisconnectedEventArgs : EventArgs
{
    public TcpServerClientDisconnectedEventArgs(TcpClient tcpClient)
    {
        TcpClient = tcpClient;
    }

    public TcpClient TcpClient { get; private set; }
}

/// <summary>
/// TCP服务：收到客户数据
/// </summary>
public class TcpServerDatagramReceivedEventArgs<T> : EventArgs
{
    public TcpServerDatagramReceivedEventArgs(TcpClient tcpClient, T datagram)
    {
        TcpClient = tcpClient;
        Datagram = datagram;
    }

    public TcpClient TcpClient { get; private set; }
    public T Datagram { get; private set; }
}

/// <summary>
/// TCP客户：收到服务器数据
/// </summary>
public class TcpClientDatagramReceivedEventArgs<T> : EventArgs
{
    public TcpClientDatagramReceivedEventArgs(TcpClient tcpClient, T datagram)
    {
        TcpClient = tcpClient;
        Datagram = datagram;
    }

    public TcpClient TcpClient { get; private set; }
    public T Datagram { get; private set; }
}

/// <summary>
/// TCP客户：已连接服务器
/// </summary>
public class TcpClientServerConnectedEventArgs : EventArgs
{
    public TcpClientServerConnectedEventArgs(IPAddress[] addresses)
    {
        Addresses = addresses;
    }

    public IPAddress[] Addresses { get; private set; }
}

/// <summary>
/// TCP客户：与服务器断开
/// </summary>
public class TcpClientServerDisconnectedEventArgs : EventArgs
{
    public TcpClientServerDisconnectedEventArgs(IPAddress[] addresses)
    {
        Addresses = addresses;
    }

    public IPAddress[] Addresses { get; private set; }
}

/// <summary>
/// UDP服务：收到数据（IP为发送方）
/// </summary>
public class UdpServerDatagramReceivedEventArgs<T> : EventArgs
{
    public UdpServerDatagramReceivedEventArgs(IPEndPoint ip, T datagram)
    {
        IP = ip;
        Datagram = datagram;
    }

    public IPEndPoint IP { get; private set; }
    public T Datagram { get; private set; }
}

/// <summary>
/// UDP客户：收到数据（IP为发送方）
/// </summary>
public class UdpClientDatagramReceivedEventArgs<T> : EventArgs
{
    public UdpClientDatagramReceivedEventArgs(IPEndPoint ip, T datagram)
    {
        IP = ip;
        Datagram = datagram;
    }

    public IPEndPoint IP { get; private set; }
    public T Datagram { get; private set; }
}
