/*
 * Plain settable string holders for two CAN setups. CanConfig carries a can type and a single baud
 * rate, and CanFDConfig carries separate nominal and data baud rates. Both carry a send frame ID
 * and three receive frame IDs.
 */
namespace Wpf.Ui.Demo.Simple.Common
{
    public class CanConfig
    {
        public string canType { get; set; }
        public string Protocol { get; set; }
        public string CanBaudRate { get; set; }
        public string SendframeID { get; set; }
        public string FxFyframeID { get; set; }
        public string FzMxframeID { get; set; }
        public string MyMzframeID { get; set; }
    }

    public class CanFDConfig
    {
        public string Protocol { get; set; }
        public string NominalBaudRate { get; set; }
        public string DataBaudRate { get; set; }
        public string SendframeID { get; set; }
        public string FxFyframeID { get; set; }
        public string FzMxframeID { get; set; }
        public string MyMzframeID { get; set; }
    }
}
