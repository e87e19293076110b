using System.Diagnostics;

/// <summary>
/// Runs the built privaro_ft.dll as a user does, on datastores made in a temp folder.
/// </summary>
public static class Cli
{
	public static (int Code, string Out, string Err) RunWith(Dictionary<string, string> env, params string[] args)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "privaro_ft.dll"));
		foreach (string arg in args)
			start.ArgumentList.Add(arg);
		foreach (var pair in env ?? new Dictionary<string, string>())
			start.Environment[pair.Key] = pair.Value;
		using var process = Process.Start(start);
		var err = process.StandardError.ReadToEndAsync();
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return (process.ExitCode, output, err.Result);
	}

	public static (int Code, string Out, string Err) Run(params string[] args)
	{
		return RunWith(null, args);
	}

	/// <summary>
	/// A new datastore holding the files given as path, content pairs.
	/// </summary>
	public static string Datastore(params string[] files)
	{
		string ds = Directory.CreateTempSubdirectory("pft").FullName;
		for (int i = 0; i < files.Length; i += 2)
		{
			string file = Path.Combine(ds, files[i]);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, files[i + 1]);
		}
		return ds;
	}

	/// <summary>
	/// A VB script Sample.&lt;name&gt; whose TestMain runs the body.
	/// </summary>
	public static string Vb(string name, string body)
	{
		return "Namespace Sample\nPublic Class " + name + "\nPublic Sub TestMain(args() As Object)\n" + body + "\nEnd Sub\nEnd Class\nEnd Namespace\n";
	}
}
