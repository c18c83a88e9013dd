using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Reflection;
using Jaltevo.Tools.Logging.Properties;
using System.Diagnostics;
using System.Xml;

namespace Jaltevo.Tools.Logging
{
	/// <summary>
	/// Class for managing internal logging
	/// </summary>
	public class Log
	{
		#region Delegate and properties for showing messages
		/// <summary>
		/// Delegate for show message method
		/// </summary>
		/// <param name="m">Message to show</param>
		public delegate void ShowMessageDelegate(string m);
		/// <summary>
		/// Gets or sets the function to be used when trying to show a message
		/// </summary>
		/// <value>Delegate function to be used to show messages</value>
		public static ShowMessageDelegate ShowMessageFunction { get; set; }
		#endregion

		#region Internal variables
		/// <summary>
		/// Array of entries for summary at log's file end
		/// </summary>
		private static List<string> _SummaryList = null;
		/// <summary>
		/// Gets the entries for summary at log's file end
		/// </summary>
		/// <value>Generic list for summary entries</value>
		private static List<string> SummaryList
		{
			// Created lazily and not locked here; every caller goes through _SummaryListLock.
			get
			{
				if (_SummaryList == null)
				{
					_SummaryList = new List<string>();
				}
				return _SummaryList;
			}
		}
		/// <summary>
		/// Log mutex lock object
		/// </summary>
		private static object _OpenCloseLock = new object();
		/// <summary>
		/// Summary list lock object
		/// </summary>
		private static object _SummaryListLock = new object();
		/// <summary>
		/// Logging activation pseudo-setting able
		/// </summary>
		private static bool? _LoggingActive = null;
		/// <summary>
		/// Debug mode pseudo-setting able
		/// </summary>
		private static bool? _DebugMode = null;
        /// <summary>
        /// Date of log's beginning
        /// </summary>
        private static DateTime _LogDate;
        /// <summary>
        /// Logging object
        /// </summary>
        private static TextFileLogging _LoggingObject = new TextFileLogging();
        /// <summary>
        /// Calling assembly
        /// </summary>
        private static Assembly _CallingAssembly = null;
        /// <summary>
		/// Gets or sets the logging setting's state
		/// </summary>
		/// <value>Value for pseudo-setting logging activation</value>
		public static bool LoggingActive
		{
			// An explicit assignment wins for the rest of the process; until then the config
			// setting is read on every access.
			get
			{
				if (_LoggingActive.HasValue)
				{
					return _LoggingActive.Value;
				}
				return Settings.Default.LoggingActive;
			}
			set
			{
				_LoggingActive = value;
			}
        }
        
        /// <summary>
		/// Gets or sets whether sending emails is disabled
		/// </summary>
		/// <value>Value for disabling email sending</value>
		public static bool DisableSendingEmail { get; set; }

		/// <summary>
		/// Gets or sets no task required setting's state
		/// </summary>
		/// <value>Value for pseudo-setting no task required in underlying app</value>
		public static bool NoTaskRequiredInUnderlyingApp { get; set; }

		/// <summary>
		/// Gets or sets the debug mode's setting state
		/// </summary>
		/// <value>Value for pseudo-setting debug mode</value>
		public static bool DebugMode
		{
			// Same override rule as LoggingActive: once set, the config value is no longer
			// consulted.
			get
			{
				if (_DebugMode.HasValue)
				{
					return _DebugMode.Value;
				}
				return Settings.Default.DebugMode;
			}
			set
			{
				_DebugMode = value;
			}
		}
		/// <summary>
		/// Gets or sets [hard reset] the nb of errors occured
		/// </summary>
		/// <value>Number of errors</value>
		public static int NumberOfErrorOccured { get; set; }
		/// <summary>
		/// Gets or sets [hard reset] the nb of warning occured
		/// </summary>
		/// <value>Number of warnings</value>
		public static int NumberOfWarningOccured { get; set; }


        /// <summary>
        /// Gets or sets the assembly to log
        /// </summary>
        public static Assembly CallingAssembly
        {
            get
            {
                // Resolved from the stack once, on first read, then cached. Assigning null makes
                // the next read resolve it again from whoever is calling at that moment.
                if (_CallingAssembly == null)
                {
                    _CallingAssembly = GetCallingAssembly();
                }
                return _CallingAssembly; 
            }
            set
            {
                _CallingAssembly = value;
            }
        }
		#endregion

