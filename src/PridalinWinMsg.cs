/*
 * Window messages through user32: finds the top-level windows whose title is exactly a name, sends
 * them messages, and sends a string by WM_COPYDATA. Where user32 is missing or a call fails, the
 * lookup logs the error and finds no window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace TVController
{
	static class PridalinWinMsg
	{
		const int				WM_COPYDATA			=	0x004A;

		[StructLayout (LayoutKind.Sequential)]
		struct COPYDATASTRUCT {
			public IntPtr		dwData;
			public int			cbData;
			public IntPtr		lpData;
		}

		delegate bool EnumWindowsProc (IntPtr hWnd, IntPtr lParam);

		[DllImport ("user32.dll")]
		public static extern IntPtr SendMessage (IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport ("user32.dll")]
		static extern IntPtr SendMessage (IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[DllImport ("user32.dll")]
		static extern bool EnumWindows (EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport ("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowText (IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport ("user32.dll")]
		static extern int GetWindowTextLength (IntPtr hWnd);

		public static IntPtr[] GetWindowHandlesByWindowName (string windowName) {
			var hWnds	= new List<IntPtr> ();
			try {
				EnumWindows ((hWnd, lParam) => {
					var title	= new StringBuilder (GetWindowTextLength (hWnd) + 1);
					GetWindowText (hWnd, title, title.Capacity);
					if (title.ToString () == windowName)
						hWnds.Add (hWnd);
					return true;
				}, IntPtr.Zero);
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
			return hWnds.ToArray ();
		}

		/// <summary>
		/// Sends the string as UTF-16 with its terminating null to each window with that title.
		/// </summary>
		public static void SendCopyDataByWindowName (string windowName, string data) {
			foreach (var hWnd in GetWindowHandlesByWindowName (windowName)) {
				var cds			= new COPYDATASTRUCT ();
				cds.cbData		= (data.Length + 1) * 2;
				cds.lpData		= Marshal.StringToHGlobalUni (data);
				try {
					SendMessage (hWnd, WM_COPYDATA, IntPtr.Zero, ref cds);
				} catch (Exception ex) {
					EventLog.Write (ex.Message);
					Console.WriteLine (ex.Message);
				} finally {
					Marshal.FreeHGlobal (cds.lpData);
				}
			}
		}
	}
}
