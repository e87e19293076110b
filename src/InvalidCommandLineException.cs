using System;

namespace Privaro.Test.Ft {

	/// <summary>
	/// Raised when the command line cannot be parsed.
	/// </summary>
	public class InvalidCommandLineException : PrivaroTestException
	{
		public InvalidCommandLineException(String message)
			: base(message)
		{
		}
	}
}
