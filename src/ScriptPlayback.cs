/*
 * Plays back a script's compiled DLL. Settings shared by the whole run sit in static fields, which
 * the command line sets before Run. Run loads variables and the datapool, writes a start message
 * with the run's settings and every option, then creates the class named like the script. TestMain
 * is invoked once per iteration, and each data row is exposed as environment variables. The run
 * ends with a PASS message, or with a FAIL message and a ScriptPlaybackException when anything
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;

using Privaro.Test.Ft.Services;
using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Script.Impl {

	/// <summary>
	/// Plays back a compiled script: calls TestMain of its class once an iteration, with the
	/// script arguments, and logs the run.
	/// </summary>
	public class ScriptPlayback : ScriptBase
	{
		/// <summary>
		/// These statics are shared by every playback in the process; those still null are left out
		/// of the start message.
		/// </summary>
		private static String sessionHost = null;
		private static int sessionPort = 0;
		private static int sessionId = 0;
		private static String userName = null;
		private static String password = null;
		private static String project = null;
		private static String projectName = null;
		private static String logBuild = null;
		private static String logFolder = null;
		private static String logName = null;
		private static String logMailslot = null;
		private static String remoteExecution = null;
		private static String launcherMode = null;
		private static String launcherModeArgs = null;
		private static String dynamicFind = null;
		private static String execVars = null;
		private static FileInfo execVarsFile = null;

		private List<String> args = new List<String>();
		/// <summary>
		/// 1 by default; -1 asks for one iteration per datapool row.
		/// </summary>
		private int iterationCount = 1;
		/// <summary>
		/// Cached, so later GetLog calls return the same log.
		/// </summary>
		private ILog log = null;

		public ScriptPlayback(String script)
			: base(script)
		{
		}

		public static void SetSessionHost(String host)
		{
			sessionHost = host;
		}

		public static String GetSessionHost()
		{
			return sessionHost;
		}

		public static void SetSessionPort(int port)
		{
			sessionPort = port;
		}

		public static int GetSessionPort()
		{
			return sessionPort;
		}

		public static void SetSessionId(int id)
		{
			sessionId = id;
		}

		public static int GetSessionId()
		{
			return sessionId;
		}

		public static void SetUserName(String name)
		{
			userName = name;
		}

		public static void SetPassword(String value)
		{
			password = value;
		}

		public static void SetProject(String value)
		{
			project = value;
		}

		public static void SetProjectName(String name)
		{
			projectName = name;
		}

		public static void SetLogBuild(String build)
		{
			logBuild = build;
		}

		public static void SetLogFolder(String folder)
		{
			logFolder = folder;
		}

		public static void SetLogName(String name)
		{
			logName = name;
		}

		public static void SetLogMailslot(String mailslot)
		{
			logMailslot = mailslot;
		}

		public static void SetRemoteExecution(bool remote)
		{
			// Stored as "true" or "false" for the start message.
			remoteExecution = remote.ToString().ToLower();
		}

		public static void SetLauncherMode(String mode)
		{
			launcherMode = mode;
		}

		public static void SetLauncherModeArgs(String modeArgs)
		{
			launcherModeArgs = modeArgs;
		}

		public static void SetDynamicFindEnabled(int enabled)
		{
			// Only 1 counts as enabled; any other value gives "false".
			dynamicFind = (enabled == 1).ToString().ToLower();
		}

		public static void SetExecVars(String vars)
		{
			execVars = vars;
		}

		public static void SetExecVarsFile(FileInfo file)
		{
			execVarsFile = file;
		}

		public void AddArg(String arg)
		{
			args.Add(arg);
		}

		/// <summary>
		/// -1 runs once per datapool record.
		/// </summary>
		public void SetIterationCount(int count)
		{
			// Other values are used as given; 0 runs no iteration but still logs start and PASS.
			iterationCount = count;
		}

		/// <summary>
		/// The run's log, made on the first call that asks to create it.
		/// </summary>
		public ILog GetLog(bool create)
		{
			if (log == null && create)
			{
				// Defaults to html when the option was never set.
				String format = OptionManager.GetOption(OptionManager.LOG_FORMAT);
				// Only the exact text "TestManager" sends the log over the session connection.
				if (format.Equals("TestManager"))
					log = new Log(ConnectTestManager(), logMailslot);
				else
					log = new Log(format, Path.Combine(logFolder ?? Path.Combine(GetDatastore(), "logs"), logName ?? script), logMailslot);
			}
			return log;
		}

		/// <summary>
		/// Logs in to the TestManager session; the log's lines follow on the same connection.
		/// </summary>
		private TextWriter ConnectTestManager()
		{
			// Host and port must both be set; a session id of 0 is accepted.
			if (sessionHost == null || sessionPort == 0)
				throw new ScriptPlaybackException(Message.Fmt("privaro_ft.testmanager.no_session"));
			StreamWriter writer = new StreamWriter(new TcpClient(sessionHost, sessionPort).GetStream());
			// One tab-separated LOGIN line of key=value fields; null fields come out as empty
			// text.
			writer.WriteLine("LOGIN\tsession_id=" + sessionId + "\tuser=" + userName + "\tpassword=" + password + "\tproject=" + project
				+ "\tproject_name=" + projectName + "\tbuild=" + logBuild + "\tlogfolder=" + logFolder + "\tlog=" + (logName ?? script));
			// Flushed so the login reaches the session before any log line.
			writer.Flush();
			return writer;
		}

		public override void Run()
		{
			String datastore = GetDatastore();
			if (datastore == null)
				throw new ScriptPlaybackException(Message.Fmt("privaro_ft.no_datastore"));
			String assembly = GetAssemblyFile(datastore, script);
			if (!File.Exists(assembly))
				throw new ScriptPlaybackException(Message.Fmt("privaro_ft.script_not_compiled", script, assembly));

			// Inline pairs such as "a=1;b=2" are set first, so the file's lines override any
			// repeated names.
			if (execVars != null)
				SetVariables(execVars.Split(';'));
			if (execVarsFile != null)
				SetVariables(File.ReadAllLines(execVarsFile.FullName));
			String datapool = GetScriptFile(datastore, script, ".csv");
			List<String[]> records = new List<String[]>();
			if (File.Exists(datapool))
				records = File.ReadAllLines(datapool).Where(l => l.Trim() != "").Select(l => l.Split(',')).ToList();
			// With -1, a header plus 3 rows gives 3 iterations; no datapool, or a header alone,
			// gives 1.
			int count = (iterationCount == -1) ? Math.Max(records.Count - 1, 1) : iterationCount;

			ILog log = GetLog(true);
			ILogMessage start = log.CreateMessage(LogType.INFO, LogEvent.SCRIPT_START, Message.Fmt("privaro_ft.log.script_start", script));
			start.SetProperty("iteration_count", count.ToString());
			start.SetProperty("arguments", String.Join(" ", args));
			String[] names = { "build", "project_name", "dynamic_find", "remote_execution", "exec_mode", "exec_mode_args" };
			String[] values = { logBuild, projectName, dynamicFind, remoteExecution, launcherMode, launcherModeArgs };
			for (int i = 0; i < names.Length; i++)
			{
				if (values[i] != null)
					start.SetProperty(names[i], values[i]);
			}
			foreach (KeyValuePair<String, String> option in OptionManager.GetOptions())
				start.SetProperty(option.Key, option.Value);
			log.Write(start);

			ILogMessage end;
			try
			{
				// The class's full name must match the script name, ignoring case, e.g. A.B.Name;
				// a missing class throws and is logged as FAIL.
				Type type = Assembly.LoadFrom(assembly).GetType(script, true, true);
				// Needs a public parameterless constructor; the one instance serves every
				// iteration.
				object instance = Activator.CreateInstance(type);
				MethodInfo testMain = type.GetMethod("TestMain");
				for (int k = 0; k < count; k++)
				{
					if (records.Count > 1)
					{
						// Rows are reused in turn: with 3 rows, iterations 1 to 4 use rows 1, 2,
						// 3, 1.
						String[] record = records[1 + k % (records.Count - 1)];
						// Header names become variable names; a short row sets only the fields it
						// has.
						for (int f = 0; f < records[0].Length && f < record.Length; f++)
							Environment.SetEnvironmentVariable(records[0][f].Trim(), record[f].Trim());
					}
					log.Write(log.CreateMessage(LogType.INFO, LogEvent.HARNESS, Message.Fmt("privaro_ft.log.iteration", k + 1, count)));
					// TestMain gets a single argument, the script arguments as an object array.
					testMain.Invoke(instance, new object[] { args.ToArray<object>() });
				}
				end = log.CreateMessage(LogType.PASS, LogEvent.SCRIPT_END, Message.Fmt("privaro_ft.log.script_end", script));
			}
			catch (Exception e)
			{
				// Reflection wraps what TestMain throws in TargetInvocationException; unwrapping
				// reports the script's own message.
				Exception cause = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
				end = log.CreateMessage(LogType.FAIL, LogEvent.SCRIPT_END, Message.Fmt("privaro_ft.log.script_end", script));
				end.SetProperty("exception", cause.Message);
				// The FAIL message is written before the throw, so the log records the failure.
				log.Write(end);
				throw new ScriptPlaybackException(Message.Fmt("privaro_ft.script_failed", script, cause.Message));
			}
			log.Write(end);
		}

		/// <summary>
		/// Sets each name=value as an environment variable of the script.
		/// </summary>
		private static void SetVariables(String[] pairs)
		{
			foreach (String pair in pairs)
			{
				int eq = pair.IndexOf('=');
				// Lines without '=' or starting with '=' are skipped; the value keeps any later
				// '='.
				if (eq > 0)
					Environment.SetEnvironmentVariable(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim());
			}
		}
	}
}