        #region Open and Ensure opened log operations
		/// <summary>
		/// Opens the log file, create a one if not exists
		/// </summary>
		public static void OpenLog()
		{
			if (LoggingActive)
			{
				EnsureLogOpen();
			}
		}
		/// <summary>
		/// Ensures that logging is open
		/// </summary>
		private static void EnsureLogOpen()
		{
			// Unlocked check keeps every write from taking the lock; the second check inside is
			// needed because another thread may have opened the log while this one waited.
			if (_LoggingObject.IsLogOpen) return;

			lock (_OpenCloseLock)
			{
				if (_LoggingObject.IsLogOpen) return;

				// Opens log, and set default variables
				_LogDate = DateTime.Now.Date;
				// Counters and summary are reset on every open, so after a day rollover the new
				// file and its mail only report that day's events.
				NumberOfErrorOccured = 0;
				NumberOfWarningOccured = 0;

				// Clears entries list
				lock (_SummaryListLock)
				{
					// Lock order is always _OpenCloseLock, then _SummaryListLock.
					SummaryList.Clear();
				}

				// Ensure the text file handle logging is open
				_LoggingObject.EnsureLogOpen();

				// Then logs current settings
				LogCurrentSettings();
			}
		}
        #endregion

		/// <summary>
		/// Gets the calling assembly by browsing stack trace
		/// </summary>
		/// <returns>Calling <see cref="Assembly"/></returns>
		private static Assembly GetCallingAssembly()
		{
			// Walks frames from innermost outward and returns the first method whose reflected
			// type belongs to another assembly; if every frame is in this assembly, this assembly
			// is returned.
			Assembly ass;
			StackTrace st = new StackTrace();
			
			// first one is official assembly in stack trace, being ours...
			ass = Assembly.GetExecutingAssembly();

            for (int frame = 0; frame < st.FrameCount; frame++)
			{
				StackFrame sf = st.GetFrame(frame);
				MethodBase mi = sf.GetMethod();

				if (mi != null)
				{
					Type t = mi.ReflectedType;

					// Now, as soon as we get another assembly than our, it breaks and return it...
					if (t.Assembly != null && t.Assembly != ass)
						return t.Assembly;
				}
			}
			return ass;
		}

        /// <summary>
        /// Shows a message, use <see cref="ShowMessageFunction"/> if set, else, use Console.WriteLine
        /// </summary>
        /// <param name="m">Message to show</param>
		public static void ShowMessage(string m)
		{
			// The config switch silences both the delegate and the console; nothing is shown
			// either way.
			if (Settings.Default.DisableShowMessage) return;

			if (ShowMessageFunction != null)
			{
				ShowMessageFunction(m);
			}
			else
			{
                Console.WriteLine(m);
			}
		}

