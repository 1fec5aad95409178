/*
 * The TV tuner's remote-control receiver, a USB HID device. initTVTuner closes what an earlier call
 * opened, opens the receiver again and starts one background thread that reads its input reports
 * and hands each whole report, report ID first, to PSTVController.sendKey on the UI thread. No
 * receiver, or an open or a read that fails, is logged and the program goes on.
 */
using System;
using System.Linq;
using System.Threading;
using HidSharp;

namespace TVController
{
	class TVTuner
	{
		private static readonly Lazy<TVTuner> LazyInstance	= new Lazy<TVTuner>(() => new TVTuner());
		public static TVTuner Instance {
			get { return LazyInstance.Value; }
		}

		const int				VENDOR_ID			=	0x07CA;

		HidStream				stream;

		private TVTuner() {
		}

		public void initTVTuner() {
			try {
				if (stream != null)
					stream.Close ();
				stream		= null;

				var device	= DeviceList.Local.GetHidDevices (VENDOR_ID, null, null, null).FirstOrDefault ();
				if (device == null) {
					EventLog.Write ("No TV tuner receiver found.");
					Console.WriteLine ("No TV tuner receiver found.");
					return;
				}
				stream				= device.Open ();
				stream.ReadTimeout	= Timeout.Infinite;

				var thread			= new Thread (readReports);
				thread.IsBackground	= true;
				thread.Start (stream);
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// Ends when the stream is closed by the next initTVTuner or the receiver is unplugged.
		/// </summary>
		void readReports(object hidStream) {
			try {
				while (true) {
					var report	= ((HidStream)hidStream).Read ();
					PSTVController.Instance.BeginInvoke (new Action (() => PSTVController.Instance.sendKey (report)));
				}
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
		}
	}
}
