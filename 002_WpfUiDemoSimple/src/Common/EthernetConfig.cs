/*
 * Settable Ethernet link settings: a type string, local and target addresses, and integer ports.
 */
namespace Wpf.Ui.Demo.Simple.Common
{
    public class EthernetConfig
    {
        public string ethernetType { get; set; }
        public string LocalAddr { get; set; }
        public int LocalPort { get; set; }
        public string TargetAddr { get; set; }
        public int TargetPort { get; set; }
    }
}
