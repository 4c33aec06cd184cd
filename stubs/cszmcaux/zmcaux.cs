// Stand-in for the motion controller's native wrapper (cszmcaux / zauxdll, a device library that is not
// available here): opening a controller by IP gives a session handle for any valid IPv4 address, and closing
// releases it. No controller is driven.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace cszmcaux
{
    public static class zmcaux
    {
        private const int ERR_OK = 0;
        private const int ERR_ADDRESS = 1;
        private static readonly ConcurrentDictionary<IntPtr, string> mSessions = new ConcurrentDictionary<IntPtr, string>();
        private static long mNextHandle;

        public static int ZAux_OpenEth(string ipaddr, out IntPtr phandle)
        {
            phandle = IntPtr.Zero;
            if (!IPAddress.TryParse(ipaddr, out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                return ERR_ADDRESS;
            }
            phandle = new IntPtr(Interlocked.Increment(ref mNextHandle));
            mSessions[phandle] = ipaddr;
            return ERR_OK;
        }

        public static int ZAux_Close(IntPtr handle)
        {
            return mSessions.TryRemove(handle, out _) ? ERR_OK : ERR_ADDRESS;
        }
    }
}
