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
	}
}
