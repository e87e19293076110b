namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// A command of the command line.
	/// </summary>
	public interface ICmdLineObject
	{
		void Run();
	}
}
