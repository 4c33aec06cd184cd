/*
 * Lifecycle states for a module and the communication transport kinds it can use.
 */
namespace renroNo;

public enum MODULESTATE {
    NULL,
    INIT,
    RUN,
    PAUSE,
    STOP,
    CLEAR,
    ERROR,
}

public enum COMMTYPE {
    NULL,
    COMM,
    TCPClient,
    TCPServer,
    UDPClient,
    UDPServer
}
