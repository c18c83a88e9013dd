/*
 * Drives the static Log class inside the test process and checks the file, counters, mail and
 * shown messages it produces. Log keeps its settings in static members, so the constructor resets
 * them and deletes today's log before each test. Dispose turns mailing off before closing, so a
 * log left open never tries to send. Each test opens the log, writes to it and closes it, then
 * reads the file back. Tests that expect mail start an SmtpListener on port 2526 first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Jaltevo.Tools.Logging;
using Xunit;

namespace PingEmailSentinel.Tests
{
	/// <summary>
	/// Jobs 1, 2, 3 and 5 through <see cref="Log"/> in this process: its settings are their defaults
	/// (log in <c>.\</c>, mail when errors only), with the pseudo-settings set by each test
	/// </summary>
	public class LogTests : IDisposable
	{
		/// <summary>
		/// Built from today's date. Tests read the log under this name and look for it as the mail
		/// attachment with .txt or .GZip added.
		/// </summary>
		private static readonly string LogName = string.Format("Log_{0:yyyyMMdd}.log", DateTime.Now);
		private static readonly string LogFile = Path.Combine(".\\", LogName);
		private readonly List<string> _Shown = new List<string>();

		public LogTests()
		{
			Log.LoggingActive = true;
			Log.DisableSendingEmail = false;
			// Collects every message Log shows, so tests can assert on it instead of the console;
			// the last test sets it to null to reach the console fallback.
			Log.ShowMessageFunction = _Shown.Add;
			// All tests use this one file, so deleting it means each read sees only the current
			// test's lines.
			if (File.Exists(LogFile)) File.Delete(LogFile);
		}

		public void Dispose()
		{
			Log.DisableSendingEmail = true;
			Log.CloseLog();
		}

		private static string ReadLog()
		{
			// The log is read as big-endian UTF-16; with any other encoding the patterns below
			// would not match.
			return File.ReadAllText(LogFile, Encoding.BigEndianUnicode);
		}

		[Fact]
		public void LogFileHasHeaderStampedLinesAndFooter()
		{
			Log.OpenLog();
			Log.WriteLine("first line");
			Log.CloseLog();
			// Once the log is closed and logging is off, the next write must leave the file
			// untouched.
			Log.LoggingActive = false;
			Log.WriteLine("not logged");

			string log = ReadLog();
			Assert.Matches(@"^-{124}\n\| PingEmailSentinel.Tests v\.1\.0 \(.+\) +\|\n\|     Copyright © Jaltevo +\|\n\| Logging started at \d{4}-\d\d-\d\d \d\d:\d\d +\|\n", log);
			Assert.Matches(@"\n   \[\d\d:\d\d:\d\d\.\d{3}\] first line\n", log);
			Assert.Matches(@"\| Logging closed at \d{4}-\d\d-\d\d \d\d:\d\d:\d\d   \|\n-{40}\n-{120}\n\n$", log);
			Assert.DoesNotContain("not logged", log);
		}

		[Fact]
		public void ErrorsWarningsAndExceptionsAreCountedAndSummarized()
		{
			// Mailing is off, so the error logged here does not lead to a send attempt at close.
			Log.DisableSendingEmail = true;
			Log.OpenLog();
			Log.WriteError("disk full", false, true);
			Log.WriteWarning("slow answer", false);
			Log.WriteException(new InvalidOperationException("outer", new ArgumentException("inner")), false);
			Log.WriteSummaryLine("3 files copied");
			// Two errors: the written error and the exception both count, while the warning counts
			// only as a warning.
			Assert.Equal(2, Log.NumberOfErrorOccured);
			Assert.Equal(1, Log.NumberOfWarningOccured);
			Log.CloseLog();

			string log = ReadLog();
			Assert.Contains("[***ERROR***] disk full", log);
			Assert.Contains("[***WARNING***] slow answer", log);
			Assert.Contains("[***EXCEPTION***] [System.InvalidOperationException] outer", log);
			Assert.Contains("[***EXCEPTION***]  `--> [System.ArgumentException] inner", log);
			Assert.DoesNotContain("Stack Trace", log);
			// Only the error written with its third argument true and the summary line appear
			// between the summary rules.
			Assert.Matches(@"\*+ Summary \*+\n +\* \[\*\*\*ERROR\*\*\*\] disk full\n +\* 3 files copied\n +\*{45}\n", log);
		}

		[Fact]
		public void CloseLogMailsTheLogWithErrors()
		{
			using (SmtpListener smtp = new SmtpListener(2526))
			{
				Log.OpenLog();
				Log.WriteError("disk full", false, true);
				Log.CloseLog();

				string mail = smtp.Messages.Single();
				Assert.Contains("Subject: PingEmailSentinel.Tests v.1.0 Logging *** WITH ERRORS ***", mail);
				Assert.Contains("X-Priority: 1", mail);
				Assert.Matches(@"There were \*\*\* 1 \*\*\* errors detected\.\.\.\n\n +\*+ Summary \*+\n +\* \[\*\*\*ERROR\*\*\*\] disk full", mail);
				// The .txt attachment must equal the file on disk byte for byte, so the mail
				// carries the whole log in its own encoding.
				Assert.Equal(File.ReadAllBytes(LogFile), SmtpListener.Attachment(mail, LogName + ".txt"));
			}
		}

		[Fact]
		public void NoMailWithoutErrorsOrWhenDisabled()
		{
			using (SmtpListener smtp = new SmtpListener(2526))
			{
				Log.OpenLog();
				Log.WriteWarning("slow answer", false);
				Log.CloseLog();
				// The first round has only a warning and sends nothing; the second has an error,
				// but mailing is disabled.
				Log.DisableSendingEmail = true;
				Log.OpenLog();
				Log.WriteError("disk full", false);
				Log.CloseLog();

				Assert.Empty(smtp.Messages);
			}
		}

		[Fact]
		public void LogPastTwoMegabytesIsMailedGzipped()
		{
			using (SmtpListener smtp = new SmtpListener(2526))
			{
				Log.OpenLog();
				// Each line is 100 characters plus an 18-character stamp and a newline: 119
				// characters, or 238 bytes in UTF-16. Over 10,000 lines that is about 2.38 MB,
				// past two megabytes.
				for (int i = 0; i < 10000; i++) Log.WriteLine(new string('x', 100));
				Log.WriteError("disk full", false);
				Log.CloseLog();

				MemoryStream log = new MemoryStream();
				using (GZipStream gz = new GZipStream(new MemoryStream(SmtpListener.Attachment(smtp.Messages.Single(), LogName + ".GZip")), CompressionMode.Decompress))
				{
					gz.CopyTo(log);
				}
				Assert.Equal(File.ReadAllBytes(LogFile), log.ToArray());
			}
		}

		[Fact]
		public void UnreachableSmtpServerIsShownAsExceptionAndLogClosed()
		{
			// No listener is started here, so the mail sent at close cannot be delivered.
			Log.OpenLog();
			Log.WriteError("disk full", false);
			Log.CloseLog();

			Assert.StartsWith("[***EXCEPTION***] [System.Net.Mail.SmtpException]", _Shown.First());
			// The failed send is handed to ShowMessageFunction as an SmtpException, and the log
			// still ends with its footer.
			Assert.EndsWith("----\n\n", ReadLog());
		}

		[Fact]
		public void MessagesGoToShowMessageFunctionOrConsole()
		{
			// With logging off, only calls whose last argument is true are shown.
			Log.LoggingActive = false;
			Log.WriteLine("to the function", true);
			Log.WriteError("not shown", false);
			Assert.Equal(new[] { "to the function" }, _Shown);

			Log.ShowMessageFunction = null;
			TextWriter console = Console.Out;
			StringWriter shown = new StringWriter();
			// Console.Out is swapped and restored in finally, so a failure here cannot leave later
			// output going into this StringWriter.
			Console.SetOut(shown);
			try
			{
				Log.WriteWarning("to the console", true);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Equal("[***WARNING***] to the console" + Environment.NewLine, shown.ToString());
		}
	}
}
