using System;

using Privaro.Test.Ft.Services;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// Sets one option of the run.
	/// </summary>
	public class Option : ICmdLineObject
	{
		private String name;
		private String value;

		public Option(String name, String value)
		{
			this.name = name;
			this.value = value;
		}

		public void Run()
		{
			OptionManager.SetOption(name, value);
		}
	}
}
