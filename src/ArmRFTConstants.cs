using System;
using System.IO;

using Privaro.Test.Ft.Sys;

namespace com.ibm.privaro.test.lt.arm {

	/// <summary>
	/// The ARM configure file in the install folder, and the lines the ARM agent reads from it.
	/// </summary>
	public class ArmRFTConstants
	{
		public static readonly String ARM_CONFIGURE_FILE = Path.Combine(FtInstallOptions.GetInstallDir(), "armconfigure");
		public const String ARM_CONFIGURE_ENABLE = "arm.enabled=true";
		public const String ARM_CONFIGURE_DISABLE = "arm.enabled=false";
	}
}
