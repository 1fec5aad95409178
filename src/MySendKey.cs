/*
 * Posts a key press, a key down and then a key up, to every window with a given title.
 */
using System;
using System.Runtime.InteropServices;

namespace TVController
{
	static class MySendKey
	{
		const int				WM_KEYDOWN			=	0x0100;
		const int				WM_KEYUP			=	0x0101;

		[DllImport ("user32.dll")]
		static extern bool PostMessage (IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		public static void sendKeyCodeToWindow (string windowName, int keyCode) {
			foreach (var hWnd in PridalinWinMsg.GetWindowHandlesByWindowName (windowName)) {
				try {
					PostMessage (hWnd, WM_KEYDOWN, (IntPtr)keyCode, IntPtr.Zero);
					PostMessage (hWnd, WM_KEYUP, (IntPtr)keyCode, IntPtr.Zero);
				} catch (Exception ex) {
					EventLog.Write (ex.Message);
					Console.WriteLine (ex.Message);
				}
			}
		}
	}
}
