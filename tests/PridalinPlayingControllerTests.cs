/*
 * The controller's channel and volume calls, through the one instance that the form uses. No window
 * titled atv exists here, so setChannel reports false; channel up and down need a process named
 * atv, which RunningViewer starts as a copy of sleep. The tests share the instance, so they stay in
 * this one class, which xunit runs one test at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace TVController.Tests
{
	public class PridalinPlayingControllerTests
	{
		readonly PridalinPlayingController	controller	= PridalinPlayingController.Instance;

		/// <summary>
		/// A process named atv from a temporary folder; ended and removed on Dispose.
		/// </summary>
		sealed class RunningViewer : IDisposable
		{
			readonly string		folder	= Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			readonly Process	process;

			public RunningViewer () {
				Directory.CreateDirectory (folder);
				var exe		= Path.Combine (folder, "atv");
				File.Copy ("/bin/sleep", exe);
				process		= Process.Start (new ProcessStartInfo (exe, "60") { UseShellExecute = false });
				// Start can return before the copy has replaced the forked process's name.
				for (int i = 0; i < 100 && !PridalinPlayingController.isATVRunning (); i++)
					Thread.Sleep (20);
			}

			public void Dispose () {
				process.Kill ();
				process.WaitForExit ();
				Directory.Delete (folder, true);
			}
		}

		[Fact]
		public void SetChannelByNumberChangesChannelButFindsNoViewerWindow () {
			Assert.False (controller.setChannel ("42"));
			Assert.Equal (42u, controller.Channel);

			Assert.False (controller.setChannel (""));
			Assert.Equal (42u, controller.Channel);
		}

		[Fact]
		public void ChannelUpAndDownNeedARunningViewer () {
			controller.setChannel ("60");
			Assert.False (controller.increaseChannel ());
			Assert.False (controller.decreaseChannel ());
			Assert.False (controller.setChannelByStep ("57"));
			Assert.Equal (60u, controller.Channel);
		}

		[Fact]
		public void ChannelUpDownPreviousAndSteps () {
			using (new RunningViewer ()) {
				controller.setChannel ("60");
				Assert.True (controller.increaseChannel ());
				Assert.Equal (61u, controller.Channel);
				controller.playPreviousChannel ();
				Assert.Equal (60u, controller.Channel);
				controller.playPreviousChannel ();
				Assert.Equal (61u, controller.Channel);

				Assert.True (controller.decreaseChannel ());
				Assert.Equal (60u, controller.Channel);
				controller.playPreviousChannel ();
				Assert.Equal (61u, controller.Channel);

				controller.setChannel ("1");
				Assert.False (controller.decreaseChannel ());
				Assert.Equal (1u, controller.Channel);
				controller.setChannel ("0");
				Assert.False (controller.decreaseChannel ());
				Assert.Equal (0u, controller.Channel);

				controller.setChannel ("60");
				Assert.True (controller.setChannelByStep ("57"));
				Assert.Equal (57u, controller.Channel);
				Assert.True (controller.setChannelByStep ("59"));
				Assert.Equal (59u, controller.Channel);
			}
		}

		[Fact]
		public void VolumeStepsClampAndMuteRestoresTheLastLevel () {
			Assert.True (controller.setSoundVolume (0.5f));
			Assert.False (controller.setSoundVolume (1.5f));
			Assert.False (controller.setSoundVolume (-0.1f));
			Assert.Equal ("50", controller.SoundVolume);

			Assert.True (controller.increaseSoundVolume ());
			Assert.Equal ("52", controller.SoundVolume);

			controller.setSoundVolume (0.99f);
			controller.increaseSoundVolume ();
			Assert.Equal ("100", controller.SoundVolume);

			controller.setSoundVolume (0.01f);
			controller.decreaseSoundVolume ();
			Assert.Equal ("0", controller.SoundVolume);

			controller.setSoundVolume (0.5f);
			Assert.Equal ("Mute", controller.setMuteUnmute ());
			Assert.Equal ("0", controller.SoundVolume);
			Assert.Equal ("Vol 50", controller.setMuteUnmute ());
		}
	}
}
