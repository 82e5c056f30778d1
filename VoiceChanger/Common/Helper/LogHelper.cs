/*
 * Writes timestamped lines to one text file per day under the user's local application data
 * folder. The static constructor runs once, before the first log call, to create the folder and
 * delete files older than the retention limit. Info, Warning, Error and Debug pass a level and
 * message to WriteLog. WriteLog appends under a lock and drops any I/O error.
 */
namespace VoiceChanger.Common.Helper
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// 日志记录帮助类（支持错误级别和详细异常信息）
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Orders appends from threads of this process only; other processes writing the same file
        /// are outside it.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static readonly string _logDirectory;
        /// <summary>
        /// With 30 days, a file created 31 days ago is deleted on the next start, and one created
        /// 29 days ago is kept.
        /// </summary>
        private static readonly int _maxLogDays = 30;

        /// <summary>
        /// An exception from CreateDirectory is not caught here, and after a throwing static
        /// constructor every later use of LogHelper fails with TypeInitializationException.
        /// </summary>
        static LogHelper()
        {
            _logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "VoiceChanger",
                "Logs");

            if (!Directory.Exists(_logDirectory))
            {
                Directory.CreateDirectory(_logDirectory);
            }

            // Cleanup runs only here, so files that age past the limit during a long run stay
            // until the next process start.
            CleanOldLogs();
        }

        /// <summary>
        /// 记录信息日志
        /// </summary>
        /// <param name="message">日志消息</param>
        public static void Info(string message)
        {
            WriteLog("INFO", message);
        }

        /// <summary>
        /// 记录警告日志
        /// </summary>
        /// <param name="message">日志消息</param>
        public static void Warning(string message)
        {
            WriteLog("WARN", message);
        }

        /// <summary>
        /// 记录错误日志（包含异常详情）
        /// </summary>
        /// <param name="message">基础错误信息</param>
        /// <param name="ex">异常对象（可选）</param>
        public static void Error(string message, Exception ex = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(message);

            // 拼接异常详情（如果有）
            if (ex != null)
            {
                sb.AppendLine();
                sb.Append($"Exception: {ex.GetType().Name}");
                sb.AppendLine();
                sb.Append($"Message: {ex.Message}");
                sb.AppendLine();
                sb.Append($"StackTrace: {ex.StackTrace}");

                // 处理内部异常
                if (ex.InnerException != null)
                {
                    sb.AppendLine();
                    // Only the inner exception's message is written, without its type or stack
                    // trace, and deeper nested exceptions are not followed.
                    sb.Append($"InnerException: {ex.InnerException.Message}");
                }
            }

            WriteLog("ERROR", sb.ToString());
        }

        /// <summary>
        /// 记录调试日志（仅DEBUG模式）
        /// </summary>
        /// <param name="message">日志消息</param>
        [Conditional("DEBUG")]
        public static void Debug(string message)
        {
            // Conditional(DEBUG) removes calls from callers built without the DEBUG symbol, so
            // their message arguments are not evaluated either.
            WriteLog("DEBUG", message);
        }

        /// <summary>
        /// 内部日志写入方法
        /// </summary>
        private static void WriteLog(string level, string message)
        {
            try
            {
                // One file per calendar day; AppendAllText creates a missing file, so the first
                // write of a new day starts the next one.
                string logPath = Path.Combine(_logDirectory, $"log_{DateTime.Now:yyyyMMdd}.txt");
                string logContent = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}{Environment.NewLine}";

                lock (_lockObj)
                {
                    File.AppendAllText(logPath, logContent);
                }
            }
            catch
            {
                // 日志记录失败不影响主流程，静默捕获异常
            }
        }

        /// <summary>
        /// 清理旧日志（默认保留30天）
        /// </summary>
        private static void CleanOldLogs()
        {
            try
            {
                DateTime deadline = DateTime.Now.AddDays(-_maxLogDays);
                string[] logFiles = Directory.GetFiles(_logDirectory, "log_*.txt");

                foreach (string file in logFiles)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // File age is judged by CreationTime, not the date in the name, so a copied
                    // file counts from when it was created on this disk.
                    if (fileInfo.CreationTime < deadline)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // 文件占用/权限问题时跳过单个文件
                        }
                    }
                }
            }
            catch
            {
                // 清理日志失败不影响主流程
            }
        }

        /// <summary>
        /// 获取日志目录路径（用于测试或调试）
        /// </summary>
        public static string GetLogDirectory()
        {
            return _logDirectory;
        }
    }
}
