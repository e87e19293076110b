/*
 * Reads the extension log types from the install folder's logextensions file as trimmed,
 * lower-cased, non-blank lines. It also keeps a snapshot of that list in memory for later lookups.
 * Validity checks read the file anew on each call, while load checks use the snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Privaro.Test.Ft.Sys;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// The extension log types: the lines of &lt;install&gt;/logextensions.
	/// </summary>
	public class LogExtensionUtil
	{
		private static List<String> loaded = new List<String>();

		private static List<String> ReadLogExtensions()
		{
			List<String> types = new List<String>();
			String file = Path.Combine(FtInstallOptions.GetInstallDir(), "logextensions");
			if (File.Exists(file))
			{
				foreach (String line in File.ReadAllLines(file))
				{
					// Blank and whitespace-only lines are skipped; a missing file gives an empty
					// list.
					if (line.Trim() != "")
						types.Add(line.Trim().ToLower());
				}
			}
			return types;
		}

		public static bool IsLogExtensionTypeValid(String type)
		{
			// Compared in lower case, so "XML" matches a line "xml"; a null type throws.
			return ReadLogExtensions().Contains(type.ToLower());
		}

		public static void UpdateLogExtensionsInMemory()
		{
			loaded = ReadLogExtensions();
		}

		public static bool IsLogExtensionLoaded(String type)
		{
			// Checks the snapshot last taken by UpdateLogExtensionsInMemory, not the file; it is
			// empty until then and after CloseJavaServer.
			return loaded.Contains(type);
		}

		public static void CloseJavaServer()
		{
			loaded.Clear();
		}
	}
}
