using System;

namespace Privaro.Test.Ft {

	/// <summary>
	/// Raised when a script cannot be played back.
	/// </summary>
	public class ScriptPlaybackException : PrivaroTestException
	{
		public ScriptPlaybackException(String message)
			: base(message)
		{
		}
	}
}
