/*
 * Turns command-line arguments into an ordered list of command objects plus buffered playback
 * settings, then runs those commands inside a test session. Main parses the arguments with
 * ParseArgs and pushes the buffered values into ScriptPlayback's static settings. It then
 * validates and applies the log format, opens the session, checks the datastore's project version
 * and runs each queued command in order. Some options take effect during parsing instead: session
 * host, port and id, dynamic find and the ARM configuration file. Each known exception type maps
 * to a message on standard error and exit code 1, while help requests exit with 0.
 */
using System;
using System.Collections;
using System.IO;

using com.ibm.privaro.test.lt.arm;
using Privaro.Test.Ft.Application;
using Privaro.Test.Ft.Util;
using Privaro.Test.Ft.Script.Impl;
using Privaro.Test.Ft.Services;
using Privaro.Test.Ft.Sys;

namespace Privaro.Test.Ft {

	/// <summary>
	/// Holds the parse state for one invocation. Static fields carry values shared with the static
	/// helpers and with IDE connection setup, and instance fields hold the queued commands and
	/// buffered option values.
	/// </summary>
	class Privaro_ft_cmd
	{
		/// <summary>
		/// Signals that usage text should be printed instead of running anything; Main catches it,
		/// calls PrintHelp and exits with code 0.
		/// </summary>
		private class PrintHelpException : PrivaroTestException
		{
			public PrintHelpException()
				: base()
			{
			}

			public PrintHelpException(string message)
				: base(message)
			{
			}
		};

		/// <summary>
		/// Option names are compared against the argument with its leading dash removed and
		/// lowercased, so matching ignores case. The branches that compare without ToLower behave
		/// the same only because these constants are already lowercase.
		/// </summary>
		private static string PDELAUNCH = "pdelaunch";
		private static string STARTIDE = "startide";
		private static string ACTIVATE = "activate";
		private static string COMPILE = "compile";
		private static string DATASTORE = "datastore";
		private static string IDE_MAILSLOT = "idemailslot";
		private static string IDE_TYPE = "idetype";
		private static string LANGUAGE = "language";
		private static string LOG_NAME = "log";
		private static string LOG_FOLDER = "logfolder";
		private static string LOG_BUILD = "build";
		private static string LOG_MAILSLOT = "logmailslot";
		private static string PLAYBACK = "playback";
		private static string REFERENCE = "reference";
		private static string SCRIPT_ARGUMENTS = "args";
		private static string ITERATION_COUNT = "iterationcount";
		private static string ADD_FULL_TRUST = "addfulltrust";
		private static string REMOVE_FULL_TRUST = "removefulltrust";
		private static string COMPILE_ALL = "compileall";
		private static string SESSION_HOST = "session_host";
		private static string SESSION_PORT = "session_port";
		private static string SESSION_ID = "session_id";
		private static string TM_PROJECT = "project";
		private static string TM_USER = "user";
		private static string TM_PASSWORD = "password";
		private static string PROJECT_NAME = "project_name";
		private static string RECOMPILE_ALL = "recompileall";
		private static string WRITECONFIG = "writeconfig";
		private static string REMOTE_EXECUTION = "remoteexecution";
		private static string EXEC_MODE = "execmode";
		private static string EXEC_MODE_ARGS = "execmodeargs";
		private static string VARIABLES = "var";
		private static string VARIABLES_FILE = "varfile";
		private static string ENABLE_DYNAMIC_FIND = "dynamicfind";

		/// <summary>
		/// Created in Main before ParseArgs runs, so the static helpers that log through it rely on
		/// Main having started first.
		/// </summary>
		private static FtDebug debug = null;

		/// <summary>
		/// When non-null after Run, Main passes it to the session and then blocks forever instead
		/// of ending the session and exiting.
		/// </summary>
		private static String mailslotName = null;
		/// <summary>
		/// Assigned during parsing when -idetype is given without -startide, and handed to
		/// Privaro_ft_impl before the session starts.
		/// </summary>
		private static IPrivaro_ide ideClient = null;
		/// <summary>
		/// Datastore directory from -datastore, with '.' already replaced by the working directory;
		/// null when none was given, in which case the session starts without one and the version
		/// check is skipped.
		/// </summary>
		private static String datastore = null;
		/// <summary>
		/// Cached -language and -reference values; the empty string means not found yet, which is
		/// exactly what GetLanguageArg and GetReferencesArg test for.
		/// </summary>
		private static String language = "";
		private static String references = "";

		/// <summary>
		/// Ordered ICmdLineObject instances; Run executes them in list order, so command-line order
		/// is execution order, except that WriteConfig is inserted first.
		/// </summary>
		private ArrayList commands;
		/// <summary>
		/// True when -writeconfig was given; if it is the only queued command, Main skips starting
		/// and ending the session.
		/// </summary>
		public bool writeconfig;
		/// <summary>
		/// Raw -rt.log_format value; IsLogTypeValid later rewrites it in place to its canonical
		/// spelling.
		/// </summary>
		private String logType;
		/// <summary>
		/// Option values collected during parsing and applied by setPlaybackProperties.
		/// Hashtable.Add throws ArgumentException when the same key is added twice, so a repeated
		/// option ends in Main's general handler.
		/// </summary>
		private Hashtable playbackProperties = new Hashtable();

