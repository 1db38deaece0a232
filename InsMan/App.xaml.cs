/*
 * Reads the command line and picks one of three flows in a fixed order: uninstall, then an update
 * driven by a running program, then install or automatic update. The chosen flow's success becomes
 * the process exit code.
 */
using InsMan.Cmn;

namespace InsMan
{
    /// <summary>
    /// インストーラーの起動。キーは "/キー 値"(CommandKey):
    /// /UninstallProductId N でアンインストール(0 ならすべての製品)、
    /// /UpdatePath フォルダ /UpdateProcessId P で自動アップデート(P の終了を待つ)、
    /// /UpdateProductId N /UpdateProcessId P(古い形は /ProductId N /OldVer_WithUpdateMode P)で P が送る製品の更新、キーなしで新規インストール
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // Parses only the CommandKey names. Start indexes every one of them directly, so the
            // dictionary must hold each key even when it was not passed.
            var commandLine = Config.ParseCommandLine(System.Enum.GetNames(typeof(CommandKey)), e.Args);
            Shutdown(Start(commandLine) ? (int)ExitCode.Non : (int)ExitCode.Error);
        }

        private static bool Start(System.Collections.Generic.Dictionary<string, string> commandLine)
        {
            // Uninstall wins over every other key whenever its value is a number; a value that
            // casts to ProductShape.Non removes all products.
            if (int.TryParse(commandLine[nameof(CommandKey.UninstallProductId)], out var uninstallProductId))
            {
                if ((ProductShape)uninstallProductId == ProductShape.Non)
                {
                    Flow.Uninstaller.AllUninstall();
                    return true;
                }
                return Flow.Uninstaller.Uninstall();
            }

            // The new key pair is tried first, and the old pair is tried if either new value is
            // not numeric. Both values of a pair must parse for the update flow to run.
            if ((int.TryParse(commandLine[nameof(CommandKey.UpdateProductId)], out var productId) && int.TryParse(commandLine[nameof(CommandKey.UpdateProcessId)], out var processId))
                || (int.TryParse(commandLine[nameof(CommandKey.ProductId)], out productId) && int.TryParse(commandLine[nameof(CommandKey.OldVer_WithUpdateMode)], out processId)))
            {
                Log.InitUserInfo(LogType.Update);
                Log.InstallStep($"{Config.GetProductName((ProductShape)productId)}起動時の差分更新の開始：インストーラー本体のバージョン：{Config.GetInstallerVer()}");
                var updateResult = Install.ShowPage(new InsPage.Update { UpdateProductShape = (ProductShape)productId, UpdateModuleProcessId = processId }, 480, 600);
                // Waits for the background log posts, so the process does not end before they are
                // sent.
                Log.WaitPostEnd();
                return updateResult;
            }

            var updateDir = commandLine[nameof(CommandKey.UpdatePath)];
            // An update folder without a numeric process id falls back to a plain install with an
            // empty folder and the Install log type.
            if (int.TryParse(commandLine[nameof(CommandKey.UpdateProcessId)], out var updateProcessId) == false)
            {
                updateDir = string.Empty;
            }
            Log.InitUserInfo(string.IsNullOrEmpty(updateDir) ? LogType.Install : LogType.AutoUpdate);

            // A server maintenance in progress ends the run with the error exit code before
            // anything is installed.
            if (Flow.Installer.ServerMaintenanceCheck())
            {
                return false;
            }
            return Flow.Installer.Install(EmbeddedData.Load(), updateDir, updateProcessId);
        }
    }
}
