using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Brings the session's IDE to the front.
	/// </summary>
	public class Activate : ICmdLineObject
	{
		public void Run()
		{
			IPrivaro_ide ide = Privaro_ft_impl.GetIDEClient();
			if (ide == null)
				throw new CommandLineProcessingException("activate", Message.Fmt("privaro_ft.no_ide"));
			ide.Activate();
		}
	}
}
