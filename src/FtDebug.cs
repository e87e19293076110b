/*
 * Writes a named component's debug lines to standard error, each as "name level: message", and
 * only when PRIVARO_FT_DEBUG was non-empty at startup. Every public method funnels into one
 * private writer that checks that flag.
 */
using System;

namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// The debug trace of one component, written to stderr only when PRIVARO_FT_DEBUG is set.
	/// </summary>
	public class FtDebug
	{
		/// <summary>
		/// Read once, when the type is first used, so setting or clearing the variable later in the
		/// run has no effect.
		/// </summary>
		public static readonly bool DEBUG = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PRIVARO_FT_DEBUG"));

		private String name;

		public FtDebug(String name)
		{
			this.name = name;
		}

		private void Write(String level, String message)
		{
			if (DEBUG)
				Console.Error.WriteLine(name + " " + level + ": " + message);
		}

		public void Verbose(String message)
		{
			Write("verbose", message);
		}

		public void Warning(String message)
		{
			Write("warning", message);
		}

		public void Trace(String message)
		{
			Write("trace", message);
		}

		public void Debug(String message)
		{
			Write("debug", message);
		}

		/// <summary>
		/// The message is formatted before the flag is checked, so a bad format string throws even
		/// when debug output is off.
		/// </summary>
		public void Debug(String format, params object[] args)
		{
			Write("debug", String.Format(format, args));
		}

		public void StackTrace(String message, Exception e, DebugTrace.MessageLevel level)
		{
			// The level's name is lower-cased, so Verbose is printed as "verbose".
			Write(level.ToString().ToLower(), message + ": " + e.StackTrace);
		}
	}
}
