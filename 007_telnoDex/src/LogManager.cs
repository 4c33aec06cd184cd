/*
 * Buffers log lines in memory and writes them to timestamped text files on a background thread.
 * OnInit must run first to create the two queues; otherwise WriteLog returns false. OnLoadProject
 * then picks the folder, trims old files, opens the writer and starts the thread. WriteLog formats
 * each line and enqueues it, adding EMERG through ERR lines to a second queue. Every 200 ms the
 * thread drains both queues under mWriterLock, so the thread never writes while OnLoadProject is
 * swapping writers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading;
using sriModernUI;

namespace telnoDex
{
    //日志类型
    public enum LOGTYPE
    {
        EMERG,      //紧急

        ALERT,      //报警

        CRIT,       //严重

        ERR,        //错误

        WARNING,    //警告
        
        NOTICE,     //通知
        
        INFO,       //信息

        DEBUG,      //调试

        VERBOSE,    //详细
    }

    public class LogManager
    {
        protected Guid mGuid;
        protected LOGTYPE mLogType;     //日志类型
        /// <summary>
        /// Every accepted line waits here until the background thread drains it to mStreamWriter.
        /// </summary>
        protected ConcurrentQueue<string> mSystemLog;
        protected StreamWriter mStreamWriter;
        /// <summary>
        /// Holds copies of only the EMERG, ALERT, CRIT and ERR lines, bound for the Error
        /// subfolder.
        /// </summary>
        protected ConcurrentQueue<string> mSystemLogError;
        protected StreamWriter mStreamErrorWriter;
        protected string mLogPath;
        protected string mLogFileName;
        protected int mMaxFileCoun;
        private LanguageManager mLanguageManager = null;
        /// <summary>
        /// Guards both writers, so draining and replacing a writer never overlap.
        /// </summary>
        private readonly object mWriterLock = new object();
        private Thread mLogThread = null;

        /// <summary>
        /// Indexed by the LOGTYPE value, so the entries must stay in enum order.
        /// </summary>
        protected String[] mLogTypeStr = new String[] { "紧急", "报警", "严重", "错误", "警告", "通知", "信息", "调试", "详细" };

        public Boolean OnInit()
        {
            mGuid = System.Guid.NewGuid();

            // With DEBUG as the limit, only VERBOSE lines are filtered out.
            mLogType = LOGTYPE.DEBUG;

            OnInitLanguage();

            mSystemLog = new ConcurrentQueue<string>();

            mSystemLogError = new ConcurrentQueue<string>();

            return true;
        }
        public static string GetSystemPath()
        {
            Assembly exeAssembly = Assembly.GetEntryAssembly();
            // Returns an empty string when no managed entry assembly exists; otherwise Location is
            // the full file path of the executable, not its folder.
            if (exeAssembly == null)
                return "";
            return exeAssembly.Location;
        }
        public void OnInitLanguage()
        {
            mLanguageManager = sriModernUI.Presentation.AppearanceManager.Current.GetLanguageManager();
            // Each call adds another handler, so repeated calls refresh the labels more than once
            // per language change.
            mLanguageManager.OnChangeLanguage += new LanguageManager.ChangeLanguageDelegate(this.OnChangeLanguage);
            this.OnSetMenuLanguage();
        }
        public Boolean OnChangeLanguage(SYSTEM_LANGUAGE language)
        {
            this.OnSetMenuLanguage();
            return true;
        }
        public Boolean OnSetMenuLanguage()
        {
            if (mLanguageManager == null)
                return false;

            // Only ZH_CN selects the Chinese labels; every other language gets the English ones.
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.ZH_CN)
            {
                mLogTypeStr[(int)LOGTYPE.EMERG] = "紧急";
                mLogTypeStr[(int)LOGTYPE.ALERT] = "报警";
                mLogTypeStr[(int)LOGTYPE.CRIT] = "严重";
                mLogTypeStr[(int)LOGTYPE.ERR] = "错误";
                mLogTypeStr[(int)LOGTYPE.WARNING] = "警告";
                mLogTypeStr[(int)LOGTYPE.NOTICE] = "通知";
                mLogTypeStr[(int)LOGTYPE.INFO] = "信息";
                mLogTypeStr[(int)LOGTYPE.DEBUG] = "调试";
                mLogTypeStr[(int)LOGTYPE.VERBOSE] = "详细";
            }
            else
            {
                mLogTypeStr[(int)LOGTYPE.EMERG] = "EMERG";        //紧急
                mLogTypeStr[(int)LOGTYPE.ALERT] = "ALERT";        //报警
                mLogTypeStr[(int)LOGTYPE.CRIT] = "CRIT";         //严重
                mLogTypeStr[(int)LOGTYPE.ERR] = "ERR";          //错误
                mLogTypeStr[(int)LOGTYPE.WARNING] = "WARNING";      //警告
                mLogTypeStr[(int)LOGTYPE.NOTICE] = "NOTICE";       //通知
                mLogTypeStr[(int)LOGTYPE.INFO] = "INFO";         //信息
                mLogTypeStr[(int)LOGTYPE.DEBUG] = "DEBUG";        //调试
                mLogTypeStr[(int)LOGTYPE.VERBOSE] = "VERBOSE";      //详细
            }

            return true;
        }
        public Boolean OnLoadProject(String projectName, Boolean isTest = false)
        {
            String exeSystemPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            String path = "";
            // Test projects log under TestManager\<project>\Log; everything else shares one Log
            // folder under the application base.
            if (isTest)
            {
                path = exeSystemPath + "TestManager\\" + projectName + "\\Log\\";
            }
            else
            {
                path = exeSystemPath + "\\Log\\";
            }
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            //设置日志存储基路径
            mLogPath = path + "\\";
            //设置日志存储最大数量
            mMaxFileCoun = 50;
            //删除过期日志文件
            RemoveOldFiles();
            //创建保存日志文件名称
            mLogFileName = DateTime.Now.ToString("yyyyMMdd HHmmss fff") + ".txt";
            //创建系统错误日志文件夹
            if (!Directory.Exists(path + "\\Error\\"))
            {
                Directory.CreateDirectory(path + "\\Error\\");
            }
            lock (mWriterLock)
            {
                if (mStreamWriter != null)
                {
                    mStreamWriter.Close();
                }
                // The error writer is nulled rather than reopened. ReadLogError then creates it
                // lazily under the new file name, only once an error line arrives.
                if (mStreamErrorWriter != null)
                {
                    mStreamErrorWriter.Close();
                    mStreamErrorWriter = null;
                }
                // 新建StreamWriter文件流，防止第一次打开日志为空
                mStreamWriter = new StreamWriter(mLogPath + mLogFileName, false, Encoding.UTF8);
            }

            // 异步线程处理日志
            if (mLogThread == null)
            {
                mLogThread = new Thread(OnThreadFunction);
                // A background thread does not keep the process alive on exit, so lines still
                // queued may never reach the file.
                mLogThread.IsBackground = true;
                mLogThread.Start();
            }

            return true;
        }

        /// <summary>
        /// 异步处理日志线程
        /// </summary>
        private void OnThreadFunction()
        {
            while (true)
            {
                // Holding the lock across both drains stops OnLoadProject from closing a writer
                // mid-write.
                lock (mWriterLock)
                {
                    //获取日志信息，并写入文件写入器
                    ReadLog();
                    //获取错误日志信息，并写入指定文件
                    ReadLogError();
                }
                Thread.Sleep(200);
            }
        }
        public String GetLogPath()
        {
            if (mLogPath == null)
            {
                return "";
            }

            return mLogPath;
        }
        public String GetLogErrorPath()
        {
            // mLogPath already ends with a separator, so only the subfolder name is appended.
            return mLogPath + "Error\\";
        }
        /// <summary>
        /// 消息日志
        /// </summary>
        /// <param name="infor">日志内容</param>
        /// <returns>true:成功，false：失败</returns>
        public Boolean WriteInfor(String infor)
        {
            return WriteLog(LOGTYPE.INFO, infor);
        }
        /// <summary>
        /// 写入调试日志
        /// </summary>
        /// <param name="infor">日志内容</param>
        /// <returns>true:成功，false：失败</returns>
        public Boolean WriteDebug(String infor)
        {
            return WriteLog(LOGTYPE.DEBUG, infor);
        }
        /// <summary>
        /// 写入异常日志
        /// </summary>
        /// <param name="infor">日志内容</param>
        /// <returns>true:成功，false：失败</returns>
        public Boolean WriteError(String infor)
        {
            //错误日志
            return WriteLog(LOGTYPE.ERR, infor);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="infor">日志内容</param>
        /// <returns>true:成功，false：失败</returns>
        public Boolean WriteLog(LOGTYPE logType, String infor)
        {
            // Filters by severity. With mLogType DEBUG (7), VERBOSE (8) returns false and INFO (6)
            // passes.
            if (logType > mLogType)
            {
                return false;
            }
            if (mSystemLog == null)
            {
                return false;
            }
            // Produces lines such as "[INFO][yyyy.MM.dd HH:mm:ss.fff]text", with the label in the
            // current language.
            String strInfor = "[" + mLogTypeStr[(int)logType] + "][" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff") + "]" + infor;
            //压入日志队列
            mSystemLog.Enqueue(strInfor);
            //压入错误日志队列
            if (logType <= LOGTYPE.ERR && mSystemLogError != null)
            {
                mSystemLogError.Enqueue(strInfor);
            }
            // True only means the line was queued; the file write happens later on the thread.
            return true;
        }
        /// <summary>
        /// Drains every queued error line and returns them. The thread ignores the return value and
        /// only uses the file writes.
        /// </summary>
        public String[] ReadLogError()
        {
            List<String> listResult = new List<string>();

            while (true)
            {
                String strLine = null;
                if (mSystemLogError == null)
                {
                    break;
                }
                if (!mSystemLogError.TryDequeue(out strLine))
                {
                    break;
                }
                listResult.Add(strLine);
                // The error file is opened only when the first error line arrives, so a session
                // without errors leaves no error file.
                if (mStreamErrorWriter == null)
                {
                    //创建系统错误日志文件流
                    mStreamErrorWriter = new StreamWriter(mLogPath + "\\Error\\" + mLogFileName, false, Encoding.UTF8);
                }
                if (mStreamErrorWriter != null)
                {
                    mStreamErrorWriter.WriteLine(strLine);
                }
            }
            // One flush per drain keeps the file current roughly every 200 ms.
            if (mStreamErrorWriter != null)
            {
                mStreamErrorWriter.Flush();
            }
            return listResult.ToArray();
        }
        /// <summary>
        /// 读取日志内容
        /// </summary>
        /// <returns>日志内容</returns>
        public String[] ReadLog()
        {
            List<String> listResult = new List<string>();

            while (true)
            {
                String strLine = null;
                if (mSystemLog == null)
                {
                    break;
                }
                if (!mSystemLog.TryDequeue(out strLine))
                {
                    break;
                }
                listResult.Add(strLine);
                // Before OnLoadProject opens a writer, drained lines reach only the returned array
                // and never a file.
                if (mStreamWriter != null)
                {
                    mStreamWriter.WriteLine(strLine);
                }
            }
            if (mStreamWriter != null)
            {
                mStreamWriter.Flush();
            }
            return listResult.ToArray();
        }
        /// <summary>
        /// 删除旧的日志文件
        /// </summary>
        /// <returns>true：成功，false：失败</returns>
        public Boolean RemoveOldFiles()
        {
            try
            {
                if (mLogPath == null)
                {
                    return false;
                }
                String[] sysLogPath = Directory.GetFiles(mLogPath);
                if (sysLogPath != null)
                {
                    // Trims down to one below the cap to make room for the new file. With 53 files
                    // and a cap of 50, it deletes 53 - 50 + 1 = 4, leaving 49.
                    if (sysLogPath.Length >= this.mMaxFileCoun)
                    {
                        Int32 deleteCount = sysLogPath.Length - this.mMaxFileCoun + 1;
                        for (Int32 index = 0; index < deleteCount; index++)
                        {
                            // Deletes the first entries in the order Directory.GetFiles returns
                            // them.
                            File.Delete(sysLogPath[index]);
                        }
                    }
                }
                sysLogPath = Directory.GetFiles(mLogPath + "\\Error\\");
                if (sysLogPath != null)
                {
                    for (Int32 index = 0; index < sysLogPath.Length; index++)
                    {
                        FileInfo fileInfo = new FileInfo(sysLogPath[index]);
                        // Error files of 10 bytes or less are removed before the count check, so
                        // near-empty files don't use up the cap.
                        if(fileInfo.Length <= 10)
                        {
                            File.Delete(sysLogPath[index]);
                        }
                    }
                }
                // Lists the folder again so the cap check counts only the files that remain.
                sysLogPath = Directory.GetFiles(mLogPath + "\\Error\\");
                if (sysLogPath != null)
                {
                    if (sysLogPath.Length >= this.mMaxFileCoun)
                    {
                        Int32 deleteCount = sysLogPath.Length - this.mMaxFileCoun + 1;
                        for (Int32 index = 0; index < deleteCount; index++)
                        {
                            File.Delete(sysLogPath[index]);
                        }
                    }
                }
            }
            catch
            {
                // Any failure returns false; files deleted before the failure stay deleted.
                return false;
            }
            return true;
        }
    }  
}
