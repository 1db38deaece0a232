/*
 * Collects timestamped install steps in memory and sends them as one JSON body whenever a step is
 * marked as the end. The sends run in the background, and WaitPostEnd must run before exit. One
 * lock on steps guards the sender info, the step list and the task list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// ログの送り主
    /// </summary>
    public class LogDataInfo
    {
        public string Id { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
        public LogType Type { get; set; }
    }

    /// <summary>
    /// 手順を溜め、endFlag の手順でそれまでの手順をまとめてログサーバーへ送る
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Shared sender info, read when each body is built.
        /// </summary>
        private static readonly LogDataInfo logDataInfo = new LogDataInfo();
        private static readonly List<string> steps = new List<string>();
        private static readonly List<Task> postTasks = new List<Task>();

        /// <summary>
        /// ログの種類と、送り主をライセンス確認で保存したアカウント(CPUInfo)にする
        /// </summary>
        public static void InitUserInfo(LogType logType)
        {
            CPUInfo.Load(out _, out _, out var mail, out _, out var password);
            // Locked with the steps, so a body built at the same moment sees either the old sender
            // or the new one, never a mix.
            lock (steps)
            {
                logDataInfo.Type = logType;
                logDataInfo.Id = mail;
                logDataInfo.Pass = password;
            }
        }

        /// <summary>
        /// ログインした利用者(InitUserInfo、新規インストールではライセンス確認で設定)
        /// </summary>
        public static LogDataInfo GetLogDataInfo()
        {
            // Returns the live object, so changes made through it affect every later post.
            return logDataInfo;
        }

        public static void InstallStep(string message, bool endFlag = false)
        {
            lock (steps)
            {
                // Each step is stamped with local time in 24-hour form.
                var line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + message;
                steps.Add(line);
                if (endFlag == false)
                {
                    return;
                }
                // The body is built and the list cleared under the same lock, so each step belongs
                // to exactly one body.
                var postData = Json.MakeLogPostData(logDataInfo, steps);
                steps.Clear();
                // The post runs on the thread pool, so the install does not wait on the log
                // server.
                postTasks.Add(Task.Run(() => Post(postData)));
            }
        }

        private static void Post(string postData)
        {
            try
            {
                using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
                {
                    web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    _ = web.UploadString(Config.ServerApi(WebAPI.Log), postData);
                }
            }
            catch (System.Net.WebException)
            {
                // 送れなくてもインストールは続ける
            }
        }

        /// <summary>
        /// 送信中のログを待つ
        /// </summary>
        public static void WaitPostEnd()
        {
            Task[] tasks;
            lock (steps)
            {
                // A snapshot is taken so the wait runs outside the lock and new steps are not
                // blocked meanwhile.
                tasks = postTasks.ToArray();
                postTasks.Clear();
            }
            Task.WaitAll(tasks);
        }
    }
}
