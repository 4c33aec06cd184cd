namespace Wpf.Ui.Demo.Simple.Enums
{
    /// <summary>
    /// Values of the Home page's link selection (SelectCommunicate): 0 serial, 1 Ethernet, 2 EtherCAT,
    /// 3 CAN, 4 CAN-FD. The serial link is the one whose auto-save folder is named after the COM port.
    /// </summary>
    public enum NETWORK_TYPE
    {
        UDP = 0,
        TCP = 1,
        CAN = 3,
        CANFD = 4,
    }
}
