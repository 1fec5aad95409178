/*
 * Turns remote-control key codes given to sendKey into channel, volume, mute and screen actions,
 * passes channel and volume work to the PridalinPlayingController singleton, and shows feedback
 * through the ShowInput overlay. The constructor applies ini defaults, prunes old log folders,
 * writes a watchdog ini and sends a start request to the watchdog window; closing the form sends a
 * stop request and restores monitor settings. Digit keys collect in input, and a 1.5 second timer
 * that every key restarts commits them as a channel once keys stop. A background thread reads
 * framed replies from a local TCP server and logs them through appendLog, which marshals to the UI
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Microsoft.Win32;

namespace TVController
{
	public class PSTVController : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created on first access to Instance, which Program.Main does on the UI thread, so the
		/// form's handle and timer belong to that thread.
		/// </summary>
		private static readonly Lazy<PSTVController> LazyInstance	= new Lazy<PSTVController> (() => new PSTVController ());
		public static PSTVController Instance {
			get { return LazyInstance.Value; }
		}

		public const int		WM_DEVICECHANGE		= 0x0219;
		public const string		ITV_FORM			= "PSTVController";
		public const string		PSCLIENT_FORM		= "PSClient";
		public const string		INI_FILE			= "PSTVController.ini";

		const string			SERVER_ADDRESS		= "127.0.0.1";
		const string			SERVER_PORT			= "54505";

		delegate void			appendLogCallBack (string text);

		/// <summary>
		/// The form's window handle truncated to int; it is the handle passed to the screen on/off
		/// calls in sendKey.
		/// </summary>
		int						hWnd;

		/// <summary>
		/// Digits typed on the remote, at most three, waiting for OnTimerTick to commit them.
		/// </summary>
		string					input				= "";

		/// <summary>
		/// A DispatcherTimer raises Tick on the thread that created it, so OnTimerTick runs on the
		/// UI thread.
		/// </summary>
		readonly DispatcherTimer timerInput;

		Socket					socketClient		= null;
		IPEndPoint				epClient			= null;
		Thread					threadClient		= null;
		/// <summary>
		/// Volatile because sendKey sets it on the UI thread while the thread started in
		/// setBlocking clears it.
		/// </summary>
		volatile bool			isBlocking			= false;
		/// <summary>
		/// Counts setBlocking calls, which all run on the UI thread.
		/// </summary>
		volatile int			blockingCount		= 0;
		public bool				isScreenOn			{ get; set; }

		private PSTVController ()
		{
			InitializeComponent ();

			killAVerMediaProcesses ();
			PridalinScreen.KeepMonitorActive ();
			// Case 1 of sendKey toggles from this starting value.
			isScreenOn	= true;

			// Reading Handle creates the window handle even though the form is never shown, so
			// WndProc gets device messages and BeginInvoke in showText has a handle to post to.
			hWnd = this.Handle.ToInt32();

			CoreAudioApi.MMDevice	device	= null;
			try {
				var enumerator	= new CoreAudioApi.MMDeviceEnumerator();
				device			= enumerator.GetDefaultAudioEndpoint(CoreAudioApi.EDataFlow.eRender, CoreAudioApi.ERole.eMultimedia);
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}

			try {
				// Any missing file, section or key throws and jumps to the catch, so the defaults
				// after it are skipped; for example, a bad DefaultVolume leaves the input location
				// unset.
				var cfg				=	SharpConfig.Configuration.Load (AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + INI_FILE);
				PridalinPlayingController.Instance.setChannel ( cfg ["Global"]["DefaultChannel"].Value);
				textboxLog.Text	+= "Default Channel = " + PridalinPlayingController.Instance.Channel + "\n";
				// setSoundVolume takes a 0..1 scalar, so DefaultVolume = 0.5 sets half volume
				// while 50 is rejected and leaves the volume unchanged.
				PridalinPlayingController.Instance.setSoundVolume (Convert.ToSingle (cfg ["Global"]["DefaultVolume"].Value));
				textboxLog.Text	+= "Default Volume = " + PridalinPlayingController.Instance.SoundVolume + "\n";
				ShowInput.Instance.setLocation (cfg ["Global"]["DefaultInputLeft"].Value, cfg ["Global"]["DefaultInputTop"].Value);
				textboxLog.Text	+= "Default input location = " + cfg ["Global"]["DefaultInputLeft"].Value + "," + cfg ["Global"]["DefaultInputTop"].Value + "\n";
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				textboxLog.Text	+= ex.Message + "\n";
			}

			timerInput = new DispatcherTimer ();
			// Digits are committed 1.5 seconds after the last key press.
			timerInput.Interval = TimeSpan.FromSeconds (1.5f);
			timerInput.Tick += OnTimerTick;

			//刪除超過3個月的log
			var files = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar+ "log");
			// The log folder must exist under the base directory, because GetDirectories throws
			// otherwise; each subfolder last accessed more than three months ago is deleted with
			// its contents.
			foreach (var t in files) {
				var fInfo=new System.IO.FileInfo (t);
				if (fInfo.LastAccessTime < DateTime.Now.AddMonths (-3))
					System.IO.Directory.Delete (t, true);
			}

			this.setupNotifyIcon ();

			// The watchdog ini is written before the StartAgent request is sent.
			writePridalinWatcherConfig ();
			notifyPridalinWatcherForConfig (true);
		}

		private void killAVerMediaProcesses() {
			try {
				// An exception from any Kill ends both loops, so the processes after it keep
				// running.
				foreach (Process proc in Process.GetProcessesByName("AverHIDReceiver")) {
					proc.Kill();
				}
				foreach (Process proc in Process.GetProcessesByName("AverRemote")) {
					proc.Kill();
				}
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// Exit closes the form, which runs ITVForm_FormClosing, and then ends the message loop
		/// started in Program.Main.
		/// </summary>
		private void setupNotifyIcon () {
			var menu			= new System.Windows.Forms.ContextMenu ();

			var mItemShow		= new System.Windows.Forms.MenuItem ();
			mItemShow.Text		= "Show";
			mItemShow.Index		= 1;
			mItemShow.Click		+= delegate(object sender, EventArgs e) {
				this.Show ();
				this.Activate ();
			};

			var mItemExit		= new System.Windows.Forms.MenuItem ();
			mItemExit.Text		= "Exit";
			mItemExit.Index		= 2;
			mItemExit.Click		+= delegate(object sender, EventArgs e) {
				this.Close ();
				System.Windows.Forms.Application.Exit ();
			};

			menu.MenuItems.Add (mItemShow);
			menu.MenuItems.Add (mItemExit);

			this.notifyIcon.ContextMenu = menu;
		}

		/// <summary>
		/// Reads the watchdog install folder from the 32-bit registry view and writes an ini
		/// describing this program into its Applications subfolder.
		/// </summary>
		private void writePridalinWatcherConfig () 
		{
			var installLoc			= "";
			using (var view32		= RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
				using (var key		= view32.OpenSubKey (@"Software\PridaLin\Watcher", false)) {
					if (key != null) {
						installLoc	= key.GetValue("InstallLocation").ToString();
					}
				}
			}
			// With no install location the path stays empty, WriteAllText throws, and the catch
			// below only prints the stack trace.
			if (installLoc.Length > 0)
				installLoc		+= "Applications" + Path.DirectorySeparatorChar + INI_FILE;

			// Product name and file version come from the version resource of the running
			// assembly.
			var fvi									=	FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			var productName							=	fvi.ProductName;
			var versionString						=	fvi.FileVersion;

			string iniContents	= "" +
				"PridalinWatcherVersion = 0.7.0\r\n" +
				"\r\n" +
				"[Product]\r\n" +
				"Name = " + productName + " " + versionString + " \r\n" +
				"Version = " + versionString + "\r\n" +
				"\r\n" +
				"[Watch]\r\n" +
				"Occasion = TimeInterval,10\r\n" +
				"ExecutableFilePaths = " + System.Windows.Forms.Application.ExecutablePath + "\r\n" +
				"\r\n" +
				"[Kill]\r\n" +
				"ExecutableFilenames = PSTVController.exe";
			try {
				// Encoding.Unicode writes the file as UTF-16 with a byte order mark.
				System.IO.File.WriteAllText(installLoc, iniContents, Encoding.Unicode);
			} catch (Exception ex) {
				Console.WriteLine (ex.StackTrace);
			}
		}

		/// <summary>
		/// Builds &lt;PridalinWatcher&gt;&lt;Request Type="StartAgent"&gt;&lt;Agent
		/// Name="PSTVController" /&gt;&lt;/Request&gt;&lt;/PridalinWatcher&gt;, with StopAgent when
		/// isStarting is false, and sends it to the window named PridalinWatcher.
		/// </summary>
		private void notifyPridalinWatcherForConfig(bool isStarting) {
			StringBuilder	sb	=	new StringBuilder("");
			sb.Append("<PridalinWatcher>");

			sb.Append("<Request Type=\"");
			if (isStarting)
				sb.Append("StartAgent");
			else
				sb.Append("StopAgent");
			sb.Append("\">");
			sb.Append("<Agent Name=\"PSTVController\" />");
			sb.Append("</Request>");

			sb.Append("</PridalinWatcher>");

			PridalinWinMsg.SendCopyDataByWindowName ("PridalinWatcher", sb.ToString ());
		}

		private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
		}

		/// <summary>
		/// Restores the monitor settings changed at startup, sends StopAgent, then ends the message
		/// loop.
		/// </summary>
		private void ITVForm_FormClosing (object sender, System.Windows.Forms.FormClosingEventArgs e) {
			// 恢復螢幕的設定
			PridalinScreen.RestoreMonitorSettings ();

			notifyPridalinWatcherForConfig (false);
			System.Windows.Forms.Application.Exit ();
		}

		private void OnTimerTick(object sender, EventArgs e) {
			// Stopped first so one pause in key presses commits the digits only once.
			timerInput.Stop();

			if (input != null && input.Length > 0) {
				// For example, input "07" parses to 7; "CH 7" is shown only when setChannel found
				// at least one viewer window.
				if (PridalinPlayingController.Instance.setChannel (input)) {
					showText ("CH "+PridalinPlayingController.Instance.Channel);
				}
			}
			// Cleared whether or not the channel change succeeded, so the next digit starts a new
			// number.
			input = "";
		}

		public void appendLog(string text) {
			// The receiver thread calls this too; Invoke waits until the UI thread has appended
			// the line.
			if (this.InvokeRequired) {
				appendLogCallBack call		=	new appendLogCallBack(appendLog);
				this.Invoke(call, new object[] { text });
			} else {
				textboxLog.AppendText (text + Environment.NewLine);
				textboxLog.ScrollToCaret ();
			}
		}

		/// <summary>
		/// On success, starts a background receiver thread, given the socket and endpoint as an
		/// object array, so it does not keep the process alive at exit.
		/// </summary>
		public void connectToServer () {
			bool	isConnect	= VellelorTcpClient.ClientConnect.ConnServer(SERVER_ADDRESS, SERVER_PORT, ref socketClient, ref epClient);
			if (isConnect) {
				threadClient = new Thread(new ParameterizedThreadStart(eldedorDataReceiver));
				threadClient.IsBackground = true;
				object[] obj	= { socketClient, epClient };
				threadClient.Start(obj);
				appendLog ("Connected to VellelorAuthS server.");
			} else
				appendLog ("Failed to connect to VellelorAuthS server.");
		}

		void sendEldedorPacket(string data) {
			appendLog ("Sending data: " + data);

			byte[]	packNumber	=	new byte[10];
			byte[]	eldedorPacket	=	VellelorTcpClient.TcpData.getPackage(packNumber, data);

			// Sent on a pool thread so the caller does not wait on the socket.
			ThreadPool.QueueUserWorkItem (o => {
				VellelorTcpClient.TcpData.sendtcpcmd(eldedorPacket, ref socketClient);
			});
		}

		/// <summary>
		/// Loops until getRecvData returns null, then closes the socket and ends the thread.
		/// </summary>
		void eldedorDataReceiver(Object dataClient) {
			object[]					responseData		=	(object[])dataClient;
			Socket						socketClient		=	(Socket)responseData[0];
			EndPoint					epClient			=	(EndPoint)responseData[1];

			byte[]						head				=	new byte[12];
			byte[]						number				=	new byte[10];
			ArrayList					headArrayList		=	new ArrayList();
			ArrayList					dataArrayList		=	new ArrayList();
			while (true) {
				ArrayList[] Recv		=	VellelorTcpClient.TcpRevc.getRecvData(ref socketClient, ref epClient);
				if (Recv == null) {
					socketClient.Close();   // in case RecvData getting null
					appendLog ("Disconnected from VellelorAuthS server.");
					break;
				}
				headArrayList			= Recv[0];
				dataArrayList			= Recv[1];

				// The 12-byte head holds a 10-byte packet number and then a big-endian body
				// length; head[10] = 1 and head[11] = 4 give 1 * 256 + 4 = 260 bytes.
				headArrayList.CopyTo(head);
				Array.Copy(head, 0, number, 0, 10);
				int bodyLength			= head[10] * 256 + head[11];
				byte[] receiveData		= new byte[bodyLength];
				dataArrayList.CopyTo(0, receiveData, 0, bodyLength);

				string strReceive		= Encoding.UTF8.GetString(receiveData);
				// Replies are UTF-8 text split on '|'; LOGIN and GetInfoByBedNo replies need
				// exactly six fields, field 1 equal to "1" means success, and fields 2 to 5 are
				// logged.
				string[] parts			= strReceive.Split(new char[] {'|'});
				if (parts.Length == 6 && parts[0].Equals ("LOGIN", StringComparison.InvariantCultureIgnoreCase)) {
					if (parts [1].Equals ("1")) {
						appendLog ("LOGIN -> OK: " + parts [2] + "," + parts [3] + "," + parts [4] + "," +parts [5]);
					} else {
						appendLog ("LOGIN -> Failed.");
					}
				} else if (parts.Length == 6 && parts[0].Equals ("GetInfoByBedNo", StringComparison.InvariantCultureIgnoreCase)) {
					if (parts [1].Equals ("1")) {
						appendLog ("GetInfoByBedNo -> OK: " + parts [2] + "," + parts [3] + "," + parts [4] + "," +parts [5]);
					} else {
						appendLog ("GetInfoByBedNo -> Failed.");
					}
				} else {
					appendLog ("Error response: " + strReceive);
				}
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m) {
			// The base handler runs first; on a device change the tuner is initialised again, and
			// exceptions are only logged so they do not reach the message loop.
			base.WndProc (ref m);
			try {
				if (m.Msg == WM_DEVICECHANGE) {
					TVTuner.Instance.initTVTuner ();
				}
			} catch (Exception ex) {
				EventLog.Write (ex.Message);
				Console.WriteLine (ex.Message);
				appendLog (ex.Message);
			}
		}

		/// <summary>
		/// Sets isBlocking and clears it from a new thread after 2 seconds; each call starts its
		/// own thread, and only the thread of the latest call clears the flag, so calls at 0 s and
		/// 1.5 s keep it set until 3.5 s.
		/// </summary>
		void setBlocking() {
			isBlocking		=	true;
			int	count		=	++blockingCount;

			try {
				//2 秒沒有做出動作當成可接收動作
				ParameterizedThreadStart start		=	obj => {
					Thread.Sleep(2000);

					if (count == blockingCount)
						isBlocking	=	false;
				};
				Thread thread			=	new Thread(start);
				thread.Start ();
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}
			
		public void sendKey(byte[] bytesReceived) {
			// The timer is stopped on every key and restarted at the end, so any key, not only a
			// digit, pushes the digit commit back by 1.5 seconds.
			timerInput.Stop();

			// A code shorter than two bytes returns before the restart, leaving pending digits
			// uncommitted until the next key.
			if (bytesReceived.Length < 2)
				return;

			switch (bytesReceived[1]) {
				case 1:		// Screen off/on
					if (isScreenOn) {
						showText ("Turn off");
						PridalinScreen.turnOffScreen (hWnd);
						isScreenOn	= false;
					} else {
						showText ("Turn on");
						PridalinScreen.turnOnScreen (hWnd);
						isScreenOn	= true;
					}
					// Turning the screen off silences the sound and turning it on restores it; mute
					// is toggled only when the sound is not already in that state.
					if (PridalinPlayingController.Instance.IsMuted == isScreenOn)
						PridalinPlayingController.Instance.setMuteUnmute ();
					break;
				case 22:	// last channel
					// Reloads the ini and tunes to DefaultChannel; any failure is ignored.
					try {
						var cfg				=	SharpConfig.Configuration.Load (AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + INI_FILE);

			            PridalinPlayingController.Instance.setChannel ( cfg ["Global"]["DefaultChannel"].Value);
					} catch (Exception) {
					}
					break;
				case 2:		// Channel +
					// Needs a running viewer and no key handled in the last 2 seconds; the overlay
					// shows the predicted number before the change is sent.
					if (PridalinPlayingController.isATVRunning() && !isBlocking) {
						setBlocking ();
						showText ("CH "+(PridalinPlayingController.Instance.Channel+1));
						PridalinPlayingController.Instance.increaseChannel ();
					}
					break;
				case 3:		// Channel -
					if (PridalinPlayingController.isATVRunning() && !isBlocking) {
						setBlocking ();
						showText ("CH "+(PridalinPlayingController.Instance.Channel-1));
						PridalinPlayingController.Instance.decreaseChannel ();
					}
					break;
				case 4:		// Volume +
					PridalinPlayingController.Instance.increaseSoundVolume ();
					showText ("Vol "+PridalinPlayingController.Instance.SoundVolume);
					break;
				case 5:		// Volume -
					PridalinPlayingController.Instance.decreaseSoundVolume ();
					showText ("Vol "+PridalinPlayingController.Instance.SoundVolume);
					break;
				case 6:		// Mute
					showText (PridalinPlayingController.Instance.setMuteUnmute ());
					break;
				case 18:		// 0
					showInputAfter ("0");
					break;
				case 9:		// 1
					showInputAfter ("1");
					break;
				case 10:		// 2
					showInputAfter ("2");
					break;
				case 11:		// 3
					showInputAfter ("3");
					break;
				case 12:		// 4
					showInputAfter ("4");
					break;
				case 13:		// 5
					showInputAfter ("5");
					break;
				case 14:		// 6
					showInputAfter ("6");
					break;
				case 15:		// 7
					showInputAfter ("7");
					break;
				case 16:		// 8
					showInputAfter ("8");
					break;
				case 17:		// 9
					showInputAfter ("9");
					break;
				case 7:		// Previous Channel
					if (PridalinPlayingController.isATVRunning ()) {
						PridalinPlayingController.Instance.playPreviousChannel ();
						showText ("CH "+PridalinPlayingController.Instance.Channel);
					}
					break;
			}

			timerInput.Start();
		}

		/// <summary>
		/// Keeps the last three digits, so "123" followed by "4" becomes "234", and sets isBlocking
		/// so channel up and down are ignored for 2 seconds after a digit.
		/// </summary>
		void showInputAfter(string s) {
			if (PridalinPlayingController.isATVRunning ()) {
				setBlocking ();
				if (input.Length < 3)
					input	+= s;
				else
					input = input.Substring (1) + s;
				showText (input);
			}
		}

		void showText(string value) {
			// Posted through the form so callers on other threads update the WPF overlay on the UI
			// thread; the overlay hides itself after setText's delay.
			PSTVController.Instance.BeginInvoke(new Action (() =>  {
				var overlay		=	ShowInput.Instance;
				overlay.setText(value);
				overlay.Topmost	=	true;
				overlay.Show ();
			}));
		}

		void hideText () {
			PSTVController.Instance.BeginInvoke(new Action (() =>  {
				// Posts hideForm to the UI thread through the form.
				ShowInput.Instance.hideForm();
			}));						
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null)) {
				// components owns notifyIcon, so disposing it removes the tray icon.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PSTVController));
			this.textboxLog = new RichTextBox();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.SuspendLayout();
			// 
			// textboxLog
			// 
			this.textboxLog.Location = new System.Drawing.Point(12, 12);
			this.textboxLog.Name = "textboxLog";
			this.textboxLog.ReadOnly = true;
			this.textboxLog.Size = new System.Drawing.Size(568, 238);
			this.textboxLog.TabIndex = 0;
			this.textboxLog.Text = "";
			// 
			// notifyIcon
			// 
			this.notifyIcon.Icon = (System.Drawing.Icon)resources.GetObject("notifyIcon.Icon");
			this.notifyIcon.Text = "互動電視";
			this.notifyIcon.Visible = true;

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 262);
			this.Controls.Add(this.textboxLog);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = ITV_FORM;
			this.Text = ITV_FORM;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ITVForm_FormClosing);
			this.ResumeLayout(false);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.RichTextBox textboxLog;
		private System.Windows.Forms.NotifyIcon notifyIcon;
	}
}
