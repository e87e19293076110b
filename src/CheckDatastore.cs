using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Has the session's IDE open the session's datastore.
	/// </summary>
	public class CheckDatastore : ICmdLineObject
	{
		public void Run()
		{
			IPrivaro_ide ide = Privaro_ft_impl.GetIDEClient();
			if (ide == null)
				throw new CommandLineProcessingException("datastore", Message.Fmt("privaro_ft.no_ide"));
			ide.OpenDatastore(Privaro_ft_impl.GetDatastore());
		}
	}
}
