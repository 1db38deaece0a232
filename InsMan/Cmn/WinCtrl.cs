/*
 * Creates and removes the all-users Start menu and desktop shortcuts as plain-text .url files,
 * writes and deletes the product's entry under the machine-wide Uninstall registry key, reads the
 * Windows build number, and reports whether Shift or Ctrl is held. The two path helpers return an
 * empty string when the special folder is unavailable, and every shortcut operation treats that
 * empty path as "do nothing". Removing a desktop shortcut compares its URL line with the format
 * WriteShortcut writes, so registration and removal must be given the same exefile.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace InsMan.Cmn
{
    /// <summary>
    /// ショートカット、アンインストール情報、キー入力。ショートカットはインターネットショートカット(.url)で作り、
    /// フォルダのない環境(GetFolderPath が空)では作らない
    /// </summary>
    public static class WinCtrl
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; the product's subkey name is appended directly, so the
        /// trailing backslash is required.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private static string StartMenuPath(string folderName, string name)
        {
            var programs = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
            // Path.Combine skips an empty segment, so folderName "" gives Programs\name.url, while
            // "App" and "Tool" give Programs\App\Tool.url.
            return programs == string.Empty ? string.Empty : Path.Combine(programs, folderName, name + ".url");
        }

        private static string DesktopPath(string name)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            return desktop == string.Empty ? string.Empty : Path.Combine(desktop, name + ".url");
        }

        /// <param name="iconFile">空ならexeのアイコン</param>
        private static void WriteShortcut(string shortcutPath, string exefile, string iconFile, int iconIndex)
        {
            // An empty path means the special folder does not exist on this machine, so no
            // shortcut is made.
            if (shortcutPath == string.Empty)
            {
                return;
            }
            // Creates the product's Start menu folder on first registration and has no effect when
            // it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath));
            System.IO.File.WriteAllLines(shortcutPath, new[]
            {
                "[InternetShortcut]",
                "URL=" + new Uri(exefile).AbsoluteUri,
                "IconFile=" + (iconFile == string.Empty ? exefile : iconFile),
                "IconIndex=" + iconIndex,
            });
        }

        /// <summary>
        /// スタートメニューに登録。folderName が空なら直下
        /// </summary>
        public static void RegStartMenu(string folderName, string name, string exefile, string iconFile)
        {
            WriteShortcut(StartMenuPath(folderName, name), exefile, iconFile, 0);
        }

        public static void UnRegStartMenu(string folderName, string name)
        {
            var shortcutPath = StartMenuPath(folderName, name);
            if (shortcutPath == string.Empty)
            {
                return;
            }
            if (System.IO.File.Exists(shortcutPath))
            {
                System.IO.File.Delete(shortcutPath);
            }
            // 製品のフォルダは空になったら消す
            var folder = Path.GetDirectoryName(shortcutPath);
            // The folderName check keeps the shared Programs folder from being deleted when the
            // shortcut sat directly in it, and the emptiness check leaves alone any folder that
            // still holds other entries.
            if (folderName != string.Empty && Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        public static void RegDesktopShortcut(string exefile, string name, string iconFile, int iconIndex)
        {
            WriteShortcut(DesktopPath(name), exefile, iconFile, iconIndex);
        }

        /// <summary>
        /// exefile を指すデスクトップのショートカットを消す
        /// </summary>
        public static void UnRegDesktopShortcut(string exefile, string name)
        {
            var shortcutPath = DesktopPath(name);
            // Deletes only when the file holds exactly the URL line WriteShortcut would write for
            // this exefile, so a same-named shortcut pointing elsewhere is kept; an empty path
            // fails File.Exists and nothing happens.
            if (System.IO.File.Exists(shortcutPath) && Array.IndexOf(System.IO.File.ReadAllLines(shortcutPath), "URL=" + new Uri(exefile).AbsoluteUri) >= 0)
            {
                System.IO.File.Delete(shortcutPath);
            }
        }

        /// <summary>
        /// 「プログラムと機能」に登録。アンインストールはこのインストーラーを /UninstallProductId で起動
        /// </summary>
        public static void RegUninstallInfo(ProductShape productShape, string installDir, string version)
        {
            // CreateSubKey opens the key if it already exists, so reinstalling overwrites the
            // values in place; writing under HKEY_LOCAL_MACHINE needs administrator rights.
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + productShape))
            {
                key.SetValue("DisplayName", Config.GetProductName(productShape));
                key.SetValue("DisplayVersion", version);
                key.SetValue("InstallLocation", installDir);
                // The key name uses productShape's string form while the command line passes its
                // integer value after the switch; the assembly path is quoted so spaces in it
                // survive.
                key.SetValue("UninstallString", $"\"{typeof(WinCtrl).Assembly.Location}\" /{CommandKey.UninstallProductId} {(int)productShape}");
            }
        }

        public static void UnRegUninstallInfo(ProductShape productShape)
        {
            // With false, a missing key is not an error, so removing the entry twice is harmless.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + productShape, false);
        }

        /// <summary>
        /// Windows のビルド番号(レジストリの CurrentBuildNumber、なければ OSVersion)
        /// </summary>
        public static int GetWindowsBuildVersion()
        {
            // Registry.GetValue returns the null default when the key or value is absent, and
            // TryParse fails on null or non-numeric text, so either case falls back to
            // Environment.OSVersion.
            return int.TryParse((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", null), out var build) ? build : Environment.OSVersion.Version.Build;
        }

        public static bool IsShiftKeyPressed()
        {
            // True when either the left or the right key is down.
            return System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
        }

        public static bool IsCtrlKeyPressed()
        {
            return System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
        }
    }
}
