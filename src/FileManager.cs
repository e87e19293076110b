using System;
using System.IO;

namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// File name helpers.
	/// </summary>
	public class FileManager
	{
		/// <summary>
		/// Turns both kinds of slash into the host's separator.
		/// </summary>
		public static String ToHostFileName(String name)
		{
			return name.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
		}
	}
}
