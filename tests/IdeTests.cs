/*
 * Starts the IDE process from stubs/ide.cs, which registers a context file and serves a named
 * pipe, then runs privaro_ft commands that reach it through -idetype or -idemailslot. The tests
 * compare the request lines that the process printed. The type field includes a tick count, so
 * each test instance finds its own context file among the others in the shared folder.
 */
using System.Diagnostics;
using Xunit;

/// <summary>
/// The IDE commands, against the IDE stand-in stubs/ide.cs.
/// </summary>
public class IdeTests
{
	readonly string type = "t" + Environment.TickCount64;

	/// <summary>
	/// Starts the stand-in and waits for its test context; returns it and its mailslot name.
	/// </summary>
	(Process, string) StartIde(string ds)
	{
		var start = new ProcessStartInfo("dotnet", new[] { Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/ide.cs")), type, ds }) { RedirectStandardOutput = true };
		var ide = Process.Start(start);
		string contexts = Path.Combine(Path.GetTempPath(), "privaro_ft_contexts");
		// Polls up to 600 times, 100 ms apart (about one minute), for a context file that starts
		// with this type; that file's content, <type>_<pid>, is the pipe name.
		for (int i = 0; i < 600; i++, Thread.Sleep(100))
		{
			foreach (string file in Directory.Exists(contexts) ? Directory.GetFiles(contexts) : new string[0])
			{
				if (File.ReadAllText(file).StartsWith(type))
					return (ide, File.ReadAllText(file));
			}
		}
		throw new TimeoutException("the IDE stand-in did not start");
	}

	static string Stop(Process ide)
	{
		// Kill(true) ends the whole process tree, after which reading stdout to its end collects
		// everything the process printed.
		ide.Kill(true);
		return ide.StandardOutput.ReadToEnd();
	}

	[Fact]
	public void IdeCommands()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", ""));
		var (ide, mailslot) = StartIde(ds);
		Assert.Equal(0, Cli.Run("-idetype", type, "-activate").Code);
		Assert.Equal(0, Cli.Run("-idemailslot", mailslot, "-idetype", type, "-activate").Code);
		Assert.Equal(0, Cli.Run("-datastore", ds, "-rt.log_format", "none", "-logmailslot", mailslot, "-compile", "Sample.Hello", "-playback").Code);
		// Each of the two -activate runs first asks for the datastore and then activates; the
		// playback then sends each log line as its own log request.
		Assert.EndsWith("datastore\nactivate\ndatastore\nactivate\nlog INFO\tSCRIPT_START\tScript start: Sample.Hello\titeration_count=1\targuments=\trt.log_format=none\n"
			+ "log INFO\tHARNESS\tIteration 1 of 1\nlog PASS\tSCRIPT_END\tScript end: Sample.Hello\n", Stop(ide));

		// Without -idetype or -idemailslot, -activate fails with exit code 1.
		var run = Cli.Run("-activate");
		Assert.Equal(1, run.Code);
		Assert.Contains("-activate failed: No IDE", run.Err);
	}

	[Fact]
	public void DatastoreComesFromTheIde()
	{
		string ds = Cli.Datastore("Sample/Hello.vb", Cli.Vb("Hello", ""));
		var (ide, _) = StartIde(ds);
		// No -datastore is given here, so the compile must take its folder from the IDE's
		// datastore reply.
		var run = Cli.Run("-idetype", type, "-compile", "Sample.Hello");
		Stop(ide);
		Assert.Equal(0, run.Code);
		Assert.True(File.Exists(Path.Combine(ds, "bin", "Sample.Hello.dll")));
	}
}
