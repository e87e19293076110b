using System;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// A running IDE.
	/// </summary>
	public interface IPrivaro_ide
	{
		void Activate();

		String GetDatastore();

		void OpenDatastore(String datastore);

		void Log(String text);
	}
}
