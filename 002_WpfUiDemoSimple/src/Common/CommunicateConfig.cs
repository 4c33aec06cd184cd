/*
 * Groups one communication setup: IsExecute, the chosen CommunicateType, a protocol string, the
 * EhercatWorkCard string, and settings objects for serial, Ethernet, CAN and CAN FD. The
 * constructor sets IsExecute false and creates all four settings objects, so none of them starts
 * out null.
 */
namespace Wpf.Ui.Demo.Simple.Common
{
    public class CommunicateConfig
    {
        public bool IsExecute { get; set;}

        public CommunicateType communicateType { get; set;}

        public string serialPortEthernetProtocol { get; set;}//串口以太网协议类型

        public SerialPortConfig serialPortConfig { get; set;}

        public EthernetConfig ethernetConfig { get; set;}

        public string EhercatWorkCard { get; set;}//ehercat工卡号

        public CanConfig canConfig { get; set;}

        public CanFDConfig canFDConfig { get; set;}

        public CommunicateConfig()
        {
            IsExecute = false;
            serialPortConfig = new SerialPortConfig();
            ethernetConfig = new EthernetConfig();
            canConfig = new CanConfig();
            canFDConfig = new CanFDConfig();

        }


    }
}
