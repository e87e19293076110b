using System;
using System.IO;

using Privaro.Test.Ft.Application;

namespace Privaro.Test.Ft.Script.Impl {

	/// <summary>
	/// A command on a script A.B.Name, whose files are &lt;ds&gt;/A/B/Name.* and whose compiled
	/// form is &lt;ds&gt;/bin/A.B.Name.dll, in the session's datastore.
	/// </summary>
	public abstract class ScriptBase : ICmdLineObject
	{
		protected String script;

		protected ScriptBase(String script)
		{
			this.script = script;
		}

		public String GetScript()
		{
			return script;
		}

		protected static String GetDatastore()
		{
			return Privaro_ft_impl.GetDatastore();
		}

		protected static String GetScriptFile(String datastore, String script, String extension)
		{
			return Path.Combine(datastore, script.Replace('.', Path.DirectorySeparatorChar) + extension);
		}

		protected static String GetAssemblyFile(String datastore, String script)
		{
			return Path.Combine(datastore, "bin", script + ".dll");
		}

		public abstract void Run();
	}
}
