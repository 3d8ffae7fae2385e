/*
 * Shuts down or logs off Windows: DoExitWin enables the shutdown privilege on the current process
 * token and then calls ExitWindowsEx with the caller's flags.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 关机
    /// </summary>
    public class ShutDown
    {
        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES holding one LUID_AND_ATTRIBUTES entry: count, 8-byte LUID,
        /// attributes; Pack = 1 keeps the long from being padded to an 8-byte boundary.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        private const int SE_PRIVILEGE_ENABLED = 0x2;
        private const int TOKEN_QUERY = 0x8;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32", SetLastError = true)]
        private static extern bool ExitWindowsEx(int flg, int rea);

        /// <summary>
        /// 取得关机权限后按指定方式退出Windows
        /// </summary>
        /// <param name="flg">ExitWindowsEx的标志，1为关机</param>
        public static void DoExitWin(int flg)
        {
            TokPriv1Luid tp;
            IntPtr htok = IntPtr.Zero;
            OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            // Count 1 says the structure carries one privilege, and Attr enables it rather than
            // removing or disabling it.
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // A null host looks the privilege name up on the local machine.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // disall false changes only the privilege in tp; a zero length with null pointers asks
            // for no copy of the previous state.
            AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            // The second argument, the shutdown reason, is passed as 0.
            ExitWindowsEx(flg, 0);
        }
    }
}
