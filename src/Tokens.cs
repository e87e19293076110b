using System;

namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// The product's fixed names.
	/// </summary>
	public class Tokens
	{
		public const String FT_EXE = "privaro_ft";
		public const String FT_VERSION = "1.0";
	}
}
