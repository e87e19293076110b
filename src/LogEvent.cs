namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// What a log message reports.
	/// </summary>
	public enum LogEvent
	{
		HARNESS, SCRIPT_START, SCRIPT_END
	}
}
