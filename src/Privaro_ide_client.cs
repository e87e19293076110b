using System;
using System.IO;
using System.IO.Pipes;

using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Talks to an IDE over the named pipe named after its mailslot: each call connects, sends one
	/// request line and reads one reply line.
	/// </summary>
	public class Privaro_ide_client : IPrivaro_ide
	{
		private String mailslot;
		private String ideType;

		public Privaro_ide_client(String mailslot, String ideType)
		{
			this.mailslot = mailslot;
			this.ideType = ideType;
		}

		private String Send(String request)
		{
			try
			{
				using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", mailslot, PipeDirection.InOut))
				{
					pipe.Connect(5000);
					StreamWriter writer = new StreamWriter(pipe);
					writer.WriteLine(request);
					writer.Flush();
					String reply = new StreamReader(pipe).ReadLine();
					if (reply == null)
						throw new IOException(request);
					return reply;
				}
			}
			catch (Exception e) when (e is IOException || e is TimeoutException)
			{
				throw new PrivaroTestException(Message.Fmt("privaro_ft.ide.no_answer", ideType, mailslot, e.Message));
			}
		}

		public void Activate()
		{
			Send("activate");
		}

		public String GetDatastore()
		{
			return Send("datastore");
		}

		public void OpenDatastore(String datastore)
		{
			Send("open " + datastore);
		}

		public void Log(String text)
		{
			Send("log " + text);
		}
	}
}
