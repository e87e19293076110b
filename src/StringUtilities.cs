using System;
using System.Text.RegularExpressions;

namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// String helpers of the command line.
	/// </summary>
	public class StringUtilities
	{
		/// <summary>
		/// Decodes the \uXXXX escapes of a string; one with none comes back as it is.
		/// </summary>
		public static String GetUnencodedString(String s)
		{
			return Regex.Replace(s, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
		}
	}
}