        #region Write to log
        /// <summary>
        /// Writes an empty line to log
        /// </summary>
        public static void WriteLine()
        {
            // Null is passed through to mean a blank line; it also reaches ShowMessage and the
            // summary as null if those are requested.
            WriteLine(null);
        }
		/// <summary>
		/// Writes log entry line only in log
		/// </summary>
		/// <param name="s">Line to write</param>
		public static void WriteLine(string s)
		{
			WriteLine(s, false);
		}
        /// <summary>
        /// Writes log entry line in log and optionnaly in console or gui app
        /// </summary>
        /// <param name="s">Line to write</param>
        /// <param name="OutputToShowMessage">Write line in console or gui app</param>
        public static void WriteLine(string s, bool OutputToShowMessage)
        {
            WriteLine(s, OutputToShowMessage, null);
        }
        /// <summary>
        /// Writes log entry line in log and optionnaly in console or gui app
        /// </summary>
        /// <param name="s">Line to write</param>
        /// <param name="OutputToShowMessage">Write line in console or gui app</param>
        /// <param name="WriteToSummary">Write line in summary at end</param>
        public static void WriteLine(string s, bool OutputToShowMessage, bool? WriteToSummary)
        {
            // With logging inactive nothing is written to file, but ShowMessage and the summary
            // are still fed below.
            if (LoggingActive)
            {
                EnsureLogOpen();

                // _LogDate was set by the open above. A date change closes the old file (summary
                // written, mails sent) and opens a new one named with the new date, resetting
                // counters.
                if (_LogDate != DateTime.Now.Date)
                {
                    // New day = new log
                    CloseLog();
                    OpenLog();
                }

                // Write to log file if open
				if (s == null)
				{
					_LoggingObject.WriteLine();
				}
				else
				{
					// Continuation lines are indented so only the first line carries the timestamp
					// prefix; "a\r\nb" becomes "a\r\n   b".
					s = s.Replace(Environment.NewLine, Environment.NewLine + "   ");
					_LoggingObject.WriteLine(s);
				}
            }

            // Show message if requested
            if (OutputToShowMessage) ShowMessage(s);
            // Null is treated like false.
            if (WriteToSummary.HasValue && WriteToSummary.Value) WriteSummaryLine(s);
        }
		/// <summary>
		/// Writes an error to log, optionnaly in console or gui app
		/// </summary>
		/// <param name="s">Error entry to write</param>
		/// <param name="OutputToShowMessage">Write line in console or gui app</param>
        public static void WriteError(string s, bool OutputToShowMessage)
        {
            WriteError(s, OutputToShowMessage, null);
        }
        /// <summary>
        /// Writes an error to log and optional show in summary, optional also show in console or gui app
        /// </summary>
        /// <param name="s">Error entry to write</param>
        /// <param name="OutputToShowMessage">Write line in console or gui app</param>
        /// <param name="WriteToSummary">Write line in summary at end</param>
        public static void WriteError(string s, bool OutputToShowMessage, bool? WriteToSummary)
        {
            // Counted even when logging is inactive. Null WriteToSummary falls back to
            // IncludeBasicErrorInSummary; an explicit true or false overrides it.
            NumberOfErrorOccured++;
            // If custom settings, we prefer it first
            WriteLine(string.Format("[***ERROR***] {0}", s), OutputToShowMessage, WriteToSummary.HasValue ? WriteToSummary : Settings.Default.IncludeBasicErrorInSummary);
        }
		/// <summary>
		/// Writes a warning to log and optional show in summary, optional also show in console or gui app
		/// </summary>
		/// <param name="s">Warning entry to write</param>
		/// <param name="OutputToShowMessage">Write line in console or gui app</param>
        public static void WriteWarning(string s, bool OutputToShowMessage)
        {
            WriteWarning(s, OutputToShowMessage, null);
		}
		/// <summary>
		/// Writes a warning to log and optional show in summary, optional also show in console or gui app
		/// </summary>
		/// <param name="s">Warning entry to write</param>
		/// <param name="OutputToShowMessage">Write line in console or gui app</param>
        /// <param name="WriteToSummary">Write line in summary at end</param>
        public static void WriteWarning(string s, bool OutputToShowMessage, bool? WriteToSummary)
        {
            // Warnings use the same IncludeBasicErrorInSummary fallback as errors; there is no
            // separate warning setting.
            NumberOfWarningOccured++;
            // If custom settings, we prefer it first
            WriteLine(string.Format("[***WARNING***] {0}", s), OutputToShowMessage, WriteToSummary.HasValue ? WriteToSummary : Settings.Default.IncludeBasicErrorInSummary);
        }

		/// <summary>
		/// Writes an exception to log and optional show in summary, optional also show in console or gui app
		/// </summary>
		/// <param name="e">Exception entry to write</param>
		/// <param name="OutputToShowMessage">Write line in console or gui app</param>
		public static void WriteException(Exception e, bool OutputToShowMessage)
		{
			// This overload always counts the exception as an error.
			WriteException(e, OutputToShowMessage, true);
		}
		/// <summary>
		/// Writes an exception to log and optional show in summary, optional also show in console or gui app
		/// </summary>
		/// <param name="e">Exception entry to write</param>
		/// <param name="OutputToShowMessage">Write line in console or gui app</param>
        /// <param name="CountAsError">Increments error counter</param>
        public static void WriteException(Exception e, bool OutputToShowMessage, bool CountAsError)
        {
            if (CountAsError)
            {
                NumberOfErrorOccured++;
            }

			// The summary here is driven only by IncludeBasicErrorInSummary. Stack traces are
			// written only in debug mode and never shown, since OutputToShowMessage is not passed
			// on.
			WriteLine(string.Format("[***EXCEPTION***] [{0}] {1}", e.GetType(), e.Message), OutputToShowMessage);
            if (Settings.Default.IncludeBasicErrorInSummary) WriteSummaryLine(string.Format("[***EXCEPTION***] {0}", e.Message));
			if (DebugMode) WriteLine(string.Format("[***EXCEPTION***] Stack Trace : {0}{1}", Environment.NewLine, e.StackTrace));

			// Each inner exception gets its own line with the "`-->" marker, but the error counter
			// rises only once per call, whatever the chain depth.
			Exception inner = e;
			while ((inner = inner.InnerException) != null)
            {
				WriteLine(string.Format("[***EXCEPTION***]  `--> [{0}] {1}", inner.GetType(), inner.Message), OutputToShowMessage);
                if (Settings.Default.IncludeBasicErrorInSummary) WriteSummaryLine(string.Format("[***EXCEPTION***]  `--> {0}", inner.Message));
				if (DebugMode) WriteLine(string.Format("[***EXCEPTION***] Stack Trace : {0}{1}", Environment.NewLine, inner.StackTrace));
            }
        }

