using System;

namespace Privaro.Test.Ft {

	/// <summary>
	/// Raised when the runtime security policy cannot be changed.
	/// </summary>
	public class RuntimeSecurityPolicyException : PrivaroTestException
	{
		public RuntimeSecurityPolicyException(String message)
			: base(message)
		{
		}
	}
}
