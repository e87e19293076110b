/*
 * Launches an IDE and attaches to it. It records the mailslots of the contexts already running,
 * starts the launcher with the IDE type as its argument, then polls the contexts for a new
 * mailslot. That new mailslot becomes the session's IDE client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Privaro.Test.Ft.Sys;
using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Launches the IDE named by PRIVARO_FT_IDE_&lt;TYPE&gt; and makes it the session's IDE once its
	/// test context shows, within 30 seconds.
	/// </summary>
	public class StartIde : ICmdLineObject
	{
		private String ideType;

		public StartIde(String ideType)
		{
			this.ideType = ideType;
		}

		public void Run()
		{
			// E.g. type "java" reads PRIVARO_FT_IDE_JAVA.
			String variable = "PRIVARO_FT_IDE_" + ideType.ToUpper();
			String executable = Environment.GetEnvironmentVariable(variable);
			if (String.IsNullOrEmpty(executable))
				throw new CommandLineProcessingException("startide", Message.Fmt("privaro_ft.startide.no_launcher", ideType, variable));

			// Taken before launch, so an IDE of the same type that is already running is not
			// picked.
			List<String> running = new List<String>();
			foreach (TestContext.Reference context in TestContext.GetTestContexts())
				running.Add(context.GetMailslotName());
			Process.Start(executable, ideType);
			// Polls every 200 ms until 30 seconds have passed.
			for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(200))
			{
				foreach (TestContext.Reference context in TestContext.GetTestContexts())
				{
					String mailslot = context.GetMailslotName();
					// The first new mailslot that starts with the type, case-sensitively, is
					// taken.
					if (mailslot.StartsWith(ideType) && !running.Contains(mailslot))
					{
						Privaro_ft_impl.SetIDEClient(new Privaro_ide_client(mailslot, ideType));
						return;
					}
				}
			}
			throw new CommandLineProcessingException("startide", Message.Fmt("privaro_ft.startide.no_context", ideType, executable));
		}
	}
}
