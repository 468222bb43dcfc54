/*
 * Removes the caption and border bits from a form's Win32 window style, re-places the window at
 * its current position with a given size, then undoes every later resize. HideFormTitle stores
 * that size in static fields that Form_Resize reads, so the most recent call's size applies to
 * every form hooked so far.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Alritia.Sylenex.Windows
{
    public static class HideTitle
    {
        /// <summary>
        /// 去标题栏为 GWL_STYLE =-16
        /// </summary>
        private const int GWL_STYLE = -16;

        /// <summary>
        /// 标题栏样式 WS_CAPTION=0xC00000 十进制为=12582912
        /// </summary>
        private const int WS_CAPTION = 12582912;

        /// <summary>
        /// 窗体边框 WS_BORDER=0x800000
        /// </summary>
        private const int WS_BORDER = 8388608;

        /// <summary>
        /// GWL_STYLE=0x10000 十进制为=65536
        /// </summary>
        private const int WS_MAXIMIZEBOX = 65536;

        /// <summary>
        /// GWL_STYLE=0x20000 十进制为=131072
        /// </summary>
        private const int WS_MINIMIZEBOX = 131072;

        /// <summary>
        /// GWL_STYLE=0x80000 十进制为=524288
        /// </summary>
        private const int WS_SYSMENU = 524288;
        /// <summary>
        /// Shared by all forms passed to HideFormTitle; each call overwrites both.
        /// </summary>
        private static int width;
        private static int height;

        [DllImport("user32.dll", EntryPoint = "SetWindowLongA")]
        private static extern int SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongA")]
        private static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern int GetWindowRect(IntPtr hwnd, out RECT lpRect);

        //改变窗口大小方法
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern int SetWindowPos(IntPtr hwnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

        /// <summary>
        /// 窗体大小改变时恢复为设定的大小
        /// </summary>
        private static void Form_Resize(object sender, EventArgs e)
        {
            // Runs after any resize of a hooked form and writes back the stored size, so resizes
            // snap back.
            Form f = (Form)sender;
            f.Width = width;
            f.Height = height;
        }

        /// <summary>
        /// 窗体隐藏标题栏
        /// </summary>
        /// <param name="frm">变量窗体Form</param>
        /// <param name="w">变量 宽度</param>
        /// <param name="h">变量 高度</param>
        /// <returns>如果成功则返回true，如果失败则返回false</returns>
        public static bool HideFormTitle(Form frm,int w,int h)
        {
            width = w;
            height = h;
            try
            {
                int oldWinStyle = GetWindowLong(frm.Handle, GWL_STYLE);
                RECT rect;
                // The screen rectangle is read only to keep the window's left and top when it is
                // re-placed.
                GetWindowRect(frm.Handle, out rect);

                // Clearing 0xC00000 removes the caption bits; for example, a style of 0x16CF0000
                // becomes 0x160F0000.
                oldWinStyle = oldWinStyle & (~WS_CAPTION);
                oldWinStyle = ((oldWinStyle) & (~(WS_BORDER)));

                SetWindowLong(frm.Handle, GWL_STYLE, oldWinStyle);
                // Applies the requested width and height at the old left and top after the style
                // change.
                SetWindowPos(frm.Handle, IntPtr.Zero, rect.left, rect.top, width, height, 0x0004 | 0x0020 | 0x0200);
                // Each call adds another handler, but they all read the same static size, so
                // repeated calls on one form restore a single size.
                frm.Resize+=new EventHandler(Form_Resize);
                frm.Refresh();
            }
            catch
            {
                // Reached only when an exception is thrown; the form falls back to the WinForms
                // borderless style at the requested size.
                frm.Width = w;
                frm.Height = h;
                frm.FormBorderStyle = FormBorderStyle.None;
                return false;
            }
            return true;
        }
    }
}
