using System;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// A playback log.
	/// </summary>
	public interface ILog
	{
		ILogMessage CreateMessage(LogType type, LogEvent logEvent, String headline);

		void Write(ILogMessage message);
	}
}
