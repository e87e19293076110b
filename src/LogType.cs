namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// The kind of a log message.
	/// </summary>
	public enum LogType
	{
		INFO, WARNING, ERROR, PASS, FAIL
	}
}
