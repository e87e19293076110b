using System;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// One message of a playback log.
	/// </summary>
	public interface ILogMessage
	{
		void SetProperty(String name, String value);
	}
}
