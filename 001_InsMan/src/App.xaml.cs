using InsMan.Cmn;

namespace InsMan
{
    /// <summary>
    /// インストーラーの起動。キーは "/キー 値"(CommandKey):
    /// /UninstallProductId N でアンインストール(0 ならすべての製品)、
    /// /UpdatePath フォルダ /UpdateProcessId P で自動アップデート(P の終了を待つ)、キーなしで新規インストール
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            var commandLine = Config.ParseCommandLine(System.Enum.GetNames(typeof(CommandKey)), e.Args);
            Shutdown(Start(commandLine) ? (int)ExitCode.Non : (int)ExitCode.Error);
        }

        private static bool Start(System.Collections.Generic.Dictionary<string, string> commandLine)
        {
            if (int.TryParse(commandLine[nameof(CommandKey.UninstallProductId)], out var uninstallProductId))
            {
                if ((ProductShape)uninstallProductId == ProductShape.Non)
                {
                    Flow.Uninstaller.AllUninstall();
                    return true;
                }
                return Flow.Uninstaller.Uninstall();
            }

            var updateDir = commandLine[nameof(CommandKey.UpdatePath)];
            if (int.TryParse(commandLine[nameof(CommandKey.UpdateProcessId)], out var updateProcessId) == false)
            {
                updateDir = string.Empty;
            }
            Log.InitUserInfo(string.IsNullOrEmpty(updateDir) ? LogType.Install : LogType.AutoUpdate);

            if (Flow.Installer.ServerMaintenanceCheck())
            {
                return false;
            }
            return Flow.Installer.Install(EmbeddedData.Load(), updateDir, updateProcessId);
        }
    }
}
