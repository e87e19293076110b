using System;

namespace Privaro.Test.Ft {

	/// <summary>
	/// The base of the exceptions the product raises.
	/// </summary>
	public class PrivaroTestException : Exception
	{
		public PrivaroTestException()
			: base()
		{
		}

		public PrivaroTestException(String message)
			: base(message)
		{
		}
	}
}