		public Privaro_ft_cmd()
		{
			commands = new ArrayList();
		}

		[STAThread]
		static void Main(String[] args)
		{
			Privaro_ft_cmd cmd = new Privaro_ft_cmd();
			Privaro_ft_impl impl = new Privaro_ft_impl();
			try
			{
				// find our IDE
				FtInstallOptions.GetInstallDir();

				debug = new FtDebug("Privaro_ft_cmd");
				if (FtDebug.DEBUG)
				{
					debug.Verbose("In Privaro_ft_cmd.Main()");
					for (int i = 0; i < args.Length; i++)
					{
						// Only the token right after -password is masked; e.g. args {-password, x}
						// are traced as -password and ********.
						String shown = (i > 0 && args[i - 1] != null && args[i - 1].ToLower().Equals("-" + TM_PASSWORD)) ? "********" : args[i];
						debug.Verbose("  args[" + i + "]=" + shown);
					}
				}
				// Parsing must finish first because setPlaybackProperties sets the iteration count
				// on the ScriptPlayback commands that parsing created.
				cmd.ParseArgs(args);
				cmd.setPlaybackProperties();

				// The log type is validated and set before the session is initialized and the
				// version is checked, since a version mismatch already writes to the playback log
				// in that format. The log extension server is closed before the error is thrown.
				if (!cmd.IsLogTypeValid())
				{
					String errMsg = Message.Fmt("privaro_ft.no_option_value", cmd.GetLogType(), "[html,text,TPTP,TestManager,none]");
					LogExtensionUtil.CloseJavaServer();
					throw new InvalidCommandLineException(errMsg);
				}
				cmd.SetLogTypeOption();

				// The session is skipped only when -writeconfig is the sole command; with one more
				// command CommandSize is 2 and the session starts as usual.
				if (!cmd.writeconfig || (cmd.writeconfig && (cmd.CommandSize > 1)))
				{
					Privaro_ft_impl.SetIDEClient(ideClient);
					impl.InitTheSession(datastore);

					// The following logic is added to check if the project version is compatible
					// with the current RFT build
					if (datastore != null)
					{
						DatastoreDefinition dsdef = DatastoreDefinition.Get(datastore);
						if (dsdef != null)
						{
							// A major version mismatch closes the session and ends the process
							// with code 1; a minor mismatch only warns and execution continues.
							if (!cmd.CheckProjectVersion(dsdef))
							{
								impl.TerminateTheSession();
								System.Environment.Exit(1);
							}
						}
					}
				}

				// Runs the queued commands in order; an exception from one command leaves Run, so
				// the remaining commands do not execute.
				cmd.Run();

				impl.SetMailslotName(Privaro_ft_cmd.mailslotName);

				// Keeps the process alive while a mailslot name is set; any exception just
				// restarts the infinite sleep, so this thread never reaches the exit below on its
				// own.
				if (Privaro_ft_cmd.mailslotName != null)
				{
					while (true)
					{
						try
						{
							System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);    // Sleep forever - this thread will be interrupted to die.
						}
						catch (System.Exception)
						{
							;	// They might have interrupted us!
						}
					}
				}
				// Uses the same condition as the session start, so a session is ended only if one
				// was begun.
				if (!cmd.writeconfig || (cmd.writeconfig && (cmd.CommandSize > 1)))
				{
					impl.TerminateTheSession();
				}

				System.Environment.Exit(0);
			}
			catch (Privaro_ft_cmd.PrintHelpException)
			{
				if (cmd != null)
					cmd.PrintHelp();
				System.Environment.Exit(0);
			}
			catch (InvalidCommandLineException e)
			{
				if (FtDebug.DEBUG)
					debug.Warning("privaro_ft got InvalidCommandLineException " + e.Message);
				System.Console.Error.WriteLine(Message.Fmt("privaro_ft.invalid.commandline", e.Message));
				System.Environment.Exit(1);
			}
			catch (ScriptCompileException e)
			{
				if (FtDebug.DEBUG)
					debug.Warning("privaro_ft got ScriptCompileException " + e.Message);
				System.Console.Error.WriteLine(Message.Fmt("privaro_ft.script.compile.failed", e.Message));
				System.Environment.Exit(1);
			}
			catch (ScriptPlaybackException e)
			{
				if (FtDebug.DEBUG)
					debug.Warning("privaro_ft got ScriptPlaybackException " + e.Message);
				System.Console.Error.WriteLine(Message.Fmt("privaro_ft.script.playback.failed", e.Message));
				System.Environment.Exit(1);
			}
			catch (RuntimeSecurityPolicyException e)
			{
				if (FtDebug.DEBUG)
					debug.Warning("privaro_ft got RuntimeSecurityPolicyException " + e.Message);
				System.Console.Error.WriteLine(e.Message);
				// This handler also ends the session before exiting; a failure during that cleanup
				// is only logged and does not change the exit code.
				try{
					impl.TerminateTheSession();
				}
				catch(Exception ex)
				{
					debug.Warning("Exception during cleanup of RuntimeSecurityPolicyException" + ex.Message);
				}
				System.Environment.Exit(1);
			}
			catch (Exception e)
			{
				// The finally block writes the exception and exits with 1 even if the trace or
				// message formatting above throws.
				try
				{
					debug.Trace("privaro_ft: " + e);
					debug.StackTrace("privaro_ft", e, DebugTrace.MessageLevel.Verbose);

					System.Console.Error.WriteLine(Message.Fmt("privaro_ft.unhandled.exception", e));
				}
				finally
				{
					System.Console.Error.Write(e);
					System.Environment.Exit(1);
				}
			}
		}

