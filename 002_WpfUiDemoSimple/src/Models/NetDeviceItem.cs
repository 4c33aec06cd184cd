/*
 * Plain record of a networked device's IP address and two identifiers.
 */
namespace Wpf.Ui.Demo.Simple.Models
{
    public class NetDeviceItem
    {
        public string IpAddr { get; set; }
        public string DaqMid { get; set; }
        public string DaqSID { get; set; }
    }
}