        /// <summary>
        /// Writes summary line in memory list
        /// </summary>
        /// <param name="s">Summary line entry to write</param>
        public static void WriteSummaryLine(string s)
        {
			// Works while the log is closed too; those entries are discarded by the Clear at the
			// next open.
			lock (_SummaryListLock)
			{
				SummaryList.Add(s);
			}
		}
		#endregion

		#region Close log operations
        /// <summary>
		/// Closes the log file
		/// </summary>
		public static void CloseLog()
		{
            // When LoggingActive reads false this returns without closing, even if a file is still
            // open.
            if (!LoggingActive) return;
			if (!_LoggingObject.IsLogOpen) return;

			lock (_OpenCloseLock)
			{
				if (!_LoggingObject.IsLogOpen) return;

				// Summary goes into the file before it closes. The path comes back only after the
				// writer is closed, so the attached file is complete.
				_LoggingObject.WriteLine(GetSummaryText());
				SendLoggingMails(_LoggingObject.CloseLogFile());
			}
		}
		#endregion

		#region Logging manager's configuration logging
		/// <summary>
		/// Logs current settings
		/// </summary>
		private static void LogCurrentSettings()
		{
			// Only runs in debug mode; otherwise no settings block is written.
			if (DebugMode)
			{
                ConfigurationSection css;
                List<string> startupLogEntries = new List<string>();
                // 21 dashes plus " Current Settings " (18 chars) plus 21 dashes make 60, matching
                // the 60-dash closing line.
                startupLogEntries.Add(string.Format("{0} Current Settings {0}", new string('-', 21)));

                startupLogEntries.Add("-- Mail Settings :");
                // A failure reading mail settings is logged as text and does not stop the rest of
                // the block.
                try
                {
                    foreach (KeyValueConfigurationElement kv in GetMailSettings())
                    {
                        startupLogEntries.Add(string.Format("{0} : {1}", kv.Key, kv.Value));
                    }
                }
                catch (Exception e)
                {
                    startupLogEntries.Add("An error occured while trying to get Mail Settings !");
                    startupLogEntries.Add(string.Format(@"The error was ""{0}""", e.Message));
                }

				startupLogEntries.Add("-- Connection Strings :");
				css = ConfigurationManager.GetSection("connectionStrings") as ConfigurationSection;
                // For a protected section only the name and data source are written; otherwise the
                // full string is written with the password masked.
                if (css.SectionInformation.IsProtected)
                {
                    foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
                    {
                        DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
                        try
                        {
                            // Parse failures are ignored; the builder stays empty, so only the
                            // name (and an empty string in the unprotected branch) is written.
                            csb.ConnectionString = cs.ConnectionString;
                        }
                        catch (Exception) { }

                        if (csb.ContainsKey("DataSource"))
                        {
                            startupLogEntries.Add(string.Format("{0} : [ENCRYPTED] DataSource = {1}", cs.Name, csb["DataSource"]));
                        }
                        else if (csb.ContainsKey("Data Source"))
                        {
                            startupLogEntries.Add(string.Format("{0} : [ENCRYPTED] Data Source = {1}", cs.Name, csb["Data Source"]));
                        }
                        else
                        {
                            startupLogEntries.Add(string.Format("{0} : [ENCRYPTED]", cs.Name));
                        }

                    }
                }
                else
                {
					foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
					{
						DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
						try
						{
							csb.ConnectionString = cs.ConnectionString;
						}
						catch (Exception) { }

						// Hide passwords in log
						foreach (string key in new string[] { "Password", "Pwd" })
						{
							// Both spellings are checked because either key may appear; no other
							// key is masked.
							if (csb.ContainsKey(key)) csb[key] = "*****";
						}
						startupLogEntries.Add(string.Format("{0} : {1}", cs.Name, csb.ConnectionString));
					}
                }

                startupLogEntries.Add("-- Application Settings :");
                try
                {
                    foreach (KeyValueConfigurationElement kv in GetAssemblyApplicationSettings())
                    {
                        startupLogEntries.Add(string.Format("{0} : {1}", kv.Key, kv.Value));
                    }
                }
                catch (Exception e)
                {
                    startupLogEntries.Add("An error occured while trying to get Application Settings !");
                    startupLogEntries.Add(string.Format(@"The error was ""{0}""", e.Message));
                }

				startupLogEntries.Add(new string('-', 60));
				// TextFileLogging writes a null entry as a bare blank line without timestamp.
				startupLogEntries.Add(null); // New line

				// Written as one array so the whole block is emitted under a single lock, not
				// interleaved with other threads.
				_LoggingObject.WriteLine(startupLogEntries.ToArray());
			}
        }


