/*
 * Checks the startup program end to end by running it as a separate process on a server file and
 * reading its log, and checks the config window and the network rule in-process. The process tests
 * change the program's input by rewriting the server file while it runs, then wait for transition
 * and message lines in order. The network rule is a non-public static method of StartupVM, so the
 * last test calls it through reflection.
 */
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.Paint.TPU.Controls;
using ici.ips;
using Xunit;

namespace ControllerStartup.Tests
{
	public class StartupTests
	{
		[Fact]
		public void WithoutServerTheProgramKeepsLookingForOne()
		{
			using (ProgramRun run = new ProgramRun(null))
				run.WaitFor("Init -> ConnectingToIPS", "No ici server detected!.", "No ici server detected!.");
		}

		[Fact]
		public void ConnectsToTheServerInTheNetworkOnceItsNodeIsConnecting()
		{
			using (ProgramRun run = new ProgramRun("[127.1.0.1]\nState=Connecting\n"))
			{
				run.WaitFor("Discovered IciNode: '127.1.0.1'", "No ici server detected!.");
				run.Write("[127.0.0.1]\nState=Disconnected\n[127.1.0.1]\nState=Connecting\n");
				run.WaitFor("Discovered more than one ICI server!.");
				// Three 500 ms polls pass; a Disconnected node in the network must not move the
				// program on.
				Thread.Sleep(1500);
				Assert.DoesNotContain("-> EvaluatingExState", run.Log);

				run.Write("[127.0.0.1]\nState=Connecting\n[127.1.0.1]\nState=Connecting\n");
				run.WaitFor("ConnectingToIPS -> EvaluatingExState");
			}
		}

		[Fact]
		public void LogsOnlyWhatTheMainNodeSays()
		{
			using (ProgramRun run = new ProgramRun("[127.1.0.1]\nState=Connecting\n[127.0.0.1]\nState=Connecting\nIsPurgeExisting=Yes\n"))
			{
				run.WaitFor("EvaluatingExState -> Purging");
				// IPS raises events for every server whose state or message changed, so only the
				// program's own filtering keeps the other server out of the log.
				run.Write("[127.1.0.1]\nState=Running\nmessage=INFORMATION other server\n" +
					"[127.0.0.1]\nState=Connected\nIsPurgeExisting=Yes\nmessage=BROADCAST main node\n");
				run.WaitFor("OnStateChange: Connecting -> Connected");
				run.WaitFor("BROADCAST: main node");
				Assert.DoesNotContain("Running", run.Log);
				Assert.DoesNotContain("other server", run.Log);
			}
		}

		[Fact]
		public void ExWaitsInPurgingUntilPurged()
		{
			// With Purged=false the program must stay in Purging across several polls.
			using (ProgramRun run = new ProgramRun("[127.0.0.1]\nState=Connecting\nIsPurgeExisting=Yes\nPurged=false\n"))
			{
				run.WaitFor("EvaluatingExState -> Purging");
				Thread.Sleep(1500);
				Assert.DoesNotContain("Purging -> Purged", run.Log);

				run.Write("[127.0.0.1]\nState=Connecting\nIsPurgeExisting=Yes\nPurged=true\n");
				run.WaitFor("Purging -> Purged", "Purged -> VerifyConfig");
			}
		}

		[Fact]
		public void NonExRunsToTheEndStartsThePendantProgramAndExits()
		{
			using (ProgramRun run = new ProgramRun("[127.0.0.1]\nState=Connecting\nIsPurgeExisting=No\nIsConfigLoaded=true\n"))
			{
				// The call without a timeout also waits until the redirected output has been read,
				// so the log is complete before it is searched.
				Assert.True(run.Process.WaitForExit(30000), run.Log);
				run.Process.WaitForExit();
				Assert.Equal(0, run.Process.ExitCode);
				run.WaitFor("SetNonExState", "EvaluatingExState -> NonEx", "NonEx -> VerifyConfig", "WaitingForConfig -> LoadComplete",
					"Starting process for TPU.exe", "stand-in started in /tps", "StartingTPU -> DisposeObjects", "DisposeObjects -> CloseForm");
				Assert.DoesNotContain("Purg", run.Log);
			}
		}

		[Fact]
		public void ConfigWindowShowsTheProgressAndWhatTheServerWaitsFor()
		{
			using (TpuWndConfig window = new TpuWndConfig())
			{
				// These numbers give the three lines of tbText checked below, while the waiting
				// text goes to tbWaiting alone.
				config_info info = new config_info { files_loaded = 12, files_failed = 1, items_total = 340,
					curfile_filename = "robot.cfg", curfile_linenumber = 57, curfile_itemcount = 18, curfile_waiting4 = "ips_ready" };
				Update(window, info);
				Assert.Equal("Loading configuration...", window.Controls["lblStatus"].Text);
				Assert.Equal("Files loaded: 12, failed: 1\nItems created: 340\nCurrent file: robot.cfg, line 57, items 18", window.Controls["tbText"].Text);
				Assert.Equal(BorderFrame.None, ((TpuTextBox)window.Controls["tbText"]).BorderFrame);
				Assert.Equal("ips_ready", window.Controls["tbWaiting"].Text);
				Assert.False(ShowsGreen(window));

				// An empty waiting text turns the status image green.
				info.curfile_waiting4 = "";
				Update(window, info);
				Assert.Equal("", window.Controls["tbWaiting"].Text);
				Assert.True(ShowsGreen(window));
			}
		}

		/// <summary>
		/// Pumps messages for about 200 ms (20 x 10 ms) so the window can apply the update and
		/// repaint.
		/// </summary>
		static void Update(TpuWndConfig window, config_info info)
		{
			window.UpdateConfigInfo(info);
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Green means the pixel at (16,16) has G above 200 and R below 100.
		/// </summary>
		static bool ShowsGreen(TpuWndConfig window)
		{
			Color pixel = ((Bitmap)((TpuPictureBox)window.Controls["pbImage"]).Image).GetPixel(16, 16);
			return pixel.G > 200 && pixel.R < 100;
		}

		[Fact]
		public void NetworkRuleKeepsOnlyAddressesInsideTheMask()
		{
			MethodInfo inSameNetwork = typeof(FrmMain).Assembly.GetType("ControllerStartup.StartupVM")
				.GetMethod("CheckWhetherInSameNetwork", BindingFlags.NonPublic | BindingFlags.Static);

			Assert.True((bool)inSameNetwork.Invoke(null, new object[] { "127.0.0.1", "255.255.0.0", "127.0.200.9" }));
			Assert.False((bool)inSameNetwork.Invoke(null, new object[] { "127.0.0.1", "255.255.0.0", "127.1.0.1" }));
		}
	}
}
