using System;

using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Application {

	/// <summary>
	/// A session of the product: the datastore the commands work on, and the IDE they talk to. A
	/// session opened inside another hands the datastore back to it when it ends.
	/// </summary>
	public class Privaro_ft_impl
	{
		private static IPrivaro_ide ideClient = null;
		private static Privaro_ft_impl current = null;

		private Privaro_ft_impl outer = null;
		private String datastore = null;
		private String mailslotName = null;

		public static void SetIDEClient(IPrivaro_ide client)
		{
			ideClient = client;
		}

		/// <summary>
		/// The session's IDE; the option that needs it fails when there is none.
		/// </summary>
		public static IPrivaro_ide GetIDEClient(String option)
		{
			if (ideClient == null)
				throw new CommandLineProcessingException(option, Message.Fmt("privaro_ft.no_ide"));
			return ideClient;
		}

		/// <summary>
		/// The datastore of the current session, or null.
		/// </summary>
		public static String GetDatastore()
		{
			return current == null ? null : current.datastore;
		}

		/// <summary>
		/// Works on the datastore given, else on the one the IDE has open.
		/// </summary>
		public void InitTheSession(String datastore)
		{
			if (datastore == null && ideClient != null)
				datastore = ideClient.GetDatastore();
			this.datastore = String.IsNullOrEmpty(datastore) ? null : datastore;
			outer = current;
			current = this;
		}

		public void TerminateTheSession()
		{
			if (current == this)
				current = outer;
		}

		public void SetMailslotName(String name)
		{
			mailslotName = name;
		}
	}
}
