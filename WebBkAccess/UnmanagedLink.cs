/*
 * Loads a native DLL into a SafeHandle and turns its exported functions into delegates; the
 * library is freed when the handle is disposed or finalized. A missing DLL does not throw: the
 * object stays invalid and MethodGen returns null, as it also does for a missing export, so
 * callers must check for null.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WebBkAccess
{
    internal class UnmanagedLink : SafeHandle
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        public UnmanagedLink(string dllName) : base(IntPtr.Zero, true)
        {
            IntPtr handle = LoadLibrary(dllName);

            this.SetHandle(handle);

            // Any other load error, such as a bad image format, throws with the DLL name as the
            // message.
            if (IsInvalid)
            {
                int hr = Marshal.GetLastWin32Error();
                //ERROR_MOD_NOT_FOUND 0x7e 126
                if (hr != 126/*ERROR_MOD_NOT_FOUND*/)
                {
                    //モジュールが見つからない以外のエラーの場合、例外を投げる
                    throw new Win32Exception(hr, dllName);
                }
            }
        }

        /// <summary>
        /// ハンドルが無効ならtrueを返す
        /// </summary>
        public override bool IsInvalid
        {
            // SafeHandle calls ReleaseHandle only for a valid handle, so a failed load never
            // reaches FreeLibrary.
            get { return this.IsClosed || this.handle == IntPtr.Zero; }
        }

        public Delegate MethodGen(Type delegateType, string functionName)
        {
            if (IsInvalid)
            {
                return null; // failure
            }

            IntPtr proc = GetProcAddress(this.handle, functionName);

            if (proc == IntPtr.Zero)
            {
                int hr = Marshal.GetLastWin32Error();
                //ERROR_PROC_NOT_FOUND 0x7f 127
                if (hr == 127/*ERROR_PROC_NOT_FOUND*/)
                {
                    return null;
                }
                throw new Win32Exception(hr, functionName);
            }

            // delegateType must be a delegate type whose signature matches the exported function.
            return Marshal.GetDelegateForFunctionPointer(proc, delegateType);
        }

        protected override bool ReleaseHandle()
        {
            return FreeLibrary(this.handle);
        }
    }
}