		/// <summary>
		/// Compares the datastore's project version with the running build. A major difference
		/// writes an error to standard error and returns false; a minor difference prints a warning
		/// and keeps true. Each message also goes to the playback log when a playback command
		/// exists.
		/// </summary>
		private bool CheckProjectVersion(DatastoreDefinition dd)
		{
			Boolean ret = true;
			int majorRes = dd.CompareMajorVersion();
			int minorRes = dd.CompareMinorVersion();
			
			if(majorRes != 0)
			{
				ret = false;
				String errMsg = Message.Fmt("privaro_ft.badmajorversion_update");
				Console.Error.WriteLine(errMsg);
				/* Enter an error to the log */
				ILog log = GetPlaybackLog();
				if(log != null)
				{
					ILogMessage logMesg = log.CreateMessage(LogType.ERROR, LogEvent.HARNESS, Message.Fmt("privaro_ft.badversiontitle"));
					logMesg.SetProperty("additional_info", errMsg);
					log.Write(logMesg);
				}
			}
			else if(minorRes != 0)
			{
				String warnMsg = Message.Fmt("privaro_ft.badminorversion_update");
				Console.WriteLine(warnMsg);
				/* Enter a log warning */
				ILog log = GetPlaybackLog();
				if(log != null)
				{
					ILogMessage logMesg = log.CreateMessage(LogType.WARNING, LogEvent.HARNESS, Message.Fmt("privaro_ft.badversiontitle"));
					logMesg.SetProperty("additional_info", warnMsg);
					log.Write(logMesg);
				}
			}
			return ret;
		}

		private ILog GetPlaybackLog()
		{
			// Returns the log of the first queued ScriptPlayback, or null when no playback is
			// queued, e.g. for a compile-only run.
			ILog ret = null;
			for (int i = 0; i < commands.Count; i++)
			{
				Object ob = commands[i];
				if (ob is ScriptPlayback)
				{
					ret = ((ScriptPlayback)ob).GetLog(true);
					break;
				}
			}
			
			return ret;
		}
		
