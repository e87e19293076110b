using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Privaro.Test.Ft.Sys {

	/// <summary>
	/// The running test contexts: files in &lt;temp&gt;/privaro_ft_contexts named by process id, each
	/// holding the context's mailslot name.
	/// </summary>
	public class TestContext
	{
		/// <summary>
		/// One running test context.
		/// </summary>
		public class Reference
		{
			private int pid;
			private String mailslotName;

			public Reference(int pid, String mailslotName)
			{
				this.pid = pid;
				this.mailslotName = mailslotName;
			}

			public String GetMailslotName()
			{
				return mailslotName;
			}

			public bool IsCurrentContext()
			{
				return pid == Environment.ProcessId;
			}
		}

		private static String GetContextFolder()
		{
			return Path.Combine(Path.GetTempPath(), "privaro_ft_contexts");
		}

		/// <summary>
		/// Lists the contexts whose process still runs.
		/// </summary>
		public static Reference[] GetTestContexts()
		{
			List<Reference> contexts = new List<Reference>();
			if (Directory.Exists(GetContextFolder()))
			{
				foreach (String file in Directory.GetFiles(GetContextFolder()))
				{
					int pid;
					if (int.TryParse(Path.GetFileName(file), out pid) && IsAlive(pid))
						contexts.Add(new Reference(pid, File.ReadAllText(file).Trim()));
				}
			}
			return contexts.ToArray();
		}

		private static bool IsAlive(int pid)
		{
			try
			{
				return !Process.GetProcessById(pid).HasExited;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
	}
}
