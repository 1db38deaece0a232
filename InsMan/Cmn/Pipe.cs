/*
 * The sender opens a one-client outbound pipe named after its own process id and writes the list
 * as UTF-8 JSON. The receiver must be given that id to connect to the same name. Both sides wait
 * up to one minute, and closing the sender's pipe marks the end of the data.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;

namespace InsMan.Cmn
{
    /// <summary>
    /// アップデートする製品の一覧の受け渡し。起動した側(GarraTia)が自分のプロセスIDの名前のパイプで送り、
    /// 起動されたインストーラーの Update ページがそのプロセスIDで受け取る
    /// </summary>
    public static class Pipe
    {
        /// <summary>
        /// 相手の接続を待つ時間(ユーザーアカウント制御の確認の間も待つ)
        /// </summary>
        private const int ConnectTimeout = 60000;

        private static string PipeName(int processId)
        {
            // For example, process id 1234 gives "InsMan.UpdateInfo.1234".
            return "InsMan.UpdateInfo." + processId;
        }

        public static bool PostUpdateInfo(List<InstallProduct> updateInfoList)
        {
            try
            {
                // Only one instance is allowed, so a second server with the same name fails with
                // an IOException, which is caught below.
                using (var pipe = new NamedPipeServerStream(PipeName(System.Diagnostics.Process.GetCurrentProcess().Id), PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // Waits for the client with a timeout rather than blocking without limit.
                    if (pipe.WaitForConnectionAsync().Wait(ConnectTimeout) == false)
                    {
                        Log.InstallStep("アップデート情報の送り先が接続しない");
                        return false;
                    }
                    var data = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(updateInfoList));
                    pipe.Write(data, 0, data.Length);
                    // Disposing the pipe after writing ends the stream, which lets the reader's
                    // ReadToEnd return.
                    pipe.Flush();
                }
                return true;
            }
            catch (IOException e)
            {
                Log.InstallStep("アップデート情報の送信失敗：" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// processId のプロセスが送る一覧。受け取れなければ null
        /// </summary>
        public static List<InstallProduct> ReceiveUpdateInfo(int processId)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName(processId), PipeDirection.In))
                {
                    // Throws TimeoutException if no server with that name appears within the
                    // limit.
                    pipe.Connect(ConnectTimeout);
                    using (var reader = new StreamReader(pipe, System.Text.Encoding.UTF8))
                    {
                        // Unreadable JSON also gives null.
                        return Json.ToInstallProductList(reader.ReadToEnd());
                    }
                }
            }
            catch (System.Exception e) when (e is System.TimeoutException || e is IOException)
            {
                Log.InstallStep("アップデート情報の受信失敗：" + e.Message);
                return null;
            }
        }
    }
}
