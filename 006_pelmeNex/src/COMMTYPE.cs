/*
 * Lists communication channel kinds: NULL, COMM, and TCP and UDP client and server roles.
 */
namespace pelmeNex
{
    public enum COMMTYPE
    {
        NULL = 0,
        COMM = 1,
        TCPClient = 2,
        TCPServer = 3,
        UDPClient = 4,
        UDPServer = 5,
    }
}
