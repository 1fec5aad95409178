/*
 * Runs one copy at a time: a named mutex makes a second start return at once, then the tuner is
 * initialised, the hidden controller form is created and connects to the server, and a message
 * loop with no main form runs until Application.Exit.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace TVController
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			bool createdNew = true;
			var mutex = new Mutex(true, PSTVController.ITV_FORM, out createdNew);
			if (!createdNew)
			{
				// myApp is already running...
				return;
			}

			Application.EnableVisualStyles ();
			Application.SetCompatibleTextRenderingDefault (false);

			TVTuner.Instance.initTVTuner ();

			PSTVController	itv			=	PSTVController.Instance;
			itv.Hide ();
			itv.connectToServer ();

			Application.Run();

			// Keeps the mutex reachable, so it stays held, until the message loop ends.
			GC.KeepAlive(mutex);
		}
	}
}
