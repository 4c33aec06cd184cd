/*
 * Carries a byte type, two native handles and a channel count.
 */
using System;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    internal class ThreadParams
    {
        public byte type { get; set; }
        public IntPtr devHandle { get; set; }
        public IntPtr chnHandle { get; set; }
        public int  chnNum{ get; set; }
    }
}
