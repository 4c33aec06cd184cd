/*
 * Decides whether a host is reachable by sending an ICMP ping and, if that fails, by trying a TCP
 * connection to port 445. Both probes run on a background task, and the wait for that task is
 * capped at 2100 ms. Each probe has its own 2000 ms limit. Every timeout or exception collapses to
 * false, so callers only ever receive a bool.
 */
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Wpf.Ui.Demo.Simple.DataAccess
{
    public static class ThreeSecondNetworkChecker
    {
        /// <summary>
        /// 网络检测（最大3秒无响应直接返回false）
        /// </summary>
        public static bool Check(string serverName)
        {
            // 强制 2.1 秒总超时
            using (var cts = new CancellationTokenSource(2100))

            try
            {
                var task = Task.Run(() =>
                {
                    // 尝试 PING
                    if (TryPing(serverName, 2000))
                        return true;

                    // 尝试 TCP（SMB 端口）
                    if (TryTcp(serverName, 445, 2000))
                        return true;

                    return false;
                }, cts.Token);

                // 外层额外 0.1 秒兜底
                if (task.Wait(2100))
                    return task.Result;

                return false; // 超时强制认为不可达
            }
            catch
            {
                return false; // 超时或异常 → 认为不可达
            }
        }

        private static bool TryPing(string serverName, int timeoutMs)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var task = ping.SendPingAsync(serverName, timeoutMs);

                    // Waiting with the same limit bounds the call even if the ping task does not
                    // finish on its own. Success requires an IPStatus.Success reply, not just any
                    // response.
                    if (task.Wait(timeoutMs))
                        return task.Result?.Status == IPStatus.Success;

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool TryTcp(string serverName, int port, int timeoutMs)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var task = client.ConnectAsync(serverName, port);
                    // A connect that has not finished in time gives false. A failed connect
                    // surfaces as an exception from Wait, which the catch turns into false.
                    return task.Wait(timeoutMs) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
