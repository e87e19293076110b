/*
 * Runs privaro_ft through Cli as a separate process and checks exit codes, stdout, stderr and
 * written files. The cases cover help output, refused lines, datastore version checks, log format
 * parsing, password masking in the debug trace and escape decoding. Every case here expects exit
 * code 0 on success and 1 on a refused line or a failed command.
 */
using Xunit;

/// <summary>
/// The command line and the core every command passes through.
/// </summary>
public class CommandLineTests
{
	[Fact]
	public void HelpPrintsUsage()
	{
		// No arguments, -help and -? must each print the usage text and exit with 0.
		foreach (string[] args in new[] { new string[0], new[] { "-help" }, new[] { "-?" } })
		{
			var run = Cli.Run(args);
			Assert.Equal(0, run.Code);
			Assert.Contains("Usage:", run.Out);
		}
	}

	[Fact]
	public void BadLinesAreRefused()
	{
		string ds = Cli.Datastore();
		// Each key is a text that stderr must contain, and its value is the command line that must
		// be refused with it.
		var cases = new Dictionary<string, string[]>
		{
			["the datastore folder /no/such does not exist"] = new[] { "-datastore", "/no/such" },
			["Only one -datastore may be given"] = new[] { "-datastore", ds, "-datastore", ds },
			["-playback needs a script name"] = new[] { "-datastore", ds, "-playback" },
			["The argument naked follows no -playback"] = new[] { "-datastore", ds, "naked" },
		};
		foreach (var pair in cases)
		{
			var run = Cli.Run(pair.Value);
			Assert.Equal(1, run.Code);
			Assert.Contains("Invalid command line: ", run.Err);
			Assert.Contains(pair.Key, run.Err);
		}
	}

	[Fact]
	public void DatastoreVersionIsChecked()
	{
		// A major version of 2.0 in .dsdef must stop the compile before any dll is written; after
		// the file is changed to 1.3, the run only warns, on stdout and as the first log line, and
		// the playback still succeeds.
		string ds = Cli.Datastore(".dsdef", "version=2.0\n", "Sample/Hello.vb", Cli.Vb("Hello", ""));
		var run = Cli.Run("-datastore", ds, "-compile", "Sample.Hello");
		Assert.Equal(1, run.Code);
		Assert.Contains("major version differs", run.Err);
		Assert.False(File.Exists(Path.Combine(ds, "bin", "Sample.Hello.dll")));

		File.WriteAllText(Path.Combine(ds, ".dsdef"), "version=1.3\n");
		// A bare -playback after -compile plays back the script that was just compiled.
		run = Cli.Run("-datastore", ds, "-rt.log_format", "text", "-compile", "Sample.Hello", "-playback");
		Assert.Equal(0, run.Code);
		Assert.Contains("minor version differs", run.Out);
		Assert.StartsWith("WARNING\tHARNESS\tDatastore version mismatch", File.ReadAllText(Path.Combine(ds, "logs", "Sample.Hello", "log.txt")));
	}

	[Fact]
	public void LogFormatIsChecked()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", ""));
		var run = Cli.Run("-datastore", ds, "-rt.log_format", "bogus");
		Assert.Equal(1, run.Code);
		Assert.Contains("bogus [html,text,TPTP,TestManager,none]", run.Err);

		// The format name is matched without regard to case: XML is accepted and recorded in
		// lowercase in the log's properties, while an unknown name is refused with the list of
		// choices.
		run = Cli.Run("-datastore", ds, "-rt.log_format", "XML", "-compile", "Sample.Hello", "-playback");
		Assert.Equal(0, run.Code);
		Assert.Contains("<property name=\"rt.log_format\" value=\"xml\" />", File.ReadAllText(Path.Combine(ds, "logs", "Sample.Hello", "log.xml")));
	}

	[Fact]
	public void DebugTraceMasksThePassword()
	{
		// With PRIVARO_FT_DEBUG=1, each argument is echoed to stderr as args[i]=value, and the
		// value that follows -password is masked.
		var run = Cli.RunWith(new() { ["PRIVARO_FT_DEBUG"] = "1" }, "-password", "secret", "-help");
		Assert.Contains("args[0]=-password", run.Err);
		Assert.Contains("args[1]=********", run.Err);
		Assert.DoesNotContain("secret", run.Err);
	}

	[Fact]
	public void EscapedArgumentsAreDecoded()
	{
		var run = Cli.Run("-datastore", "/no/caf\\u00e9");
		Assert.Contains("/no/café does not exist", run.Err);
	}
}
