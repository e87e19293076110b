/*
 * Writes playback log messages in one chosen format and, when a mailslot is given, also forwards
 * each one to an IDE over its pipe. The constructor picks the format, opens the output and writes
 * any opening header; messages made by CreateMessage then go through Write, which picks ToHtml,
 * ToLine or ToXml by format. A process-exit hook closes the writer and appends the matching
 * closing footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;

using Privaro.Test.Ft.Application;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// A playback log in one format: html (log.html), text (log.txt), TPTP (log.execution), an
	/// extension type (log.&lt;type&gt;, XML), TestManager (lines to its connection) or none. Each
	/// message is written and flushed as it comes, and copied to the log mailslot when one is set.
	/// </summary>
	public class Log : ILog
	{
		/// <summary>
		/// Write casts to this class, so only messages returned by CreateMessage can be written.
		/// </summary>
		private class LogMessage : ILogMessage
		{
			public LogType type;
			public LogEvent logEvent;
			public String headline;
			/// <summary>
			/// A list rather than a dictionary, so repeated names are all kept, in the order they
			/// were set.
			/// </summary>
			public List<KeyValuePair<String, String>> properties = new List<KeyValuePair<String, String>>();

			public void SetProperty(String name, String value)
			{
				properties.Add(new KeyValuePair<String, String>(name, value));
			}
		}

		private String format;
		private TextWriter writer;
		private String mailslot;
		private String footer = "";

		/// <summary>
		/// A file log in &lt;folder&gt;; an unknown format writes html.
		/// </summary>
		public Log(String format, String folder, String mailslot)
		{
			this.mailslot = mailslot;
			// For "none" nothing is opened: format and writer stay null, and Write only forwards
			// to the mailslot.
			if (format.Equals("none"))
				return;
			this.format = (format.Equals("text") || format.Equals("TPTP") || LogExtensionUtil.IsLogExtensionLoaded(format)) ? format : "html";
			Directory.CreateDirectory(folder);
			// For example "TPTP" gives log.execution, "text" gives log.txt, and html or a loaded
			// extension "xyz" gives log.html or log.xyz.
			String extension = this.format.Equals("text") ? "txt" : this.format.Equals("TPTP") ? "execution" : this.format;
			Open(new StreamWriter(Path.Combine(folder, "log." + extension)));
			String name = Path.GetFileName(folder);
			if (this.format.Equals("html"))
				Begin("<html><head><title>" + WebUtility.HtmlEncode(name) + "</title></head><body>", "</body></html>");
			else if (this.format.Equals("TPTP"))
				Begin("<executionResult name=\"" + WebUtility.HtmlEncode(name) + "\">", "</executionResult>");
			else if (!this.format.Equals("text"))
				Begin("<log name=\"" + WebUtility.HtmlEncode(name) + "\">", "</log>");
		}

		/// <summary>
		/// A log of lines sent to a TestManager connection.
		/// </summary>
		public Log(TextWriter writer, String mailslot)
		{
			this.format = "TestManager";
			this.mailslot = mailslot;
			Open(writer);
		}

		private void Open(TextWriter writer)
		{
			this.writer = writer;
			// Close runs at process exit so the footer is written without an explicit call.
			AppDomain.CurrentDomain.ProcessExit += delegate { Close(); };
		}

		private void Begin(String header, String footer)
		{
			writer.WriteLine(header);
			writer.Flush();
			// The text format never calls Begin, so its footer stays empty and Close only closes
			// the file.
			this.footer = footer + Environment.NewLine;
		}

		/// <summary>
		/// Ends the log, also when Main exits early.
		/// </summary>
		private void Close()
		{
			if (writer != null)
			{
				writer.Write(footer);
				writer.Close();
				// Clearing the writer makes a second Close a no-op and makes later Writes skip the
				// file.
				writer = null;
			}
		}

		public ILogMessage CreateMessage(LogType type, LogEvent logEvent, String headline)
		{
			LogMessage message = new LogMessage();
			message.type = type;
			message.logEvent = logEvent;
			message.headline = headline;
			return message;
		}

		public void Write(ILogMessage message)
		{
			LogMessage m = (LogMessage)message;
			if (writer != null)
			{
				writer.WriteLine(format.Equals("html") ? ToHtml(m) : format.Equals("text") || format.Equals("TestManager") ? ToLine(m) : ToXml(m).ToString());
				// Flushing each message keeps the file complete up to the last message if the
				// process stops.
				writer.Flush();
			}
			if (mailslot != null)
				new Privaro_ide_client(mailslot, null).Log(ToLine(m));
		}

		private static String ToLine(LogMessage m)
		{
			String line = m.type + "\t" + m.logEvent + "\t" + m.headline;
			foreach (KeyValuePair<String, String> p in m.properties)
				line += "\t" + p.Key + "=" + p.Value;
			// Line breaks become spaces so that one message stays one line for the pipe and
			// TestManager. For example, INFO, SCRIPT_START, "Run" and script=A.B give
			// "INFO\tSCRIPT_START\tRun\tscript=A.B".
			return line.Replace("\r", " ").Replace("\n", " ");
		}

		private static String ToHtml(LogMessage m)
		{
			String html = "<p class=\"" + m.type + "\"><b>" + m.type + " " + m.logEvent + "</b> " + WebUtility.HtmlEncode(m.headline);
			foreach (KeyValuePair<String, String> p in m.properties)
				html += "<br/>" + WebUtility.HtmlEncode(p.Key + " = " + p.Value);
			return html + "</p>";
		}

		private XElement ToXml(LogMessage m)
		{
			XElement element = new XElement(format.Equals("TPTP") ? "executionEvent" : "message",
				new XAttribute("type", m.type), new XAttribute("event", m.logEvent), new XAttribute("headline", m.headline));
			foreach (KeyValuePair<String, String> p in m.properties)
				element.Add(new XElement("property", new XAttribute("name", p.Key), new XAttribute("value", p.Value ?? "")));
			return element;
		}
	}
}
