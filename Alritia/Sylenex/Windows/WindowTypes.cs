/*
 * Interop types for window handling: a sequentially laid-out RECT matching the Win32 rectangle,
 * and an exception marking a window without a system menu.
 */
using System;
using System.Runtime.InteropServices;

namespace Alritia.Sylenex.Windows
{
    /// <summary>
    /// 窗口矩形（GetWindowRect）
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// 窗口没有系统菜单
    /// </summary>
    public class NoSystemMenuException : Exception
    {
    }
}
