/*
 * Finds the devices on the LAN of one local adapter. A device serves its data port over TCP, so
 * on load the dialog tries that port on every address of the adapter's /24 network at once, from
 * the adapter's own address, and keeps the addresses that accept in ExistIpList. It closes with
 * DialogResult true when the search ends; Cancel closes it with false.
 */
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// DiscoveriDASDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DiscoveriDASDialog : Window
    {
        // 找到的设备IP
        public List<string> ExistIpList { get; private set; } = new List<string>();

        private string mLocalIp;
        private int mPort;

        // 构造函数，输入本机网卡IP和设备端口
        public DiscoveriDASDialog(string localIp, int port)
        {
            InitializeComponent();
            mLocalIp = localIp;
            mPort = port;
            mTextBlock.Text = "Searching for devices on port " + port + " from " + localIp + " ...";
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ExistIpList = await Task.Run(() => DiscoveriDASScanner.Scan(DiscoveriDASScanner.SubnetHosts(mLocalIp), mLocalIp, mPort, 1000));
            }
            catch (Exception ex)
            {
                mTextBlock.Text = ex.Message;
                return;
            }
            // 搜索期间被取消时窗口已关闭
            if (IsVisible)
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }

    /// <summary>
    /// The device search without the window.
    /// </summary>
    public static class DiscoveriDASScanner
    {
        // 网段内的全部主机地址：192.168.1.20 给出 192.168.1.1 到 192.168.1.254
        public static IEnumerable<string> SubnetHosts(string localIp)
        {
            byte[] b = IPAddress.Parse(localIp).GetAddressBytes();
            return Enumerable.Range(1, 254).Select(i => $"{b[0]}.{b[1]}.{b[2]}.{i}");
        }

        // 同时连接每个主机的端口，在 timeoutMs 内接受连接的主机按输入顺序返回
        public static List<string> Scan(IEnumerable<string> hosts, string localIp, int port, int timeoutMs)
        {
            Task<string>[] tasks = hosts.Select(async host =>
            {
                using TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(localIp), 0));
                using CancellationTokenSource cts = new CancellationTokenSource(timeoutMs);
                try
                {
                    await client.ConnectAsync(IPAddress.Parse(host), port, cts.Token);
                    return host;
                }
                catch (Exception)
                {
                    return null;
                }
            }).ToArray();
            Task.WaitAll(tasks);
            return tasks.Select(t => t.Result).Where(ip => ip != null).ToList();
        }
    }
}
