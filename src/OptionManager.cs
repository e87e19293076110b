using System;
using System.Collections.Generic;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// The options of this run, set from the command line.
	/// </summary>
	public class OptionManager
	{
		public const String LOG_FORMAT = "rt.log_format";

		private static Dictionary<String, String> options = new Dictionary<String, String>();

		public static void SetOption(String name, String value)
		{
			options[name] = value;
		}

		/// <summary>
		/// The option's value, or null when it is not set; rt.log_format defaults to html.
		/// </summary>
		public static String GetOption(String name)
		{
			String value;
			if (options.TryGetValue(name, out value))
				return value;
			return name.Equals(LOG_FORMAT) ? "html" : null;
		}

		public static IDictionary<String, String> GetOptions()
		{
			return options;
		}

		/// <summary>
		/// A run started by TestManager logs to TestManager.
		/// </summary>
		public static void NotifyRunFromTestManager()
		{
			SetOption(LOG_FORMAT, "TestManager");
		}
	}
}
