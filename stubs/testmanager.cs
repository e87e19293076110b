#!/usr/bin/env dotnet
// Stand-in for the TestManager server, which cannot run here. Usage: stubs/testmanager.cs <port>.
// It listens on 127.0.0.1 at the port, prints each line it receives with the password masked, and
// runs until it is stopped.
#:property Nullable=disable
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("testmanager on 127.0.0.1:" + args[0]);
while (true)
{
	using (TcpClient client = listener.AcceptTcpClient())
	{
		StreamReader reader = new StreamReader(client.GetStream());
		String line;
		while ((line = reader.ReadLine()) != null)
			Console.WriteLine(Regex.Replace(line, "password=[^\t]*", "password=********"));
	}
}