		/*
		 * Arguments are in the format: -OPTION <argument>
		 */
		private void ParseArgs(String[] args)
		{
			// With no arguments at all, usage text is shown instead of doing anything.
			if (args.Length == 0)
				throw new PrintHelpException();

			// ideCmdLine becomes true once -startide is seen. From then on no existing IDE is
			// attached, and a later -datastore queues a CheckDatastore.
			bool ideCmdLine = false;
			String ideMailslot = null;
			String ideType = null;

			// convert to host format
			for(int i = 0; i < args.Length; i++)
			{
			  // Every token is decoded once up front, so all comparisons below see the host-format
			  // string.
			  args[i] = StringUtilities.GetUnencodedString(args[i]);
			}

			for (int i = 0; i < args.Length; i++)
			{
				// Tokens starting with a dash are options; any other token is a script argument
				// for the most recent playback.
				if (args[i].StartsWith("-"))
				{
					String arg = args[i].Substring(1).ToLower();
					if (arg.Equals("?") || arg.Equals("help"))
					{
						throw new PrintHelpException();
					}
					else if (arg.Equals(PDELAUNCH.ToLower()))
					{
						// ignore this 
					}
					else if (arg.Equals(STARTIDE.ToLower()))
					{
						String id = null;
						// The IDE type is whatever the next token is, even if it starts with a
						// dash; only its absence at the end of the array is an error.
						i++;
						if (i < args.Length)
							id = args[i];
						if (id == null)
						{
							String errMsg = Message.Fmt("privaro_ft.no_idetype_to_start");
							throw new InvalidCommandLineException(errMsg);
						}
						commands.Add(new StartIde(id));
						ideCmdLine = true;
					}
					else if (arg.Equals(ACTIVATE.ToLower()))
					{
						commands.Add(new Activate());
					}
					else if (arg.Equals(ENABLE_DYNAMIC_FIND.ToLower()))
					{
						// The next token must be true or false in any case. A missing value at the
						// end of the array leaves enableStatus false, so a trailing -dynamicfind
						// disables dynamic find. The setting goes to ScriptPlayback at once, not
						// into the queue.
						bool enableStatus = false;
						i++;
						if (i < args.Length)
						{
							String errMsg = Message.Fmt("privaro_ft.cmd_line.wrong.dynamicfind.option", arg);
							try
							{
								String val = args[i];
								if (FtDebug.DEBUG)
									debug.Debug("dynamicfindoption option value is" + val);

								if (!("true".Equals(val.ToLower())) && !("false".Equals(val.ToLower())))
									throw new InvalidCommandLineException(errMsg);

								enableStatus = bool.Parse(val);
							}
							catch (System.Exception)
							{
								throw new InvalidCommandLineException(errMsg);
							}
						}
						if (enableStatus)
						{
							ScriptPlayback.SetDynamicFindEnabled(1);
						}
						else
						{
							ScriptPlayback.SetDynamicFindEnabled(0);
						}
					}
					
					else if(arg.Equals(PLAYBACK.ToLower()))
					{
						String scriptName = null;
						// Without a following name, the script of the most recent ScriptBase
						// command is reused; e.g. after a command whose script is Foo, a bare
						// -playback plays Foo. With no such command the name is null and parsing
						// fails.
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							scriptName = GetScriptNameFromLastCommand();
						}
						else
						{
							scriptName = args[++i];
						}
						if (scriptName == null)
						{
							String errMsg = Message.Fmt("privaro_ft.no_playback_script", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						  
						ScriptPlayback playback = new ScriptPlayback(scriptName);
						commands.Add(playback);
					}
					else if (arg.Equals(DATASTORE.ToLower()))
					{
						// Only one -datastore is accepted, and it must be followed by a token.
						if (i == args.Length - 1)
						{
							String errMsg = Message.Fmt("privaro_ft.cmd_line.no_datastore", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						if (datastore != null)
						{
							String errMsg = Message.Fmt("privaro_ft.too_many_datastores", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						datastore = FileManager.ToHostFileName(args[++i]);
						// CheckDatastore is queued only when -startide appeared earlier, so the
						// order of these two options matters.
						if (ideCmdLine)
						{
							commands.Add(new CheckDatastore());
						}
						// '.' maps to the working directory; any other path must name an existing
						// directory. datastore is reset to null before throwing so no rejected
						// value survives.
						if (datastore.Equals("."))
						{
							datastore = System.Environment.CurrentDirectory;
						}
						else
						{
							DirectoryInfo dirInfo = new DirectoryInfo(datastore);
							if(!dirInfo.Exists)
							{
								String missingDatastore = datastore;
								datastore = null;
								String errMsg = Message.Fmt("privaro_ft.datastore_not_found", arg, missingDatastore);
								throw new InvalidCommandLineException(errMsg);
							}
						}
					}
					else if (arg.Equals(COMPILE.ToLower()))
					{
						String scriptName = null;
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							scriptName = GetScriptNameFromLastCommand();
						}
						else
						{
							scriptName = args[++i];
						}

						if (scriptName == null)
						{
							String errMsg = Message.Fmt("privaro_ft.no_compile_script", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						// References may appear anywhere, even after -compile, because
						// GetReferencesArg scans the whole array when nothing is cached yet; an
						// empty result selects the constructor without references.
						String references = GetReferencesArg(args);

						if (references == "")
						{
							ScriptCompile compile = new ScriptCompile(scriptName);
							compile.SetCompileAction(ScriptCompile.CompileAction.COMPILE);
							commands.Add(compile);
						}
						else
						{
							ScriptCompile compile = new ScriptCompile(scriptName, references);
							compile.SetCompileAction(ScriptCompile.CompileAction.COMPILE);
							commands.Add(compile);
						}
					}

					else if (arg.Equals(COMPILE_ALL.ToLower()))
					{
						// The namespace is optional; the empty string is passed when the next
						// token is another option or there is none. compileall and recompileall
						// differ only in the compile action they set.
						String nameSpace = "";
						if ((i != args.Length - 1) && (!args[i + 1].StartsWith("-")))
						{
							nameSpace = args[++i];
						}
						String references = GetReferencesArg(args);
						String language = GetLanguageArg(args);
						ScriptCompile compile = new ScriptCompile(nameSpace, references, language);
                        compile.SetCompileAction(ScriptCompile.CompileAction.COMPILEALL);
						commands.Add(compile);
					}
					else if (arg.Equals(RECOMPILE_ALL.ToLower()))
					{
						String nameSpace = "";
						if ((i != args.Length - 1) && (!args[i + 1].StartsWith("-")))
						{
							nameSpace = args[++i];
						}
						String references = GetReferencesArg(args);
						String language = GetLanguageArg(args);
						ScriptCompile compile = new ScriptCompile(nameSpace, references, language);
						compile.SetCompileAction(ScriptCompile.CompileAction.RECOMPILEALL);
						commands.Add(compile);
					}
					else if (arg.Equals(LANGUAGE.ToLower()))
					{
						// -language and -reference fill the static caches directly, so later
						// GetLanguageArg or GetReferencesArg calls return them without scanning.
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", LANGUAGE));
						}
						language = args[++i];
					}
					else if (arg.Equals(REFERENCE.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", REFERENCE));
						}
						references = args[++i];
					}
					else if (arg.Equals(LOG_BUILD.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", LOG_BUILD));
						}
						playbackProperties.Add(LOG_BUILD, args[++i]);
					}
					else if (arg.Equals(VARIABLES))
					{
						playbackProperties.Add(VARIABLES, args[++i]);
					}
					else if (arg.Equals(VARIABLES_FILE))
					{
						playbackProperties.Add(VARIABLES_FILE, args[++i]);
					}
					else if (arg.Equals(LOG_MAILSLOT.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", LOG_MAILSLOT));
						}
						playbackProperties.Add(LOG_MAILSLOT, args[++i]);
					}
					else if (arg.Equals(LOG_FOLDER.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", LOG_FOLDER));
						}
						playbackProperties.Add(LOG_FOLDER, args[++i]);
					}
					else if (arg.Equals(LOG_NAME.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", LOG_NAME));
						}
						playbackProperties.Add(LOG_NAME, args[++i]);
					}
					else if (arg.Equals(REMOTE_EXECUTION.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", REMOTE_EXECUTION));
						}
						playbackProperties.Add(REMOTE_EXECUTION, args[++i]);
					}
					else if (arg.Equals(SCRIPT_ARGUMENTS.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_script_arguments", arg));
						}
						if (!AddArgumentsToPlayback(args, ++i))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_playback_for_script_arguments", arg));
						}
						// -args takes every remaining token as a playback argument and ends
						// parsing; each token must attach to a ScriptPlayback, otherwise parsing
						// fails.
						i = args.Length - 1;
					}
					else if (arg.Equals(ITERATION_COUNT.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							try
							{
								int.Parse(args[i + 1]);
							}
							catch (System.Exception)
							{
								throw new InvalidCommandLineException(Message.Fmt("privaro_ft.playback.no_iteration_count", arg));
							}
						}
						// GetInt maps all or dp_all to -1 and unparseable text to -2, so the check
						// below accepts -1 and up and rejects text. For example, all gives -1, 3
						// gives 3, and abc gives -2, which fails.
						int iterCount = GetInt(args[++i]);
						if (iterCount < -1)
						{
							String errMsg = Message.Fmt("privaro_ft.playback.invalid_iteration_count", arg, args[i]);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(ITERATION_COUNT, iterCount);
					}
					else if (arg.Equals(IDE_MAILSLOT.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", IDE_MAILSLOT));
						}
						ideMailslot = args[++i];
					}
					else if (arg.Equals(IDE_TYPE.ToLower()))
					{
						if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg", IDE_TYPE));
						}
						ideType = args[++i];
					}
					else if (arg.Equals(ADD_FULL_TRUST.ToLower()))
					{
						// Full-trust options take no value, so a following non-option token is an
						// error. The datastore is captured only if -datastore came earlier;
						// otherwise the command is built without one.
						if ((i != args.Length - 1) && (!args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg_for_option", ADD_FULL_TRUST));
						}

						if(datastore != null)
							commands.Add(new RuntimeSecurityPolicy(datastore, RuntimeSecurityPolicy.Action.ADD));
						else
							commands.Add(new RuntimeSecurityPolicy(RuntimeSecurityPolicy.Action.ADD));
					}
					else if (arg.Equals(REMOVE_FULL_TRUST.ToLower()))
					{
						if ((i != args.Length - 1) && (!args[i + 1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_arg_for_option", REMOVE_FULL_TRUST));
						}

						if(datastore != null)
							commands.Add(new RuntimeSecurityPolicy(datastore, RuntimeSecurityPolicy.Action.REMOVE));
						else
							commands.Add(new RuntimeSecurityPolicy(RuntimeSecurityPolicy.Action.REMOVE));
					}
					else if(arg.Equals(SESSION_HOST.ToLower()))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_session_host", SESSION_HOST));
						}
						// Session host, port and id are set on ScriptPlayback immediately. Port
						// and id go through int.Parse, so non-numeric text throws a
						// FormatException that reaches Main's general handler.
						ScriptPlayback.SetSessionHost(args[++i]);
					}
					else if(arg.Equals(SESSION_PORT.ToLower()))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_session_port", SESSION_PORT));
						}
						ScriptPlayback.SetSessionPort(int.Parse(args[++i]));
					}
					else if(arg.Equals(SESSION_ID.ToLower()))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_session_id", SESSION_ID));
						}
						ScriptPlayback.SetSessionId(int.Parse(args[++i]));
					}
					else if(arg.Equals(TM_USER))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-"))) 
						{
							String errMsg = Message.Fmt("privaro_ft.log.no_user_name", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(TM_USER, args[++i]);
					}
					else if(arg.Equals(TM_PASSWORD))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							String errMsg = Message.Fmt("privaro_ft.log.no_user_password", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(TM_PASSWORD, args[++i]);
					}
					else if(arg.Equals(TM_PROJECT))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							String errMsg = Message.Fmt("privaro_ft.log.no_project", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(TM_PROJECT, args[++i]);
					}
					else if(arg.Equals(PROJECT_NAME.ToLower()))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_script_arguments", arg));
						}
						playbackProperties.Add(PROJECT_NAME, args[++i]);
					}
					else if(arg.Equals(WRITECONFIG.ToLower()))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							throw new InvalidCommandLineException(Message.Fmt("privaro_ft.no_executable_name", WRITECONFIG));
						}

						// It is supposed to be the first command because this option also 
						// calls the InitSession and TerminateSession in the ScriptPlayback.
						commands.Insert(0, new WriteConfig(args[++i]));
						writeconfig = true;
					}
					else if (arg.Equals("armenable"))
								{
								    if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
									{
									    String errMsg = Message.Fmt("ARM_enablement_no_option_value", arg);
									    throw new InvalidCommandLineException(errMsg);
									}
									// The enable flag is written to the configuration file during
									// parsing, not in Run. Its value is consumed after it is written.
									if(args[i+1].ToLower().Equals("true"))
									{
									    StreamWriter writer = new StreamWriter(ArmRFTConstants.ARM_CONFIGURE_FILE);
										writer.WriteLine(ArmRFTConstants.ARM_CONFIGURE_ENABLE);
										writer.Close(); 
									}
									else if(args[i+1].ToLower().Equals("false"))
									{
										StreamWriter writer = new StreamWriter(ArmRFTConstants.ARM_CONFIGURE_FILE);
										writer.WriteLine(ArmRFTConstants.ARM_CONFIGURE_DISABLE);
										writer.Close(); 
									}
									else 
									{
									    String errMsg = Message.Fmt("ARM_enablement_no_option_value", arg);
									    throw new InvalidCommandLineException(errMsg);
									}
									// Skips the true or false value that was just consumed.
									i++;

					}		
					else if(arg.Equals(EXEC_MODE))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							String errMsg = Message.Fmt("privaro_ft.log.no_project", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(EXEC_MODE, args[++i]);
						
					}
					else if(arg.Equals(EXEC_MODE_ARGS))
					{
						if((i == args.Length - 1) || (args[i+1].StartsWith("-")))
						{
							String errMsg = Message.Fmt("privaro_ft.log.no_project", arg);
							throw new InvalidCommandLineException(errMsg);
						}
						playbackProperties.Add(EXEC_MODE_ARGS, args[++i]);
						
					}
					// log format: deferred to runtime
					else if (arg.Equals("rt.log_format"))
					{
						// The format is stored rather than queued as an Option, so Main can
						// validate it and apply it before the session starts.
						if (i == args.Length - 1)
						{
							String errMsg = Message.Fmt("privaro_ft.no_option_value", args[i]);
							throw new InvalidCommandLineException(errMsg);
						}
						if (args[i + 1].StartsWith("-"))
						{
							String errMsg = Message.Fmt("privaro_ft.no_option_value", args[++i], "[html,text,TPTP,TestManager,xml,none]");
							throw new InvalidCommandLineException(errMsg);
						}
						logType = args[++i];
					}
					else
					{
						// Any unrecognized option becomes a generic Option with the next token as
						// its value, even if that token starts with a dash.
						if (i == args.Length - 1)
						{
							String errMsg = Message.Fmt("privaro_ft.no_option_value", args[i]);
							throw new InvalidCommandLineException(errMsg);
						}
						String option = args[++i];
						commands.Add(new Option(arg, option));
					}
				}
				else
				{
					// A bare token attaches only when the most recent ScriptBase is a
					// ScriptPlayback; e.g. -playback Foo x y passes x and y to Foo.
					if (!AddArgumentToPlayback(args[i]))
					{
						String errMsg = Message.Fmt("privaro_ft.no_playback_for_naked_script_argument", args[i]);
						throw new InvalidCommandLineException(errMsg);
					}
				}

