/*
 * Runs the built console sentinel as a separate process in a temporary folder with a generated
 * config. It then checks what the terminal showed, the log the program wrote and the mail it sent.
 * RunSentinel copies the program and the logging library, fills the addresses and SMTP port into
 * the config, and starts the program under script so it has a terminal. It waits for the second
 * ping cycle and then sends q. The first test mails to an SmtpListener on a free port. The second
 * runs the program in its own network namespace, where pings go unanswered and no SMTP server
 * listens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PingEmailSentinel.Tests
{
	/// <summary>
	/// Job 6 (with jobs 1, 3 and 4 as the program joins them): the built sentinel, run in a terminal
	/// with a config of the test's own, stopped by a key after its second cycle
	/// </summary>
	public class SentinelTests
	{
		/// <summary>
		/// {0} takes the addresses as string elements and {1} the SMTP port. The logging settings
		/// turn on thread ids, debug mode, a logs subfolder and mail even when there is no error.
		/// </summary>
		private const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""applicationSettings"" type=""System.Configuration.ApplicationSettingsGroup, System"">
      <section name=""PingEmailSentinelConsole.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System"" />
      <section name=""Jaltevo.Tools.Logging.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System"" />
    </sectionGroup>
  </configSections>
  <connectionStrings>
    <add name=""Main"" connectionString=""Data Source=db;User Id=sentinel;Password=secret"" />
  </connectionStrings>
  <system.net>
    <mailSettings>
      <smtp from=""sentinel@localhost"">
        <network host=""localhost"" port=""{1}"" />
      </smtp>
    </mailSettings>
  </system.net>
  <applicationSettings>
    <PingEmailSentinelConsole.Properties.Settings>
      <setting name=""AdressesToCheck"" serializeAs=""Xml""><value><ArrayOfString>{0}</ArrayOfString></value></setting>
      <setting name=""SleepBeforeTestMilliseconds"" serializeAs=""String""><value>1000</value></setting>
      <setting name=""TestRoundtripMaxMarningMilliseconds"" serializeAs=""String""><value>800</value></setting>
    </PingEmailSentinelConsole.Properties.Settings>
    <Jaltevo.Tools.Logging.Properties.Settings>
      <setting name=""LoggingActive"" serializeAs=""String""><value>True</value></setting>
      <setting name=""DebugMode"" serializeAs=""String""><value>True</value></setting>
      <setting name=""IncludeThreadId"" serializeAs=""String""><value>True</value></setting>
      <setting name=""LogDirectory"" serializeAs=""String""><value>logs</value></setting>
      <setting name=""EnableEmailWhenNoError"" serializeAs=""String""><value>True</value></setting>
    </Jaltevo.Tools.Logging.Properties.Settings>
  </applicationSettings>
</configuration>";

		/// <summary>
		/// Today's log file name, looked up in the logs folder that the config sets.
		/// </summary>
		private static readonly string LogName = string.Format("Log_{0:yyyyMMdd}.log", DateTime.Now);

		/// <summary>
		/// Runs the sentinel in a folder of its own, in a terminal (<c>script</c>), optionally in a network of its own
		/// whose loopback ignores echo requests; sends a key once a second cycle is shown and returns what the terminal showed
		/// </summary>
		private static string RunSentinel(string dir, string addresses, int smtpPort, bool ownNetwork)
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			// Each run gets a fresh folder, so one test's config, logs folder and log file never
			// meet another's.
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(bin, "PingEmailSentinelConsole.exe"), Path.Combine(dir, "PingEmailSentinelConsole.exe"));
			File.Copy(Path.Combine(bin, "Jaltevo.Tools.Logging.dll"), Path.Combine(dir, "Jaltevo.Tools.Logging.dll"));
			File.WriteAllText(Path.Combine(dir, "PingEmailSentinelConsole.exe.config"), string.Format(Config, string.Concat(addresses.Split(' ').Select(a => "<string>" + a + "</string>")), smtpPort));

			// script -qec runs the command in a pseudo-terminal and writes its typescript to
			// /dev/null. The program gets a terminal while its output still reaches the redirected
			// standard output.
			string run = "script -qec 'mono PingEmailSentinelConsole.exe' /dev/null";
			// A new network namespace holds only loopback. Bringing it up and ignoring all echo
			// requests makes every ping to it time out.
			ProcessStartInfo psi = ownNetwork
				? new ProcessStartInfo("unshare", "-n sh -c \"ip link set lo up; echo 1 > /proc/sys/net/ipv4/icmp_echo_ignore_all; " + run + "\"")
				: new ProcessStartInfo("sh", "-c \"" + run + "\"");
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			StringBuilder shown = new StringBuilder();
			using (Process p = Process.Start(psi))
			{
				p.OutputDataReceived += (s, e) => { lock (shown) shown.AppendLine(e.Data); };
				p.BeginOutputReadLine();
				// Polls every 100 ms for up to 300 tries, about 30 seconds, until "(2 consecutive"
				// shows that the second cycle has run.
				for (int i = 0; i < 300 && !shown.ToString().Contains("(2 consecutive"); i++) Thread.Sleep(100);
				p.StandardInput.Write("q");
				p.StandardInput.Flush();
				// The timed wait fails the test if the key does not stop the program. The untimed
				// wait that follows also waits for the asynchronous output reads to finish, so
				// shown is complete.
				Assert.True(p.WaitForExit(60000), "The sentinel did not stop on a key");
				p.WaitForExit();
			}
			// Carriage returns from the terminal are dropped so the patterns can match bare
			// newlines.
			return shown.ToString().Replace("\r", "");
		}

		[Fact]
		public void SentinelPingsInCyclesUntilAKeyThenClosesAndMailsTheLog()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// Port 0 lets the system choose a free port, which is read back through smtp.Port and
			// written into the config.
			using (SmtpListener smtp = new SmtpListener(0))
			{
				string shown = RunSentinel(dir, "127.0.0.1 localhost no-such-host.invalid", smtp.Port, false);
				string logFile = Path.Combine(dir, "logs", LogName);
				string log = File.ReadAllText(logFile, Encoding.BigEndianUnicode);

				// The console and the log must both carry the cycle headers and the per-address
				// results.
				foreach (string output in new[] { shown, log })
				{
					Assert.Matches(@"----------- .+ ------------ LastTestMS = \d+\.\d s \(\d+\) ,\n", output);
					Assert.Matches(@"----------- .+ ------------ LastTestMS = \d+\.\d s \(\d+\)  \*\*\* Roundtrip Max Reached \*\*\*,\n", output);
					Assert.Equal(2, Regex.Matches(output, @"127\.0\.0\.1 : \d+ ms \(2 consecutive success\)\n").Count);
					Assert.Contains("no-such-host.invalid : ******** ERROR ******* Could not resolve host 'no-such-host.invalid' (2 consecutive errors)\n", output);
				}
				Assert.Matches(@"^-{124}\n\| PingEmailSentinelConsole v\.1\.0 \(.+\) +\|\n\|     Copyright © Jaltevo +\|\n\| Logging started at ", log);
				// Only the log carries the time stamp and the thread id.
				Assert.Matches(@"\n   \[\d\d:\d\d:\d\d\.\d{3}\] \[Thread=\d+\] 127\.0\.0\.1 : \d+ ms \(1 consecutive success\)\n", log);
				Assert.Contains("mailSettings.smtp.network.host : localhost\n", log);
				// The connection string is logged with its password masked; the case-insensitive
				// match allows for lower-cased keys. The check below confirms the password itself
				// appears nowhere in the log.
				Assert.Contains("Main : data source=db;user id=sentinel;password=*****\n", log, StringComparison.OrdinalIgnoreCase);
				Assert.Matches(@"PingEmailSentinelConsole\.Properties\.Settings\.AdressesToCheck : .*no-such-host\.invalid\n", log);
				Assert.DoesNotContain("secret", log);
				Assert.Matches(@"\| Logging closed at .+\|\n-{40}\n-{120}\n\n$", log);

				string mail = smtp.Messages.Single();
				// The mail is sent even though the log has no error marker in its subject, and the
				// subject line ends right there.
				Assert.Contains("Subject: PingEmailSentinelConsole v.1.0 Logging\n", mail);
				Assert.Equal(File.ReadAllBytes(logFile), SmtpListener.Attachment(mail, LogName + ".txt"));
			}
		}

		[Fact]
		public void UnansweredPingIsShownWithItsStatus()
		{
			// No SMTP server answers in the sentinel's own network: the mail's exception is logged, with its stack trace (DebugMode)
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// Only loopback is pinged, and ownNetwork makes it time out.
			string shown = RunSentinel(dir, "127.0.0.1", 25, true);
			string log = File.ReadAllText(Path.Combine(dir, "logs", LogName), Encoding.BigEndianUnicode);

			Assert.Contains("127.0.0.1 : ******** ERROR ******* TimedOut (2 consecutive errors)\n", shown);
			Assert.Matches(@"\[\*\*\*EXCEPTION\*\*\*\] Stack Trace : \n +at System.Net.Mail.SmtpClient", log);
		}
	}
}
