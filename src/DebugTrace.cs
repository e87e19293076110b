namespace Privaro.Test.Ft.Util {

	/// <summary>
	/// The levels of the debug trace.
	/// </summary>
	public class DebugTrace
	{
		public enum MessageLevel
		{
			Verbose
		}
	}
}
