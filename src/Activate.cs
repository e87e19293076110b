namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Brings the session's IDE to the front.
	/// </summary>
	public class Activate : ICmdLineObject
	{
		public void Run()
		{
			Privaro_ft_impl.GetIDEClient("activate").Activate();
		}
	}
}
