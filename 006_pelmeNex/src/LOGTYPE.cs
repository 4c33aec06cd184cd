/*
 * Ranks log severity from EMERG at 0 to DEBUG at 7, as syslog does, plus VERBOSE at 8.
 */
namespace pelmeNex
{
    public enum LOGTYPE
    {
        EMERG = 0,
        ALERT = 1,
        CRIT = 2,
        ERR = 3,
        WARNING = 4,
        NOTICE = 5,
        INFO = 6,
        DEBUG = 7,
        VERBOSE = 8
    }
}
