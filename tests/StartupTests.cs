using System.Reflection;
using System.Threading;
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
			using (ProgramRun run = new ProgramRun("[127.0.0.1]\nState=Disconnected\n[127.1.0.1]\nState=Connecting\n"))
			{
				run.WaitFor("Discovered more than one ICI server!.");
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
		public void NonExGoesStraightToVerifyConfig()
		{
			using (ProgramRun run = new ProgramRun("[127.0.0.1]\nState=Connecting\nIsPurgeExisting=No\n"))
			{
				run.WaitFor("SetNonExState", "EvaluatingExState -> NonEx", "NonEx -> VerifyConfig");
				Assert.DoesNotContain("Purg", run.Log);
			}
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
