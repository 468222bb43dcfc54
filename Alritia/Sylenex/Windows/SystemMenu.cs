/*
 * Adds custom entries to a window's system menu and routes their WM_SYSCOMMAND messages to
 * registered callbacks. InitSystemMenu must run first, because every append and insert writes to
 * the menu handle it stores in a static field. WndProc looks up the command ID in two static
 * dictionaries shared by all callers: one maps IDs to callbacks, and the other maps IDs to the
 * bool that WndProc returns.
 */
using Alritia.Sylenex;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Alritia.Sylenex.Windows
{
    public static class SystemMenu
    {
        [DllImport("USER32", EntryPoint = "GetSystemMenu", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern IntPtr apiGetSystemMenu(IntPtr WindowHandle, int bReset);

        [DllImport("USER32", EntryPoint = "AppendMenuW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int apiAppendMenu(IntPtr MenuHandle, int Flags, int NewID, string Item);

        [DllImport("USER32", EntryPoint = "InsertMenuW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int apiInsertMenu(IntPtr hMenu, int Position, int Flags, int NewId, string Item);

        /// <summary>
        /// Zero until InitSystemMenu succeeds; all edits use this one handle, so only the last
        /// initialised form's menu changes.
        /// </summary>
        private static IntPtr m_SysMenu = IntPtr.Zero;
        private static Dictionary<int, SystemMenuProcess> m_DicEvents = new Dictionary<int, SystemMenuProcess>();
        private static Dictionary<int, bool> m_DicEventsState = new Dictionary<int, bool>();

        private static bool InsertMenu(int Pos, int ID, string Item)
        {
            return InsertMenu(Pos, ItemFlags.mfByPosition, ID, Item);
        }

        private static bool InsertMenu(int Pos, ItemFlags Flags, int ID, string Item)
        {
            int r = apiInsertMenu(m_SysMenu, Pos, (int)Flags, ID, Item);
            // The Win32 call returns zero on failure, which maps to false.
            return (r == 0) ? false : true;
        }

        private static bool AppendMenu(int ID, string Item)
        {
            return AppendMenu(ID, Item, ItemFlags.mfUnchecked);
        }

        private static bool AppendMenu(int ID, string Item, ItemFlags Flags)
        {
            int r = apiAppendMenu(m_SysMenu, (int)Flags, ID, Item);
            return (r == 0) ? false : true;
        }

        private static void ResetSystemMenu(Form Frm)
        {
            // Passing 1 asks Windows to restore the default system menu, dropping any added items.
            apiGetSystemMenu(Frm.Handle, 1);
        }

        private static bool VerifyItemID(int ID)
        {
            // Accepts 1 to 61439; 61440 is 0xF000, the value at which WndProc starts masking IDs.
            return ID < 61440 && ID > 0;
        }

        public static bool AppendSeparator()
        {
            return AppendMenu(0, "", ItemFlags.mfSeparator);
        }

        private static bool InsertSeparator(int Pos)
        {
            return InsertMenu(Pos, ItemFlags.mfSeparator | ItemFlags.mfByPosition, 0, "");
        }

        public static void InitSystemMenu(Form Frm)
        {
            // Passing 0 returns the window's menu for editing rather than resetting it.
            m_SysMenu = apiGetSystemMenu(Frm.Handle, 0);
            if (m_SysMenu == IntPtr.Zero) throw new NoSystemMenuException();
        }

        public static bool WndProc(ref Message msg)
        {
            // WParam carries the chosen command ID.
            if (msg.Msg == (int)WindowMessages.wmSysCommand)
            {
                int id = msg.WParam.ToInt32();
                // At 0xF000 and above, the low four bits are cleared, so 0xF012 matches an entry
                // registered as 0xF010; lower IDs are looked up unchanged.
                if (id >= 0xF000) id &= 0xFFF0;
                if (m_DicEvents.ContainsKey(id))
                    m_DicEvents[id]();
                // An ID with a callback but no state entry returns false.
                if (m_DicEventsState.ContainsKey(id))
                    return m_DicEventsState[id];
            }
            return false;
        }

        public static bool AppendSystemMenu(int ID, string Item, SystemMenuProcess smp)
        {
            if (smp == null) return false;
            // Dictionary.Add throws on a duplicate ID before the menu is touched; the callback
            // stays registered even if the append returns false.
            m_DicEvents.Add(ID, smp);
            return AppendMenu(ID, Item);
        }

        public static bool InsertSystemMenu(int Pos, int ID, string Item, SystemMenuProcess smp)
        {
            if (smp == null) return false;
            m_DicEvents.Add(ID, smp);
            return InsertMenu(Pos, ID, Item);
        }

        public static void overrideSystemEvent(int ID, SystemMenuProcess smp, bool state)
        {
            if (smp == null) return;
            // Registers a callback and a return value without adding a menu item; both Adds throw
            // on a duplicate ID, so the first Add can succeed before the second throws.
            m_DicEvents.Add(ID, smp);
            m_DicEventsState.Add(ID, state);
        }
    }
}
