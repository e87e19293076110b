using System;
using System.IO;

using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Services {

	/// <summary>
	/// A datastore's definition, read from the version=MAJOR.MINOR line of &lt;ds&gt;/.dsdef.
	/// </summary>
	public class DatastoreDefinition
	{
		private Version version;

		private DatastoreDefinition(Version version)
		{
			this.version = version;
		}

		/// <summary>
		/// Null when the datastore has no definition or it names no version.
		/// </summary>
		public static DatastoreDefinition Get(String datastore)
		{
			String file = Path.Combine(datastore, ".dsdef");
			if (File.Exists(file))
			{
				foreach (String line in File.ReadAllLines(file))
				{
					if (line.Trim().StartsWith("version="))
						return new DatastoreDefinition(Version.Parse(line.Trim().Substring("version=".Length)));
				}
			}
			return null;
		}

		public int CompareMajorVersion()
		{
			return version.Major.CompareTo(Version.Parse(Tokens.FT_VERSION).Major);
		}

		public int CompareMinorVersion()
		{
			return version.Minor.CompareTo(Version.Parse(Tokens.FT_VERSION).Minor);
		}
	}
}
