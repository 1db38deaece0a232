/*
 * Checks whether any running process has one of the given names.
 */
using System;
using System.Diagnostics;

namespace CheckInstall
{
    public static class WinSys
    {
        public static bool IsRunning(string[] exeNames)
        {
            try
            {
                Process[] processes = Process.GetProcesses();
                for (var i = 0; i < processes.Length; ++i)
                {
                    Process process = processes[i];
                    // ProcessName has no ".exe" extension, so callers pass bare names such as
                    // "CGBK"; case is ignored.
                    if (Array.Exists(exeNames, data => (0 == string.Compare(data, process.ProcessName, true))))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // A failure while listing processes returns false, the same as finding no match.
                return false;
            }
            return false;
        }
    }
}
