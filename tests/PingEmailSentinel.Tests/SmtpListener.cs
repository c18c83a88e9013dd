/*
 * Accepts SMTP connections on a background thread, one at a time. It answers commands with success
 * replies and keeps the lines between DATA and a lone dot as one message. Tests start it before
 * the code that mails, read Messages afterwards, and dispose it to stop listening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PingEmailSentinel.Tests
{
	/// <summary>
	/// Minimal SMTP server on loopback: keeps the text of each message it receives
	/// </summary>
	internal class SmtpListener : IDisposable
	{
		private readonly TcpListener _Listener;
		/// <summary>
		/// Messages received (headers and body, as sent after DATA)
		/// </summary>
		internal readonly List<string> Messages = new List<string>();

		/// <summary>
		/// Reads the bound port, so a listener made with port 0 reports the port the system chose.
		/// </summary>
		internal int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

		internal SmtpListener(int port)
		{
			_Listener = new TcpListener(IPAddress.Loopback, port);
			_Listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					// Clients are served one after another; a second connection waits until the
					// first one closes.
					using (TcpClient client = _Listener.AcceptTcpClient())
					{
						StreamReader reader = new StreamReader(client.GetStream());
						StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
						StringBuilder data = null;
						string line;
						writer.WriteLine("220 localhost");
						while ((line = reader.ReadLine()) != null)
						{
							if (data != null && line != ".")
							{
								// AppendLine adds Environment.NewLine, so on Linux stored messages
								// use bare newlines, as the tests' patterns expect.
								data.AppendLine(line);
								continue;
							}
							if (data != null)
							{
								lock (Messages) Messages.Add(data.ToString());
								data = null;
							}
							else if (line.StartsWith("DATA"))
							{
								data = new StringBuilder();
								writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
								continue;
							}
							// Commands other than DATA and QUIT, and the end of each message, all
							// get 250.
							writer.WriteLine(line.StartsWith("QUIT") ? "221 Bye" : "250 OK");
						}
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Gets the decoded content of the attachment named <paramref name="name"/> in a message
		/// </summary>
		internal static byte[] Attachment(string message, string name)
		{
			// The base64 body starts after the filename line and a blank line. It runs until a
			// character outside base64 and newline, such as the dashes of the next boundary.
			// FromBase64String skips the embedded newlines.
			Match m = Regex.Match(message, "filename=" + Regex.Escape(name) + @"\n\n([A-Za-z0-9+/=\n]+)");
			Assert.True(m.Success, "No attachment " + name);
			return Convert.FromBase64String(m.Groups[1].Value);
		}

		public void Dispose()
		{
			// Stopping the listener makes the pending accept throw, which Serve catches to end its
			// thread.
			_Listener.Stop();
		}
	}
}
