using System.IO;
using System.Xml;
using Microsoft.ApplicationBlocks.ApplicationUpdater;
using Xunit;

namespace HISClinic.Tests
{
	public class UpdaterTests
	{
		[Fact]
		public void SelfUpdaterKeepsIntervalAndLogInConfig()
		{
			var updater = new SelfUpdater();
			updater.Interval = 120;
			Assert.Equal(120, updater.Interval);
			updater.LogFile = "/tmp/hisclinic-update.log";
			Assert.Equal("/tmp/hisclinic-update.log", updater.LogFile);
			updater.LogFile = "";
			Assert.Equal("", updater.LogFile);
		}

		[Fact]
		public void NewerServerVersionIsCopiedPostProcessedAndStarted()
		{
			// A random temp folder keeps each run separate from earlier runs.
			string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), server = Path.Combine(root, "server");
			// The specific C:\old paths are replaced before bare C:\old, which would otherwise
			// rewrite their prefix first. An xmlFile element pointing at the server manifest is
			// inserted before xmlFileDest.
			string config = ConfigTests.Write(root, "HISClinic.exe.config", ConfigTests.AppConfig
				.Replace(@"C:\old\update.log", root + "/update.log").Replace(@"C:\old\tmp", root + "/DownloadFiles")
				.Replace(@"C:\old\ServerManifest.xml", root + "/ServerManifest.xml").Replace(@"C:\old\AppStart", root + "/AppStart").Replace(@"C:\old", root)
				.Replace("<xmlFileDest>", "<xmlFile>" + server + "/ServerManifest.xml</xmlFile><xmlFileDest>"));
			string appStart = ConfigTests.Write(root, "AppStart.exe.config", "<configuration><appFolderName>" + root + "/1.0.0.0</appFolderName></configuration>");
			ConfigTests.Write(server, "ServerManifest.xml", "<manifest version=\"2.0.0.0\"><postProcessor assembly=\"PostProcessor.dll\" type=\"PostProcessor.Processor\" /></manifest>");
			string offered = Path.Combine(server, "2.0.0.0");
			ConfigTests.Write(offered, "HISClinic.exe.config", ConfigTests.AppConfig);
			// Places the assembly containing PostProcessor.Processor beside the offered files so
			// the manifest's postProcessor entry can load it.
			File.Copy(typeof(PostProcessor.Processor).Assembly.Location, Path.Combine(offered, "PostProcessor.dll"));

			var manager = new ApplicationUpdateManager(config);
			string applied = null;
			manager.UpdateApplied += (s, e) => applied = e.Version;
			Assert.True(manager.CheckForUpdate());
			Assert.Equal("2.0.0.0", applied);
			var doc = new XmlDocument();
			doc.Load(Path.Combine(root, "2.0.0.0", "HISClinic.exe.config"));
			// The server copy still holds the unedited AppConfig, so a baseDir equal to root shows
			// that the installed copy was rewritten.
			Assert.Equal(root, doc.SelectSingleNode("//baseDir").InnerText);
			doc.Load(appStart);
			Assert.Equal(Path.Combine(root, "2.0.0.0"), doc.SelectSingleNode("//appFolderName").InnerText);
			Assert.Contains("2.0.0.0", File.ReadAllText(Path.Combine(root, "update.log")));
			Assert.False(manager.CheckForUpdate());
		}
	}
}
