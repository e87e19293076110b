/*
 * Points privaro_ft at a fresh temp install folder through PRIVARO_FT_INSTALL_DIR and checks the
 * files it writes there. These are security.config for FullTrust code groups, the config beside an
 * executable from -writeconfig, and armconfigure from -armenable.
 */
using Xunit;

/// <summary>
/// Full trust, .NET configs and ARM enablement, in an install folder of the test's own.
/// </summary>
public class SetupTests
{
	readonly string install = Directory.CreateTempSubdirectory("pft").FullName;

	(int Code, string Out, string Err) Run(params string[] args)
	{
		return Cli.RunWith(new() { ["PRIVARO_FT_INSTALL_DIR"] = install }, args);
	}

	[Fact]
	public void FullTrustIsAddedAndRemoved()
	{
		string ds1 = Cli.Datastore(), ds2 = Cli.Datastore();
		Assert.Contains("Added FullTrust for " + ds1, Run("-datastore", ds1, "-addfulltrust").Out);
		// ds2 is given here with a trailing slash and later without one, yet exactly one group
		// named ds2 must remain, so the slash is dropped and a repeated add does not duplicate the
		// group.
		Run("-datastore", ds2 + "/", "-addfulltrust");
		Assert.Contains("Removed FullTrust for " + ds1, Run("-datastore", ds1, "-removefulltrust").Out);
		Run("-datastore", ds2, "-addfulltrust");
		var groups = System.Xml.Linq.XElement.Load(Path.Combine(install, "security.config")).Elements("CodeGroup").ToList();
		Assert.Single(groups);
		Assert.Equal(ds2, (string)groups[0].Attribute("Name"));
		Assert.Equal("FullTrust", (string)groups[0].Attribute("PermissionSetName"));
		Assert.Equal("file://" + ds2 + "/*", (string)groups[0].Element("IMembershipCondition").Attribute("Url"));

		// Without a -datastore, -addfulltrust fails with exit code 1.
		var run = Run("-addfulltrust");
		Assert.Equal(1, run.Code);
		Assert.Contains("-addfulltrust needs a -datastore before it.", run.Err);
	}

	[Fact]
	public void WriteConfigKeepsOtherContent()
	{
		string exe = Path.Combine(install, "app.exe");
		File.WriteAllText(exe, "");
		// The old config holds an appSettings element and an older supportedRuntime; only the
		// older entry may go, and the two new entries must appear in order, indented four spaces
		// as Save writes them at that depth.
		File.WriteAllText(exe + ".config", "<configuration><appSettings /><startup><supportedRuntime version=\"v1.1.4322\" /></startup></configuration>");
		Assert.Equal(0, Run("-writeconfig", exe).Code);
		string config = File.ReadAllText(exe + ".config");
		Assert.Contains("<appSettings />", config);
		Assert.DoesNotContain("v1.1.4322", config);
		Assert.Contains("<supportedRuntime version=\"v4.0.30319\" />\n    <supportedRuntime version=\"v2.0.50727\" />", config);

		// A missing executable fails with exit code 1, and the message names its path.
		var run = Run("-writeconfig", exe + ".missing");
		Assert.Equal(1, run.Code);
		Assert.Contains("-writeconfig failed: The executable " + exe + ".missing does not exist.", run.Err);
	}

	[Fact]
	public void ArmEnableWritesTheConfigureFile()
	{
		Assert.Equal(0, Run("-armenable", "true").Code);
		Assert.Equal("arm.enabled=true\n", File.ReadAllText(Path.Combine(install, "armconfigure")));
		// The value is read without regard to case and written in lowercase; any value other than
		// true or false is refused with exit code 1.
		Assert.Equal(0, Run("-armenable", "FALSE").Code);
		Assert.Equal("arm.enabled=false\n", File.ReadAllText(Path.Combine(install, "armconfigure")));
		Assert.Equal(1, Run("-armenable", "maybe").Code);
	}
}
