/*
 * Keeps the display awake while the program runs and gives that back on closing, through
 * SetThreadExecutionState on the UI thread, and turns the monitor off or on with WM_SYSCOMMAND
 * SC_MONITORPOWER sent to the form's window. Failures are logged and the caller goes on.
 */
using System;
using System.Runtime.InteropServices;

namespace TVController
{
	static class PridalinScreen
	{
		const uint				ES_CONTINUOUS		=	0x80000000;
		const uint				ES_SYSTEM_REQUIRED	=	0x00000001;
		const uint				ES_DISPLAY_REQUIRED	=	0x00000002;

		const int				WM_SYSCOMMAND		=	0x0112;
		const int				SC_MONITORPOWER		=	0xF170;
		const int				MONITOR_OFF			=	2;
		const int				MONITOR_ON			=	-1;

		[DllImport ("kernel32.dll")]
		static extern uint SetThreadExecutionState (uint esFlags);

		public static void KeepMonitorActive () {
			setExecutionState (ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
		}

		public static void RestoreMonitorSettings () {
			setExecutionState (ES_CONTINUOUS);
		}

		public static void turnOffScreen (int hWnd) {
			setMonitorPower (hWnd, MONITOR_OFF);
		}

		public static void turnOnScreen (int hWnd) {
			setMonitorPower (hWnd, MONITOR_ON);
		}

		static void setExecutionState (uint esFlags) {
			try {
				SetThreadExecutionState (esFlags);
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
		}

		static void setMonitorPower (int hWnd, int state) {
			try {
				PridalinWinMsg.SendMessage ((IntPtr)hWnd, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)state);
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
		}
	}
}
