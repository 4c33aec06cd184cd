/*
 * Provides logging entry points that each return true without recording anything, so error
 * messages passed in by the field manager produce no output through this class.
 */
namespace pelmeNex
{
    public class NetworkProtocolLog
    {
        /// <summary>
        /// 写日志
        /// </summary>
        public bool WriteInfor(string infor)
        {
            return true;
        }

        /// <summary>
        /// 写调试日志
        /// </summary>
        public bool WriteDebug(string infor)
        {
            return true;
        }
        /// <summary>
        /// 写错误日志
        /// </summary>
        public bool WriteError(string infor)
        {
            return true;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public bool WriteLog(LOGTYPE logType, string infor)
        {
            return true;
        }

    }

}