				// Connect to IDE right away, (before reading in datastore) we need to
				//  connect to discover the IDE's datastore.  (So we need IDE), too

				// see if we connect to an IDE now
				if (!ideCmdLine)
				{
					// This check runs after every token. Once -idetype is seen, ideClient is
					// assigned on each later iteration, using the mailslot given so far or,
					// without one, another running context whose mailslot starts with the type.
					if (ideType != null)
					{
						if (ideMailslot != null)
						{
							ideClient = new Privaro_ide_client(ideMailslot, ideType);

						}
						else
						{
							ideClient = GrabOntoRandomIde(ideType);
						}
					}
				}

			}

			return;
		}

		private bool IsLogTypeValid()
		{
			// Returns true when no format was given, or when it matches a built-in or registered
			// extension type ignoring case, and rewrites logType to the canonical spelling. For
			// example, HTML becomes html and testmanager becomes TestManager, while an extension
			// name stays lowercase after the extension list is reloaded.
			bool flag = true;
			if (logType != null)
			{
				System.String lower = logType.ToLower();
				if (lower.Equals("html".ToLower()))
				{
					flag = true;
					logType = "html";
				}

				else
					if (lower.Equals("TPTP".ToLower()))
				{
					flag = true;
					logType = "TPTP";
				}

				else
					if (lower.Equals("text".ToLower()))
				{
					flag = true;
					logType = "text";
				}

				else
					if (lower.Equals("TestManager".ToLower()))
				{
					flag = true;
					logType = "TestManager";
				}

				else
					if (lower.Equals("none".ToLower()))
				{
					flag = true;
					logType = "none";
				}

				else
					if (LogExtensionUtil.IsLogExtensionTypeValid(lower))
				{
					LogExtensionUtil.UpdateLogExtensionsInMemory();
					flag = true;
					logType = lower;
				}
				else
				{
					flag = false;
				}
			}
			return flag;
		}

		public String GetLogType()
		{
			return logType;
		}

		private void SetLogTypeOption()
		{
			// Runs an Option at once instead of queueing it, so the format is in effect before the
			// session and every queued command.
			if (logType != null && !logType.Equals(""))
			{
				Option option = new Option("rt.log_format", logType);
				option.Run();
			}
		}

		private String GetReferencesArg(String[] args)
		{
			// Returns the cached references, or scans all arguments for the first -reference with
			// a value and caches it; an empty result means none was given.
			if (references.Equals(""))
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i].StartsWith("-"))
					{
						String arg = args[i].Substring(1).ToLower();
						if (arg.Equals(REFERENCE.ToLower()))
						{
							if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
							{
								break;
							}
							references = args[++i];
							break;
						}
					}
				}
			}
			return references;
		}

		private String GetLanguageArg(String[] args)
		{
			// Same scan as GetReferencesArg but for -language, defaulting to vb and caching the
			// result, so the first call fixes the language for every later compileall or
			// recompileall.
			if (language.Equals(""))
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i].StartsWith("-"))
					{
						String arg = args[i].Substring(1).ToLower();
						if (arg.Equals(LANGUAGE.ToLower()))
						{
							if ((i == args.Length - 1) || (args[i + 1].StartsWith("-")))
							{
								break;
							}
							language = args[++i];
							break;
						}
					}
				}
				if (language.Equals(""))
				{
					language = "vb";
				}
			}
			return language;
		}

		/*
		 * +------------+------------+
		 * | arg		| returns    |
		 * +------------+------------+
		 * |	all		|	-1	     |
		 * |	dp_all	|	-1	     |
		 * | -2 <= n <= 0 |	n      |
		 * | 0 < n |	n        |
		 * +------------+------------+
		 */
		int GetInt(String arg)
		{
			String s = arg.ToLower();
			if (s.Equals("all") || s.Equals("dp_all"))
			{
				return -1;
			}

			// Text that int.Parse rejects falls through as -2, below the lowest value the
			// iteration count check accepts.
			int ret = -2;
			try
			{
				ret = int.Parse(arg);
			}
			catch (System.Exception)
			{
				;
			}
			return ret;
		}

		private void Run()
		{
			for (int i = 0; i < commands.Count; i++)
			{
				// Each entry is cast to ICmdLineObject, so everything added to commands must
				// implement it.
				ICmdLineObject cmd = (ICmdLineObject)commands[i];
				cmd.Run();
			}
		}

		private bool AddArgumentToPlayback(String arg)
		{
			// Returns false when there is no ScriptBase or the newest one is not a playback.
			ScriptBase cmd = GetLastCommand();
			if (cmd is ScriptPlayback)
			{
				((ScriptPlayback)cmd).AddArg(arg);
				return true;
			}
			return false;
		}

		private bool AddArgumentsToPlayback(String[] args, int index)
		{
			// Stops at the first argument that cannot be attached and reports failure; arguments
			// before it stay attached.
			for (; index < args.Length; index++)
			{
				if (!AddArgumentToPlayback(args[index]))
				{
					return false;
				}
			}
			return true;
		}

		private ScriptBase GetLastCommand()
		{
			// Scans backward so the newest ScriptBase wins; entries that are not ScriptBase, such
			// as Option, are skipped.
			for (int i = commands.Count - 1; i >= 0; i--)
			{
				Object cmd = commands[i];
				if (cmd is ScriptBase)
				{
					return (ScriptBase)cmd;
				}
			}
			return null;
		}

		private String GetScriptNameFromLastCommand()
		{
			ScriptBase sb = GetLastCommand();
			if (sb == null)
			{
				return null;
			}
			return sb.GetScript();
		}

		/*
		 * We had better have only one IDE going right now!!
		 */
		private static Privaro_ide_client GrabOntoRandomIde(String ideType)
		{
			// Returns a client for the first other test context whose mailslot name starts with
			// the IDE type, or null. A failure reading one context is logged and the scan moves
			// on.
			try
			{
				TestContext.Reference[] contexts = TestContext.GetTestContexts();
				for (int i = 0; i < contexts.Length; i++)
				{
					try
					{
						if (!contexts[i].IsCurrentContext())
						{
							string ideMailslot = contexts[i].GetMailslotName();
							if (ideMailslot.StartsWith(ideType))
							{
								return new Privaro_ide_client(ideMailslot, ideType);
							}
						}
					}
					catch (System.Exception e)
					{
						debug.Debug("GrabOntoRandomIDE Exception: {0}", e.Message);
					}
				}
			}
			catch (PrivaroTestException e)
			{
				debug.Debug("GrabOntoRandomIDE PrivaroTestException: {0}", e.Message);
			}
			return null;
		}

		private static bool VerifyDatastore(String datastore)
		{
			// Returns false only on a major version mismatch; a minor mismatch prints a warning
			// and still returns true, as does a datastore without a definition.
			DatastoreDefinition dd = DatastoreDefinition.Get(datastore);
			if (dd != null)
			{
				int majorRes = dd.CompareMajorVersion();
				int minorRes = dd.CompareMinorVersion();
				if (majorRes != 0)
				{
					Console.WriteLine(Message.Fmt("privaro_ft.badmajorversion"));
					return false;
				}
				if (minorRes != 0)
				{
					Console.WriteLine(Message.Fmt("privaro_ft.badminorversion"));
				}
			}
			return true;
		}

		private void setPlaybackProperties()
		{
			// Copies buffered option values into ScriptPlayback's static settings; the iteration
			// count is instead set on every queued playback command.
			IDictionaryEnumerator de = playbackProperties.GetEnumerator();
			while (de.MoveNext())
			{
				object key = de.Key;
				object val = de.Value;
				if (key.Equals(TM_USER))
				{
					ScriptPlayback.SetUserName((String)val);
					continue;
				}
				else if (key.Equals(TM_PASSWORD))
				{
					ScriptPlayback.SetPassword((String)val);
					continue;
				}
				else if (key.Equals(TM_PROJECT))
				{
					ScriptPlayback.SetProject((String)val);
					continue;
				}
				else if (key.Equals(PROJECT_NAME))
				{
					ScriptPlayback.SetProjectName((String)val);
					continue;
				}
				else if (key.Equals(LOG_BUILD))
				{
					ScriptPlayback.SetLogBuild((String)val);
					continue;
				}
				else if (key.Equals(LOG_FOLDER))
				{
					ScriptPlayback.SetLogFolder((String)val);
					continue;
				}
				else if (key.Equals(LOG_NAME))
				{
					ScriptPlayback.SetLogName((String)val);
					continue;
				}
				else if (key.Equals(LOG_MAILSLOT))
				{
					ScriptPlayback.SetLogMailslot((String)val);
					continue;
				}
				else if (key.Equals(REMOTE_EXECUTION))
				{
					// Boolean.Parse accepts only true or false, ignoring case; any other text
					// throws here.
					ScriptPlayback.SetRemoteExecution(Boolean.Parse((String)val));
					continue;
				}
				else if (key.Equals(EXEC_MODE))
				{
					ScriptPlayback.SetLauncherMode((String)val);
					continue;
				}
				else if (key.Equals(EXEC_MODE_ARGS))
				{
					ScriptPlayback.SetLauncherModeArgs((String)val);
					continue;
				}
				else if (key.Equals(ITERATION_COUNT))
				{
					for (int i = commands.Count - 1; i >= 0; i--)
					{
						Object cmd = commands[i];
						if (cmd is ScriptPlayback)
						{
							((ScriptPlayback)cmd).SetIterationCount((int)val);
						}
					}
					continue;
				}
				else if (key.Equals(VARIABLES))
				{
					ScriptPlayback.SetExecVars((String)val);
					continue;
				}
				else if (key.Equals(VARIABLES_FILE))
				{
					ScriptPlayback.SetExecVarsFile(new FileInfo((String)val));
					continue;
				}
			}
			// The test-manager run is signalled only when host, port and id were all set during
			// parsing.
			if (ScriptPlayback.GetSessionHost() != null && ScriptPlayback.GetSessionPort() != 0 && ScriptPlayback.GetSessionId() != 0)
			{
				OptionManager.NotifyRunFromTestManager();
			}
		}

		private void PrintHelp()
		{

			// Prints usage to standard output; it shows the main invocation forms, not every
			// option the parser accepts.
			System.Console.Out.WriteLine("Usage:\n" +
				Tokens.FT_EXE + " -datastore <directory> [options] -reference <assembly references> -compile <scriptname>\n" +
				"        <to compile a script>\n\n" +
				Tokens.FT_EXE + " -datastore <directory> [options] -playback <scriptname> [-args \"<args>\"]\n" +
				"        <to playback a script [with specified args]>\n\n" +
				Tokens.FT_EXE + " -datastore <directory> -addfulltrust\n" +
				"        <to add FullTrust Runtime Security Policy for the datastore>\n\n" +
				Tokens.FT_EXE + " -datastore <directory> -removefulltrust\n" +
				"        <to remove FullTrust Runtime Security Policy for the datastore>\n\n" +
				Tokens.FT_EXE + " -datastore <directory> -compileall [<namespace>]\n" +
				"        <to incrementally compile the whole namespace,\n         recursively or whole datastore if no namespace specified>\n\n" +
				Tokens.FT_EXE + " -datastore <directory> -recompileall [<namespace>]\n" +
				"        <to fully compile the whole namespace,\n         recursively or whole datastore if no namespace specified>\n\n");
		}

		/// <summary>
		/// Number of queued commands; Main uses it to tell whether -writeconfig was the only one.
		/// </summary>
		public int CommandSize
		{
			get
			{
				return commands.Count;
			}
		}
	}
}
