using System;

namespace Privaro.Test.Ft {

	/// <summary>
	/// Raised when a script cannot be compiled.
	/// </summary>
	public class ScriptCompileException : PrivaroTestException
	{
		public ScriptCompileException(String message)
			: base(message)
		{
		}
	}
}