        /// <summary>
        /// Gets Application Settings in reader friendly list
        /// </summary>
        /// <returns>Formated list of Application Settings</returns>
        private static KeyValueConfigurationCollection GetAssemblyApplicationSettings()
        {
            // The raw config XML is read so every settings group under applicationSettings and
            // userSettings can be listed. With XmlResolver null no external resources are fetched
            // while loading.
            Configuration config = OpenCurrentConfig();
            XmlDocument config_doc = new XmlDocument();
            config_doc.XmlResolver = null;
            config_doc.Load(config.FilePath);
            KeyValueConfigurationCollection kvcc = new KeyValueConfigurationCollection();

            foreach (string s in new string[] { "applicationSettings", "userSettings" })
            {
                // "//" matches these sections at any depth under configuration.
                XmlNode node = config_doc.SelectSingleNode("//configuration//" + s);
                if (node != null)
                {
                    try
                    {
                        if (node.HasChildNodes)
                        {
                            foreach (XmlNode curNode in node.ChildNodes)
                            {
                                if (curNode.HasChildNodes)
                                {
                                    foreach (XmlNode curSubNode in curNode.ChildNodes)
                                    {
                                        // Only nodes with attributes are read, and the first
                                        // attribute is taken as the setting name. Key example:
                                        // group element "A.Settings" with name="DebugMode" gives
                                        // "A.Settings.DebugMode".
                                        if (curSubNode != null && curSubNode.Attributes.Count > 0)
                                        {
                                            // A StringCollection value serialized as ArrayOfString
                                            // produces one Add per string, all under the same key.
                                            if (curSubNode.SelectNodes(".//ArrayOfString").Count > 0)
                                            {
                                                foreach (XmlNode i in curSubNode.SelectNodes(".//string"))
                                                {
                                                    kvcc.Add(string.Format("{0}.{1}", curNode.LocalName, curSubNode.Attributes[0].Value), i.InnerText);
                                                }
                                            }
                                            else
                                            {
                                                kvcc.Add(string.Format("{0}.{1}", curNode.LocalName, curSubNode.Attributes[0].Value), curSubNode.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { throw; }
                }
            }
            return kvcc;
        }

        /// <summary>
        /// Gets Mail Settings in reader friendly list
        /// </summary>
        /// <returns>Formated list of Mail Settings</returns>
        private static KeyValueConfigurationCollection GetMailSettings()
        {
            Configuration config = OpenCurrentConfig();
            KeyValueConfigurationCollection kvcc = new KeyValueConfigurationCollection();

            // Null when the section group is absent; then the collection is returned empty. Only
            // sender and host are listed.
            System.Net.Configuration.MailSettingsSectionGroup mailSettings = config.GetSectionGroup("system.net/mailSettings") as System.Net.Configuration.MailSettingsSectionGroup;
            if (mailSettings != null)
            {
                kvcc.Add("mailSettings.smtp.from", mailSettings.Smtp.From);
                kvcc.Add("mailSettings.smtp.network.host", mailSettings.Smtp.Network.Host);
            }

            return kvcc;
        }

        /// <summary>
        /// Gets current configuration in web or exe application
        /// </summary>
        /// <returns>A <see cref="Configuration"/> object</returns>
        private static Configuration OpenCurrentConfig()
        {
            // GetEntryAssembly is null under an ASP.NET host, so the web configuration at the
            // application root is used instead.
            Assembly ea = Assembly.GetEntryAssembly();

            if (ea != null)
            {
                return ConfigurationManager.OpenExeConfiguration(ea.Location);
            }
            else
            {
                return System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            }
        }
		#endregion

		#region Mail sending
		#region Global sending functions
		/// <summary>
		/// Sends all logging mails if logging conditions are met
		/// </summary>
		/// <param name="lastLogFilenameWithFullPath">Log file name with path to attach in mails</param>
		private static void SendLoggingMails(string lastLogFilenameWithFullPath)
		{
			// Gates run in order: global disable first, then the no-error rules, then the error
			// rule. Warnings alone do not count as errors, so a run with only warnings follows the
			// no-error rules.
			List<Attachment> lAtt = null;

			// If disable sending is true, return.
			if (DisableSendingEmail) return;

			// If no error occured AND not enable when no error, then return
			if (NumberOfErrorOccured == 0 && !Settings.Default.EnableEmailWhenNoError) return;

            // If no error occured AND no task required setting is true AND prevent email when no task required is true, then return
            if (NumberOfErrorOccured == 0 && NoTaskRequiredInUnderlyingApp && Settings.Default.PreventEmailWhenNoTaskRequired) return;

			// If errors occured AND not enable when error, then return
			if (NumberOfErrorOccured != 0 && !Settings.Default.EnableEmailWhenErrors) return;

			// We can send mail, do it
			try
			{
				// One mail per recipient, each with a freshly created attachment, because
				// attachments are disposed after every send.
				foreach (string recipient in Settings.Default.EmailRecipients)
				{
					lAtt = new List<Attachment>();
					// Attach log file
					Attachment attTextFile = CreateAttachmentLog(lastLogFilenameWithFullPath);
					lAtt.Add(attTextFile); // Add attachment to list, to dispose it on finished

					// Priority follows severity: errors High, warnings only Normal, otherwise Low.
					if (NumberOfErrorOccured != 0)
					{
						// Sends mail with errors
						SendIndividualMail("Logging", recipient, string.Format("{0} Logging *** WITH ERRORS ***", ApplicationInfo.GetShortAssemblyName(Log.CallingAssembly)), string.Format("There were *** {0} *** errors detected...{1}{2}", NumberOfErrorOccured, Environment.NewLine, GetSummaryText()), MailPriority.High, lAtt);
					}
					else if (NumberOfWarningOccured != 0)
					{
						// Sends mail with warnings
						SendIndividualMail("Logging", recipient, string.Format("{0} Logging *** WITH WARNINGS ***", ApplicationInfo.GetShortAssemblyName(Log.CallingAssembly)), string.Format("There were *** {0} *** warnings detected...{1}{2}", NumberOfWarningOccured, Environment.NewLine, GetSummaryText()), MailPriority.Normal, lAtt);
					}
					else
					{
						// Sends mail without any error or warning
						SendIndividualMail("Logging", recipient, string.Format("{0} Logging", ApplicationInfo.GetShortAssemblyName(Log.CallingAssembly)), string.Format("There were no errors detected...{0}{1}", Environment.NewLine, GetSummaryText()), MailPriority.Low, lAtt);
					}

					// Dispose all attachments in list (disposing text file)
					foreach (Attachment att in lAtt)
					{
						att.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				// Dispose all attachments in list (disposing text file)
				foreach (Attachment att in lAtt)
				{
					// The file was already closed by CloseLogFile, so WriteException reopens a log
					// (counters and summary reset) and CloseLog closes it again; re-entering
					// _OpenCloseLock on the same thread is allowed. The disable flag keeps that
					// second close from mailing.
					att.Dispose();
				}

				// No way to use normal error logging.. It is reported to console and continue
				WriteException(e, true);
				// Disable any mail sending
				DisableSendingEmail = true;
				// Close log, if error occuring, it will be in console only
				CloseLog();
				// Re-allows sending email
				DisableSendingEmail = false;
			}
		}
		/// <summary>
		/// Sends an email to the specified target
		/// </summary>
		/// <param name="RecipientName">Name of recipient (if more than one word, use speech marks)</param>
		/// <param name="RecipientEMail">Email address of recipient (e.g: someone@example.com)</param>
		/// <param name="Subject">Subject of email</param>
		/// <param name="BodyString">Body content of email</param>
		/// <param name="Priority">High, Normal or Low</param>
		/// <param name="ListAttachments">Generic list of attachments to add to mail</param>
		/// <returns>True if succuess.</returns>
		private static bool SendIndividualMail(string RecipientName, string RecipientEMail, string Subject, string BodyString, MailPriority Priority, List<Attachment> ListAttachments)
		{
			// Sender and SMTP host are not set here; the parameterless MailMessage and SmtpClient
			// constructors take them from system.net/mailSettings in the config file.
			MailMessage msg = new MailMessage();
			SmtpClient smtp = new SmtpClient();

			// To (mail recipient)
			msg.To.Add(new MailAddress(RecipientName == null ? RecipientEMail : string.Format("{0} <{1}>", RecipientName, RecipientEMail)));

			// Subject
			msg.Subject = Subject;

			// Body
			msg.Body = BodyString;
			msg.IsBodyHtml = false;
			msg.Priority = Priority;

			// Add attachments
			foreach (Attachment att in ListAttachments)
			{
				msg.Attachments.Add(att);
			}

			// Send message!
			smtp.Send(msg);

			// Dispose all attachments in list
			foreach (Attachment att in ListAttachments)
			{
				att.Dispose();
			}

            // Always true when reached; any failure surfaces as an exception from Send.
            return true;
        }
		#endregion

		#region Additionnal functions
		/// <summary>
		/// Gets a text summary of errors and warnings
		/// </summary>
		/// <returns>Summarized error string</returns>
		private static string GetSummaryText()
		{
			// Stays null when there are no entries; TextFileLogging writes that as a blank line
			// and string.Format renders it as empty text in mail bodies.
			string s = null;
			lock (_SummaryListLock)
			{
				if (SummaryList.Count > 0)
				{
					s += Environment.NewLine;
					s += "  ****************** Summary ******************" + Environment.NewLine;
					foreach (string e in SummaryList)
					{
						s += string.Format("  * {0}{1}", e, Environment.NewLine);
					}
					s += "  *********************************************" + Environment.NewLine;
				}
			}
			return s;
		}
		/// <summary>
		/// Creates a log attachment for mail message
		/// </summary>
		/// <param name="Filename">Filename of attachment to attach to mail</param>
		/// <returns>A valide <see cref="Attachment"/></returns>
		private static Attachment CreateAttachmentLog(string Filename)
		{
			Attachment att;

			// Threshold 2097152 bytes is 2 MiB; larger logs are gzip-compressed into memory before
			// attaching.
			FileInfo f = new FileInfo(Filename);
			// If file too big, compress it otherwise it could not be sent...
			if (f.Length > 2097152)
			{
				byte[] buffer = new byte[1024];
				int bytesRead;
				FileStream destination;
				MemoryStream res = new MemoryStream();

				// Opens source file and compressed destination
				destination = File.Open(Filename, FileMode.Open);
				// leaveOpen is true so closing the GZipStream flushes the gzip trailer without
				// closing the memory stream the attachment reads from.
				GZipStream compressionStream = new GZipStream(res, System.IO.Compression.CompressionMode.Compress, true);

				while ((bytesRead = destination.Read(buffer, 0, buffer.Length)) > 0)
				{
					compressionStream.Write(buffer, 0, bytesRead);
				}

				// Close compress stream and prepare memory stream for email
				compressionStream.Close();
				// Compression must be closed before rewinding, or the attachment would miss the
				// final block; the rewind makes the attachment read from the start.
				res.Seek(0, SeekOrigin.Begin);

				// Example: "app.log" is attached as "app.log.GZip".
				att = new Attachment(res, string.Format("{0}.GZip", Path.GetFileName(Filename)));

				destination.Close();
				return att;
			}
			else
			{
				// Small logs are attached by path and get ".txt" appended, e.g. "app.log" becomes
				// "app.log.txt".
				att = new Attachment(Filename);
				att.Name = string.Format("{0}.txt", att.Name);
			}

			// Return attachment for email
			return att;
		}
		#endregion
		#endregion
	}
}
