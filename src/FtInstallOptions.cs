using System;

namespace Privaro.Test.Ft.Sys {

	/// <summary>
	/// Where the product is installed: PRIVARO_FT_INSTALL_DIR, else the program's own folder.
	/// </summary>
	public class FtInstallOptions
	{
		public static String GetInstallDir()
		{
			String dir = Environment.GetEnvironmentVariable("PRIVARO_FT_INSTALL_DIR");
			return String.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir;
		}
	}
}
