/*
 * Compiles datastore scripts and plays them back through privaro_ft, checking the console output
 * and the logs written under <datastore>/logs/<script> or a chosen log folder. Scripts built with
 * Print write the arguments and the G environment variable of each iteration to stdout. The last
 * test opens its own TcpListener on a free port and reads the whole stream that a playback sends
 * to a TestManager session.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>
/// Compiling scripts and playing them back into logs.
/// </summary>
public class ScriptTests
{
	/// <summary>
	/// Prints args=&lt;arguments joined by commas&gt; G=&lt;value of G&gt;, the line that several
	/// tests match on.
	/// </summary>
	const string Print = "Console.WriteLine(\"args=\" & String.Join(\",\", args) & \" G=\" & Environment.GetEnvironmentVariable(\"G\"))";

	[Fact]
	public void CompileWithReference()
	{
		string ds = Cli.Datastore("Tools/Shout.cs", "namespace Tools { public class Shout { public static string Up(string s) { return s.ToUpper(); } } }",
			"Sample/Hello.vb", Cli.Vb("Hello", "Console.WriteLine(Tools.Shout.Up(\"hi\"))"));
		Assert.Equal(0, Cli.Run("-datastore", ds, "-compile", "Tools.Shout").Code);
		// Moving the dll out of bin means the next run must find -reference Tools.Shout.dll at the
		// datastore root.
		File.Move(Path.Combine(ds, "bin", "Tools.Shout.dll"), Path.Combine(ds, "Tools.Shout.dll"));

		var run = Cli.Run("-datastore", ds, "-reference", "Tools.Shout.dll", "-compile", "Sample.Hello", "-playback");
		Assert.Equal(0, run.Code);
		Assert.Contains("Compiled Sample.Hello to " + Path.Combine(ds, "bin", "Sample.Hello.dll"), run.Out);
		Assert.Contains("HI", run.Out);
	}

	[Fact]
	public void CompileAllIsIncrementalAndReportsErrors()
	{
		// B's namespace becomes Sample.Inner, so -compileall must walk subfolders; the C# file is
		// left out until -language cs is given.
		string ds = Cli.Datastore("Sample/A.vb", Cli.Vb("A", ""), "Sample/Inner/B.vb", Cli.Vb("B", "").Replace("Sample", "Sample.Inner"),
			"Other/C.cs", "namespace Other { public class C { public void TestMain(object[] args) { } } }");
		var run = Cli.Run("-datastore", ds, "-compileall");
		Assert.Contains("Compiled Sample.A", run.Out);
		Assert.Contains("Compiled Sample.Inner.B", run.Out);
		Assert.DoesNotContain("Other.C", run.Out);
		// A second -compileall with nothing changed compiles nothing and prints nothing.
		Assert.Equal("", Cli.Run("-datastore", ds, "-compileall").Out);
		// Moving A.vb's write time a minute ahead makes it newer than its dll, so only A
		// recompiles under Sample; -recompileall then rebuilds both VB scripts anyway.
		File.SetLastWriteTimeUtc(Path.Combine(ds, "Sample", "A.vb"), DateTime.UtcNow.AddMinutes(1));
		Assert.Equal(1, Cli.Run("-datastore", ds, "-compileall", "Sample").Out.Split("Compiled").Length - 1);
		Assert.Equal(2, Cli.Run("-datastore", ds, "-recompileall").Out.Split("Compiled").Length - 1);
		Assert.Contains("Compiled Other.C", Cli.Run("-datastore", ds, "-language", "cs", "-compileall").Out);

		// Cli.Vb puts the body on the fourth line of the script, so this syntax error is reported
		// as A.vb(4).
		File.WriteAllText(Path.Combine(ds, "Sample", "A.vb"), Cli.Vb("A", "Dim x As = 1"));
		run = Cli.Run("-datastore", ds, "-compile", "Sample.A");
		Assert.Equal(1, run.Code);
		Assert.Contains("Script compile failed: " + Path.Combine(ds, "Sample", "A.vb") + "(4) : error", run.Err);
		// An unknown language makes the whole -compileall fail with exit code 1.
		Assert.Equal(1, Cli.Run("-datastore", ds, "-language", "java", "-compileall").Code);
	}

	[Fact]
	public void PlaybackWithArguments()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", Print));
		// Arguments after the script name and after -args are joined in order, so a, b, c and even
		// -d reach TestMain; the html log lists them separated by spaces.
		var run = Cli.Run("-datastore", ds, "-compile", "Sample.Hello", "-playback", "Sample.Hello", "a", "b", "-args", "c", "-d");
		Assert.Equal(0, run.Code);
		Assert.Contains("args=a,b,c,-d", run.Out);
		string log = File.ReadAllText(Path.Combine(ds, "logs", "Sample.Hello", "log.html"));
		Assert.Contains("arguments = a b c -d", log);
		Assert.Contains("<p class=\"PASS\">", log);
		Assert.EndsWith("</body></html>\n", log);
	}

	[Fact]
	public void StartMessageCarriesTheSettings()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", ""));
		string logs = Path.Combine(ds, "out");
		var run = Cli.Run("-datastore", ds, "-rt.log_format", "text", "-logfolder", logs, "-log", "run1", "-build", "b7", "-project_name", "pn",
			"-dynamicfind", "true", "-remoteexecution", "true", "-execmode", "x", "-execmodeargs", "y", "-rt.bring_up_logviewer", "false",
			"-compile", "Sample.Hello", "-playback");
		Assert.Equal(0, run.Code);
		Assert.StartsWith("INFO\tSCRIPT_START\tScript start: Sample.Hello\titeration_count=1\targuments=\tbuild=b7\tproject_name=pn\tdynamic_find=true"
			+ "\tremote_execution=true\texec_mode=x\texec_mode_args=y\trt.log_format=text\trt.bring_up_logviewer=false\n",
			File.ReadAllText(Path.Combine(logs, "run1", "log.txt")));
	}

	[Fact]
	public void IterationsTakeDatapoolRecords()
	{
		// The datapool Sample/Hello.csv beside the script sets G for each iteration and wraps
		// after its last record: 3 iterations give r1, r2, r1, while all runs once per record,
		// giving r1, r2.
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", Print), "Sample/Hello.csv", "G,n\nr1,1\nr2,2\n");
		Assert.Contains("G=r1\nargs= G=r2\nargs= G=r1\n", Cli.Run("-datastore", ds, "-iterationcount", "3", "-compile", "Sample.Hello", "-playback").Out);
		Assert.EndsWith("G=r1\nargs= G=r2\n", Cli.Run("-datastore", ds, "-iterationcount", "all", "-playback", "Sample.Hello").Out);
	}

	[Fact]
	public void VariablesReachTheScript()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", Print), "vars.txt", "G=fromfile\n");
		// -var takes name=value pairs separated by semicolons; -varfile reads the values from a
		// file.
		Assert.Contains("G=v1", Cli.Run("-datastore", ds, "-var", "X=0;G=v1", "-compile", "Sample.Hello", "-playback").Out);
		Assert.Contains("G=fromfile", Cli.Run("-datastore", ds, "-varfile", Path.Combine(ds, "vars.txt"), "-playback", "Sample.Hello").Out);
	}

	[Fact]
	public void FailuresEndThePlayback()
	{
		string ds = Cli.Datastore("Sample/Fail.vb", Cli.Vb("Fail", "Throw New Exception(\"boom\")"));
		// Playing back a script that has never been compiled fails and asks for a compile first.
		var run = Cli.Run("-datastore", ds, "-playback", "Sample.Fail");
		Assert.Equal(1, run.Code);
		Assert.Contains("compile it first", run.Err);

		// The thrown message boom reaches stderr, and the TPTP log records a FAIL script end in
		// log.execution.
		run = Cli.Run("-datastore", ds, "-rt.log_format", "TPTP", "-compile", "Sample.Fail", "-playback");
		Assert.Equal(1, run.Code);
		Assert.Contains("Script playback failed: The script Sample.Fail failed: boom", run.Err);
		Assert.Contains("<executionEvent type=\"FAIL\" event=\"SCRIPT_END\" headline=\"Script end: Sample.Fail\">",
			File.ReadAllText(Path.Combine(ds, "logs", "Sample.Fail", "log.execution")));
	}

	[Fact]
	public async Task TestManagerSessionGetsTheLog()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", ""));
		Assert.Equal(0, Cli.Run("-datastore", ds, "-compile", "Sample.Hello").Code);
		// Port 0 lets the OS pick a free port; the reader task accepts one client and reads until
		// privaro_ft closes the connection.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var lines = Task.Run(() => new StreamReader(listener.AcceptTcpClient().GetStream()).ReadToEnd());
		var run = Cli.Run("-datastore", ds, "-playback", "Sample.Hello", "-session_host", "127.0.0.1", "-session_port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString(),
			"-session_id", "7", "-user", "u", "-password", "p", "-project", "proj", "-build", "b1", "-logfolder", "f", "-log", "run1");
		Assert.Equal(0, run.Code);
		string text = await lines;
		// The session stream starts with a LOGIN line that carries the session settings, followed
		// by the same tab-separated events that a text log holds.
		Assert.StartsWith("LOGIN\tsession_id=7\tuser=u\tpassword=p\tproject=proj\tproject_name=\tbuild=b1\tlogfolder=f\tlog=run1\nINFO\tSCRIPT_START", text);
		Assert.EndsWith("PASS\tSCRIPT_END\tScript end: Sample.Hello\n", text);
		listener.Stop();

		// The TestManager format without -session_host and -session_port is refused.
		run = Cli.Run("-datastore", ds, "-playback", "Sample.Hello", "-rt.log_format", "TestManager");
		Assert.Equal(1, run.Code);
		Assert.Contains("needs -session_host and -session_port", run.Err);
	}
}
