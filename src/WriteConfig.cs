/*
 * Rewrites the .config file beside a given executable so that its startup section lists exactly
 * two supportedRuntime entries in a fixed order, while keeping every other element of an existing
 * config. Run does this work inside a session that it opens first and closes in a finally block,
 * so the session also ends when the checks throw.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Writes &lt;executable&gt;.config so that the executable runs on a framework the product
	/// accepts, keeping all else the config holds.
	/// </summary>
	public class WriteConfig : ICmdLineObject
	{
		private String executable;

		public WriteConfig(String executable)
		{
			this.executable = executable;
		}

		public void Run()
		{
			Privaro_ft_impl impl = new Privaro_ft_impl();
			impl.InitTheSession(null);
			try
			{
				if (!File.Exists(executable))
					throw new CommandLineProcessingException("writeconfig", Message.Fmt("privaro_ft.writeconfig.no_executable", executable));
				String file = executable + ".config";
				// A missing config starts as a bare configuration root, so the startup lookup
				// below always has a root to search.
				XDocument config = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
				XElement startup = config.Root.Element("startup");
				if (startup == null)
				{
					startup = new XElement("startup");
					config.Root.Add(startup);
				}
				// Removing the old entries first keeps each rerun from adding two more; an entry
				// such as v1.1.4322 is dropped.
				startup.Elements("supportedRuntime").Remove();
				startup.Add(new XElement("supportedRuntime", new XAttribute("version", "v4.0.30319")),
					new XElement("supportedRuntime", new XAttribute("version", "v2.0.50727")));
				config.Save(file);
				Console.WriteLine(Message.Fmt("privaro_ft.writeconfig.written", file));
			}
			finally
			{
				impl.TerminateTheSession();
			}
		}
	}
}
