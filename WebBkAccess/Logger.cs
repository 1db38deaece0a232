/*
 * Appends timestamped, level-tagged lines to a log file. There is one Logger per path, kept in a
 * static dictionary. GetInstance and every write lock the same static object, so lines from any
 * instance or thread never interleave. Each write opens the file, appends one UTF-8 line and
 * closes it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WebBkAccess
{
    /// <summary>
    /// ログファイルへ日時とレベル付きで1行ずつ書き出す。ファイルパスごとに一つのインスタンスを使う。
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// The key is the path string exactly as given, so two spellings of the same file give
        /// separate instances; their writes still take the shared lock.
        /// </summary>
        private static readonly Dictionary<string, Logger> instances = new Dictionary<string, Logger>();
        private static readonly object sync = new object();

        private readonly string path;

        private Logger(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// <paramref name="console"/> は呼び出し元（Common.GetLogger）が常に false で渡す：ファイルにだけ書く。
        /// </summary>
        public static Logger GetInstance(string path, bool console)
        {
            lock (sync)
            {
                Logger logger;
                // An instance is created on the first request for a path and reused for all later
                // requests.
                if (!instances.TryGetValue(path, out logger))
                {
                    logger = new Logger(path);
                    instances[path] = logger;
                }
                return logger;
            }
        }

        public void Trace(string format, params object[] args)
        {
            Write("TRACE", format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Write("WARN", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public void Error(Exception exception)
        {
            // Passing no arguments keeps braces in the exception text from being read as format
            // placeholders.
            Write("ERROR", exception.ToString(), new object[0]);
        }

        private void Write(string level, string format, object[] args)
        {
            // 引数がない場合はそのまま書く（例外メッセージ等の { } を書式として解釈しない）
            string message = args.Length == 0 ? format : string.Format(format, args);
            // Each line starts with a timestamp to the millisecond, followed by the level in
            // brackets, as in "[WARN] message".
            string line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            // A single lock covers all paths, so writes to different files also wait for each
            // other.
            lock (sync)
            {
                try
                {
                    File.AppendAllText(path, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // 書き込めないログの行は捨てる（ジョブは止めない）
                }
            }
        }
    }
}
