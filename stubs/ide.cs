#!/usr/bin/env dotnet
// Stand-in for the IDE (a development environment with the product's integration), which cannot
// run here. Usage: stubs/ide.cs <type> [datastore]. It registers the test context <type>_<pid> in
// <temp>/privaro_ft_contexts, serves a named pipe of that name (one request line, one reply line:
// activate, datastore, open <path>, log <text>), prints each request, and runs until it is stopped.
using System;
using System.IO;
using System.IO.Pipes;

String name = args[0] + "_" + Environment.ProcessId;
String datastore = args.Length > 1 ? args[1] : "";
String folder = Path.Combine(Path.GetTempPath(), "privaro_ft_contexts");
String context = Path.Combine(folder, Environment.ProcessId.ToString());
AppDomain.CurrentDomain.ProcessExit += delegate { File.Delete(context); };
Console.WriteLine("ide " + name);
NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
Directory.CreateDirectory(folder);
File.WriteAllText(context, name);
while (true)
{
	pipe.WaitForConnection();
	// The next instance listens before this one closes, so no client finds the pipe gone.
	NamedPipeServerStream next = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
	String request = new StreamReader(pipe).ReadLine() ?? "";
	Console.WriteLine(request);
	if (request.StartsWith("open "))
		datastore = request.Substring("open ".Length);
	StreamWriter writer = new StreamWriter(pipe);
	writer.WriteLine(request.Equals("datastore") ? datastore : "ok");
	writer.Flush();
	pipe.Dispose();
	pipe = next;
}
