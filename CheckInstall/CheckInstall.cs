/*
 * Reports on the program registered in the registry under App Paths as A's.EXE, writing to
 * standard output for a caller to parse. With the IsRunningCGBK argument it prints "run" if a CGBK
 * process exists. Otherwise it prints that program's install folder and a version read from the
 * folder's encrypted data file through Config.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace CheckInstall
{
    public enum ArgKey
    {
        Non = 0,
        IsRunningCGBK = 1,
    }

    class Program
    {
        static void Main(string[] args)
        {
            // The argument must equal the enum name exactly, with case; no arguments or any other
            // text leads to the install report.
            if (true == ArgExists(args, ArgKey.IsRunningCGBK))
            {
                CheckCGBKRunning();
            }
            else
            {
                CheckAsInstallInfo();
            }
        }

        private static bool ArgExists(string[] args, ArgKey checkKey)
        {
            // Enum.GetName turns the value into its name, so the match is on text, not on the
            // number.
            return Array.Exists(args, arg => (string.Compare(arg, Enum.GetName(typeof(ArgKey), checkKey)) == 0));
        }

        private static void CheckAsInstallInfo()
        {
            const string strParentKeyName = @"A's.EXE";
            var regSoftwareKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + strParentKeyName, false);
            if (regSoftwareKey == null)
            {
                // Nothing is printed when the key is absent, so empty output means not installed.
                return;
            }
            // A missing Path value defaults to "", which also prints nothing.
            var asInstallDir = (string)regSoftwareKey.GetValue("Path", "");
            if (asInstallDir != "")
            {
                string asProgramVer;
                Config.LoadAsObjLoadVer(out asProgramVer, asInstallDir);

                // 出力コードを明示的にする
                Console.OutputEncoding = new System.Text.UTF8Encoding();
                // Output is "folder|version"; if no version is found the part after the bar is
                // empty.
                Console.Write(string.Format(@"{0}|{1}", asInstallDir, asProgramVer));
            }
            regSoftwareKey.Close();
        }

        private static void CheckCGBKRunning()
        {
            if (true == WinSys.IsRunning(new string[] { "CGBK" }))
            {
                // Nothing is printed when no process matches.
                Console.Write(@"run");
            }
        }
    }
}
