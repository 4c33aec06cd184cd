/*
 * Serial port settings kept as strings: port name, baud rate, ParityBit, DB and SB.
 */
namespace Wpf.Ui.Demo.Simple.Common
{
    public class SerialPortConfig
    {
        public string PortName { get; set; }
        public string BaudRate { get; set; }
        public string ParityBit { get; set; }
        public string DB { get; set; }
        public string SB { get; set; }
    }
}
