namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Has the session's IDE open the session's datastore.
	/// </summary>
	public class CheckDatastore : ICmdLineObject
	{
		public void Run()
		{
			Privaro_ft_impl.GetIDEClient("datastore").OpenDatastore(Privaro_ft_impl.GetDatastore());
		}
	}
}
