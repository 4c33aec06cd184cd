/*
 * Log sink for the protocol classes; every write method accepts its text and returns true without
 * recording anything.
 */
namespace lanraDor
{
    public class NetworkProtocolLog
    {
        public bool WriteInfor(string infor)
        {
            return true;
        }
        public bool WriteDebug(string infor)
        {
            return true;
        }
        public bool WriteError(string infor)
        {
            return true;
        }
        public bool WriteLog(LOGTYPE logType, string infor)
        {
            return true;
        }
    }
}
