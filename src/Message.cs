using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// Formats the sentences of the embedded messages.properties catalog.
	/// </summary>
	public class Message
	{
		private static Dictionary<String, String> catalog;

		/// <summary>
		/// Fills {0}, {1}.. of the key's sentence; a placeholder with no argument is left empty, an
		/// unknown key stands for itself.
		/// </summary>
		public static String Fmt(String key, params object[] args)
		{
			if (catalog == null)
			{
				catalog = new Dictionary<String, String>();
				using (StreamReader reader = new StreamReader(typeof(Message).Assembly.GetManifestResourceStream("messages.properties")))
				{
					String line;
					while ((line = reader.ReadLine()) != null)
					{
						int eq = line.IndexOf('=');
						if (eq > 0 && !line.StartsWith("#"))
							catalog[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
			}
			String pattern;
			if (!catalog.TryGetValue(key, out pattern))
				pattern = key;
			return Regex.Replace(pattern, @"\{(\d+)\}", m =>
			{
				int n = int.Parse(m.Groups[1].Value);
				return n < args.Length ? Convert.ToString(args[n]) : "";
			});
		}
	}
}
