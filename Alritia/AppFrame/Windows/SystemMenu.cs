/*
 * Defines Win32 constants as enums, namely window message and system-command codes, menu item
 * flags and SetWindowPos flags, plus a parameterless callback delegate for system-menu actions.
 */
using System;
using System.Windows.Forms;



namespace Alritia.AppFrame.Windows
{
	#region SystemMenu Enumerations
	public delegate void SystemMenuProcess();

	/// <summary>
	/// Window Messages
	/// </summary>
	public enum WindowMessages
	{
		wmSysCommand=0x0112,
		SC_CLOSE=0xF060,
		SC_RESTORE=0xF120,
		SC_MINIMIZE=0xF020,
		SC_MAXIMIZE=0xF030,
		WM_MOUSEMOVE=0x200,
        WM_LBUTTONDOWN=0x201,
        WM_LBUTTONUP=0x202,
        WM_DEVICECHANGE=0x0219		
	}


		/// <summary>
	/// Menu Item Flags
	/// </summary>
	public enum ItemFlags
	{
		mfUnchecked = 0x00000000,
		/// <summary>
		/// mfUnchecked, mfString and mfByCommand all equal 0, so they add no bits when OR-ed with
		/// other flags.
		/// </summary>
		mfString = 0x00000000,
		mfDisabled = 0x00000002,
		mfGrayed = 0x00000001,
		mfChecked = 0x00000008,
		mfPopup = 0x00000010,
		mfBarBreak = 0x00000020,
		mfBreak = 0x00000040,
		mfByPosition = 0x00000400,
		mfByCommand = 0x00000000,
		mfSeparator = 0x00000800
	}

	/// <summary>
	/// SetWindowPos Flags
	/// </summary>
	public enum ESetWindowPosStyles : int
	{
		SWP_SHOWWINDOW = 0x0040,
		SWP_HIDEWINDOW = 0x0080,
		SWP_FRAMECHANGED = 0x0020,  /* The frame changed: send WM_NCCALCSIZE */
		SWP_NOACTIVATE = 0x0010,
		SWP_NOCOPYBITS = 0x0100,
		SWP_NOMOVE = 0X0002,
		SWP_NOOWNERZORDER = 0x0200,  /* Don't do owner Z ordering */
		SWP_NOREDRAW = 0x0008,
		/// <summary>
		/// SWP_NOREPOSITION shares 0x0200 with SWP_NOOWNERZORDER, just as SWP_DRAWFRAME shares
		/// 0x0020 with SWP_FRAMECHANGED.
		/// </summary>
		SWP_NOREPOSITION = 0x0200,
		SWP_NOSIZE = 0x0001,
		SWP_NOZORDER = 0x0004,
		SWP_DRAWFRAME = 0x0020,
		HWND_NOTOPMOST = -2
	}

	#endregion
}
