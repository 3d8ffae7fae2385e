/*
 * Declares the Win32 scroll bar structure, mask flags and user32 imports used to read and set a
 * window's scroll bar and to send it messages such as WM_VSCROLL.
 */
using System;
using System.Runtime.InteropServices;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 滚动条信息及相关的Win32函数
    /// </summary>
    public class ScrollInfo
    {
        /// <summary>
        /// Bits for SCROLLINFO.fMask, combined with | to choose which fields GetScrollInfo fills or
        /// SetScrollInfo applies; SIF_TRACKPOS reads the thumb position while it is being dragged.
        /// </summary>
        public const int SIF_RANGE = 0x1;
        public const int SIF_PAGE = 0x2;
        public const int SIF_POS = 0x4;
        public const int SIF_TRACKPOS = 0x10;
        public const int WM_VSCROLL = 0x115;

        /// <summary>
        /// 滚动条信息结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCROLLINFO
        {
            /// <summary>
            /// Must hold the structure's size, as from Marshal.SizeOf, before either call, or
            /// Windows rejects the structure.
            /// </summary>
            public uint cbSize;
            public uint fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;
        }

        /// <summary>
        /// 取得滚动条信息
        /// </summary>
        [DllImport("user32")]
        public static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

        /// <summary>
        /// 设置滚动条信息
        /// </summary>
        [DllImport("user32")]
        public static extern int SetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi, bool fRedraw);

        /// <summary>
        /// 发送窗口消息
        /// </summary>
        [DllImport("user32")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
