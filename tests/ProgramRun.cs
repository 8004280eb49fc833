using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ControllerStartup.Tests
{
	/// <summary>The built program, run on a server file for the stand-in and the network 127.0.0.1, with its log read as it comes.</summary>
	sealed class ProgramRun : IDisposable
	{
		public readonly string ServerFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
		public readonly Process Process = new Process();
		private readonly StringBuilder _log = new StringBuilder();

		/// <summary>A null server starts the program with no server file.</summary>
		public ProgramRun(string server)
		{
			if (server != null)
				File.WriteAllText(ServerFile, server);
			Process.StartInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControllerStartup.exe"));
			Process.StartInfo.UseShellExecute = false;
			Process.StartInfo.RedirectStandardOutput = true;
			Process.StartInfo.EnvironmentVariables["ICI_SERVER"] = ServerFile;
			Process.StartInfo.EnvironmentVariables["ICI_NETWORK"] = "127.0.0.1";
			Process.OutputDataReceived += (sender, e) => { lock (_log) _log.AppendLine(e.Data); };
			Process.Start();
			Process.BeginOutputReadLine();
		}

		public string Log
		{
			get { lock (_log) return _log.ToString(); }
		}

		/// <summary>Replaces the server file at once, as the program may read it at any time.</summary>
		public void Write(string server)
		{
			File.WriteAllText(ServerFile + "~", server);
			File.Replace(ServerFile + "~", ServerFile, null);
		}

		/// <summary>Waits until the texts stand in the log in this order.</summary>
		public void WaitFor(params string[] texts)
		{
			for (int i = 0; i < 300 && !InOrder(texts); i++)
				Thread.Sleep(100);
			Assert.True(InOrder(texts), string.Join(" ... ", texts) + " not in the log:\n" + Log);
		}

		private bool InOrder(string[] texts)
		{
			string log = Log;
			int at = 0;
			foreach (string text in texts)
			{
				at = log.IndexOf(text, at);
				if (at < 0)
					return false;
				at += text.Length;
			}
			return true;
		}

		public void Dispose()
		{
			if (!Process.HasExited)
				Process.Kill();
			File.Delete(ServerFile);
		}
	}
}
