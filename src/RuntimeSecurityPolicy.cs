/*
 * Edits the XML policy file in place. The file is loaded, or a new PolicyLevel is started when it
 * is missing. Any CodeGroup already named after the datastore's path is dropped. For ADD, a
 * FullTrust group matching the datastore's URL is then appended. The file is saved, and the path
 * and file are reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Privaro.Test.Ft.Sys;
using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Grants or takes back FullTrust for a datastore in the machine policy level, kept as XML in
	/// &lt;install&gt;/security.config: one UnionCodeGroup named after the datastore's full path.
	/// </summary>
	public class RuntimeSecurityPolicy : ICmdLineObject
	{
		public enum Action
		{
			ADD, REMOVE
		}

		private String datastore;
		private Action action;

		public RuntimeSecurityPolicy(Action action)
			: this(null, action)
		{
		}

		public RuntimeSecurityPolicy(String datastore, Action action)
		{
			this.datastore = datastore;
			this.action = action;
		}

		public void Run()
		{
			// Reached through the one-argument constructor; the message names the flag that needed
			// a datastore.
			if (datastore == null)
				throw new RuntimeSecurityPolicyException(Message.Fmt("privaro_ft.fulltrust.no_datastore", action == Action.ADD ? "-addfulltrust" : "-removefulltrust"));
			// Resolved against the current directory and stripped of a trailing separator, so "ds"
			// and "ds/" give the same group name.
			String path = Path.TrimEndingDirectorySeparator(Path.GetFullPath(datastore));
			String file = Path.Combine(FtInstallOptions.GetInstallDir(), "security.config");
			XElement level = File.Exists(file) ? XElement.Load(file) : new XElement("PolicyLevel", new XAttribute("version", "1"));
			// Removing first makes ADD replace an existing grant instead of duplicating it; REMOVE
			// with no match changes nothing.
			level.Elements("CodeGroup").Where(g => (String)g.Attribute("Name") == path).Remove();
			if (action == Action.ADD)
			{
				level.Add(new XElement("CodeGroup",
					new XAttribute("class", "UnionCodeGroup"), new XAttribute("version", "1"),
					new XAttribute("PermissionSetName", "FullTrust"), new XAttribute("Name", path),
					new XElement("IMembershipCondition",
						new XAttribute("class", "UrlMembershipCondition"), new XAttribute("version", "1"),
						new XAttribute("Url", new Uri(path).AbsoluteUri + "/*"))));
			}
			// Saved on every run, so REMOVE creates the file when it did not exist.
			level.Save(file);
			Console.WriteLine(Message.Fmt(action == Action.ADD ? "privaro_ft.fulltrust.added" : "privaro_ft.fulltrust.removed", path, file));
		}
	}
}
