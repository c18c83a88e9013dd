using System;
using System.Linq;
using System.Text;
using System.IO;
using Jaltevo.Tools.Logging.Properties;

namespace Jaltevo.Tools.Logging
{
	/// <summary>
	/// Owns a single log writer; opening, writing and closing are all serialized on
	/// _LogWriterAccessLock.
	/// </summary>
	internal class TextFileLogging
	{
		/// <summary>
		/// Thread safe lock for log-file-writing
		/// </summary>
		private object _LogWriterAccessLock = new object();
		/// <summary>
		/// The output [writing] stream
		/// </summary>
		private TextWriter _LogWriter;
		/// <summary>
		/// Gets or sets the log file name of the last log
		/// </summary>
		/// <value>
		/// Written log file name
		/// </value>
        internal string LastLogFilenameWithFullPath { get; set; }

		/// <summary>
		/// Gets whether the log is open or not
		/// </summary>
		internal bool IsLogOpen
		{
			get
			{
				// Open means only that a writer exists; CloseLogFile sets it back to null.
				return _LogWriter != null;
			}
		}

		#region Opening log's operations
		/// <summary>
		/// Ensure that the log file is open by calling <see cref="EnsureLogOpenNoLock"/>
		/// </summary>
		internal void EnsureLogOpen()
		{
			// Avoid to open two times logs at the same time from two differents threads
            lock (_LogWriterAccessLock)
			{
				// The lock is re-entrant, so this is also safe to call from WriteLine, which
				// already holds it.
				EnsureLogOpenNoLock();
			}
		}
		/// <summary>
		/// Ensures that the log is open (No thread protection)
		/// </summary>
		private void EnsureLogOpenNoLock()
		{
			if (_LogWriter != null) return;
			
			if (!Directory.Exists(Settings.Default.LogDirectory))
			{
                Directory.CreateDirectory(Settings.Default.LogDirectory);
			}

			// LogFilename is a format string whose {0} receives the date as yyyyMMdd;
			// "Log_{0}.log" gives "Log_" plus eight digits plus ".log".
			LastLogFilenameWithFullPath = Path.Combine(Settings.Default.LogDirectory, string.Format(Settings.Default.LogFilename, DateTime.Now.ToString("yyyyMMdd")));
			// Tries 100 times to create a log file if file cannot be opened
			for (int i = 0; i < 100; i++)
			{
				// Only IOException triggers a retry, with "(i)" appended after the whole name,
				// e.g. "Log_….log(0)". Other exceptions propagate, and after 100 failures the
				// IOException below is thrown.
				try
				{
					// Big endian unicode, because of french accentuated characters
					_LogWriter = TextWriter.Synchronized(new StreamWriter(LastLogFilenameWithFullPath, true, Encoding.BigEndianUnicode));
				}
				catch (IOException) { }

				// If log's not null, we create one: return!
				if (_LogWriter != null)
				{
					break;
				}

				// Else we changes filename
				LastLogFilenameWithFullPath = Path.Combine(Settings.Default.LogDirectory, string.Format("{0}({1})", string.Format(Settings.Default.LogFilename, DateTime.Now.ToString("yyyyMMdd")), i));
			}

			// If log's not open, we cannot write logs!
			if (!IsLogOpen)
			{

				throw new IOException("Cannot create a log file for writing.");
			}


            // Write header
			_LogWriter.WriteLine(new string('-', 124));
            // Header rows are 124 chars wide: "| " plus a field padded to 120 plus " |"; longer
            // values are not cut, so the right edge shifts.
            _LogWriter.WriteLine(string.Format("| {0,-120} |", ApplicationInfo.GetShortAssemblyNameWithDate(Log.CallingAssembly)));
            _LogWriter.WriteLine(string.Format("|     {0,-116} |", ApplicationInfo.GetAssemblyCopyrightAttribute(Log.CallingAssembly)));
			_LogWriter.WriteLine(string.Format("| Logging started at {0,-101:yyyy-MM-dd HH:mm} |", DateTime.Now));
			_LogWriter.WriteLine(new string('-', 124));
			_LogWriter.WriteLine();
		}
		#endregion

		#region Write-To-Log operations
        /// <summary>
        /// Writes an empty line to log
        /// </summary>
        internal void WriteLine()
        {
            // An array holding one null entry, which prints as a blank line without timestamp.
            WriteLine(new string[1]);
        }
		/// <summary>
		/// Writes a line to log
		/// </summary>
		/// <param name="s">Line to add to log</param>
		internal void WriteLine(string s)
		{
			WriteLine(new string[] { s });
		}
		/// <summary>
		/// Writes one ore more lines to log
		/// </summary>
		/// <param name="sArray">Table of log entries to add to log</param>
		internal void WriteLine(string[] sArray)
		{
			// Avoid two operations in the same time
			lock (_LogWriterAccessLock)
			{
				// A write after CloseLogFile silently opens a new file, header included.
				EnsureLogOpen();

				foreach (string s in sArray)
				{
					if (s == null)
                    {
                        _LogWriter.WriteLine();
                    }
                    else if (Settings.Default.IncludeThreadId)
                    {
                        _LogWriter.WriteLine(string.Format("   [{0:HH:mm:ss.fff}] [Thread={1}] {2}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, s));
                    }
                    else
                    {
					    _LogWriter.WriteLine(string.Format("   [{0:HH:mm:ss.fff}] {1}", DateTime.Now, s));
                    }
				}
				// Flushed after each batch so entries reach disk even if the process ends without
				// closing.
				_LogWriter.Flush();
			}
		}
		#endregion

		#region Closes log operations
		/// <summary>
		/// Closes the log file
		/// </summary>
		/// <returns>Filename of last written log</returns>
		internal string CloseLogFile()
		{
			// Avoid two operations in the same time
			lock (_LogWriterAccessLock)
			{
				// Requires an open writer; callers must check IsLogOpen first.
				_LogWriter.WriteLine();
				_LogWriter.WriteLine(new string('-', 40));
				_LogWriter.WriteLine(string.Format("| Logging closed at {0:yyyy-MM-dd HH:mm:ss}   |", DateTime.Now));
				_LogWriter.WriteLine(new string('-', 40));
				_LogWriter.WriteLine(new string('-', 120));
				_LogWriter.WriteLine();
				_LogWriter.Close();
				_LogWriter = null;
				return LastLogFilenameWithFullPath;
			}
		}
		#endregion
	}
}
