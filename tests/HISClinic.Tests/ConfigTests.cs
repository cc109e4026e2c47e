/*
 * Tests ConfigFile and PostProcessor against a temporary copy of an updater config. They check
 * interval unit conversion, adding and removing the log listener and the exceptionManagement
 * switch. They also check moving every path under a new folder together with AppStart's folder
 * name, and repointing baseDir after an update.
 */
using System.IO;
using System.Xml;
using Config;
using Xunit;

namespace HISClinic.Tests
{
	public class ConfigTests
	{
		/// <summary>
		/// Sample config: polling every 5 minutes, every path under C:\old, and exceptionManagement
		/// off.
		/// </summary>
		internal const string AppConfig = @"<configuration><appUpdater><UpdaterConfiguration>
<polling type=""Minutes"" value=""5"" /><logListener logPath=""C:\old\update.log"" />
<application name=""Old""><client><baseDir>C:\old</baseDir><xmlFile>C:\old\AppStart.exe.config</xmlFile>
<tempDir>C:\old\tmp</tempDir></client><server><xmlFileDest>C:\old\ServerManifest.xml</xmlFileDest></server></application>
</UpdaterConfiguration></appUpdater><exceptionManagement mode=""off"" /></configuration>";

		internal static string Write(string dir, string name, string xml)
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name);
			File.WriteAllText(file, xml);
			return file;
		}

		/// <summary>
		/// Returns a random path only; Write creates the directory.
		/// </summary>
		static string TempDir() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		static XmlDocument Load(string file) { var d = new XmlDocument(); d.Load(file); return d; }

		[Fact]
		public void UpdateIntervalReadsUnitAndWritesSeconds()
		{
			string file = Write(TempDir(), "a.config", AppConfig);
			var cfg = new ConfigFile(file);
			// 5 Minutes reads as 300 seconds, and setting 90 rewrites the polling type as Seconds.
			// Unit names match regardless of case ("hours": 2 → 7200), and an unknown unit such as
			// Days throws.
			Assert.Equal(300, cfg.UpdateInterval);
			cfg.UpdateInterval = 90;
			XmlNode polling = Load(file).SelectSingleNode("//polling");
			Assert.Equal("Seconds", polling.Attributes["type"].Value);
			Assert.Equal(90, new ConfigFile(file).UpdateInterval);
			Assert.Equal(7200, cfg.ToSeconds(2, "hours"));
			Assert.Throws<ConfigException>(() => cfg.ToSeconds(1, "Days"));
		}

		[Fact]
		public void SetLogPathAddsAndRemovesListener()
		{
			// Starts with no listener. The first SetLogPath adds one and switches
			// exceptionManagement on, a second call keeps a single element, and an empty path
			// removes it and switches the mode off.
			string file = Write(TempDir(), "a.config", AppConfig.Replace(@"<logListener logPath=""C:\old\update.log"" />", ""));
			new ConfigFile(file).SetLogPath("/var/log/up.log");
			XmlDocument doc = Load(file);
			Assert.Equal("/var/log/up.log", doc.SelectSingleNode("//logListener/@logPath").Value);
			Assert.Equal("on", doc.SelectSingleNode("//exceptionManagement/@mode").Value);
			new ConfigFile(file).SetLogPath("x.log");
			Assert.Single(Load(file).GetElementsByTagName("logListener"));
			var cfg = new ConfigFile(file);
			cfg.SetLogPath("y.log");
			// A later save on the same instance must keep the log path set just before it.
			cfg.UpdateInterval = 60;
			Assert.Equal("y.log", Load(file).SelectSingleNode("//logListener/@logPath").Value);
			new ConfigFile(file).SetLogPath("");
			doc = Load(file);
			Assert.Null(doc.SelectSingleNode("//logListener"));
			Assert.Equal("off", doc.SelectSingleNode("//exceptionManagement/@mode").Value);
		}

		[Fact]
		public void ChangePathMovesEveryPathAndAppStart()
		{
			string dir = TempDir();
			string file = Write(dir, "HISClinic.exe.config", AppConfig);
			// ConfigFile joins with a backslash; MONO_IOMAP=all lets Mono open that path.
			Write(dir, "AppStart.exe.config", "<configuration><appStart><ClientApplicationInfo><appFolderName>old</appFolderName></ClientApplicationInfo></appStart></configuration>");
			// Renames the application and rebuilds each path from dir joined with a backslash.
			// AppStart's appFolderName becomes dir plus \1.0.0.0.
			new ConfigFile(file).ChangePath("HISClinic", dir);
			XmlDocument doc = Load(file);
			Assert.Equal("HISClinic", doc.SelectSingleNode("//application/@name").Value);
			Assert.Equal(dir, doc.SelectSingleNode("//baseDir").InnerText);
			Assert.Equal(dir + @"\AppStart.exe.config", doc.SelectSingleNode("//xmlFile").InnerText);
			Assert.Equal(dir + @"\DownloadFiles", doc.SelectSingleNode("//tempDir").InnerText);
			Assert.Equal(dir + @"\ServerManifest.xml", doc.SelectSingleNode("//xmlFileDest").InnerText);
			Assert.Equal(dir + @"\update.log", doc.SelectSingleNode("//logListener/@logPath").Value);
			Assert.Equal(dir + @"\1.0.0.0", Load(Path.Combine(dir, "AppStart.exe.config")).SelectSingleNode("//appFolderName").InnerText);

			File.Delete(Path.Combine(dir, "AppStart.exe.config"));
			// Without AppStart.exe.config beside the main config, ChangePath throws
			// ConfigException.
			Assert.Throws<ConfigException>(() => new ConfigFile(file).ChangePath("HISClinic", dir));
		}

		[Fact]
		public void PostProcessorPointsConfigBesideItAtParent()
		{
			string root = TempDir(), version = Path.Combine(root, "2.0.0.0");
			string file = Write(version, "HISClinic.exe.config", AppConfig);
			File.Copy(typeof(PostProcessor.Processor).Assembly.Location, Path.Combine(version, "PostProcessor.dll"));
			// Loaded from the copy, so the processor finds the config beside it as after an update.
			var type = System.Reflection.Assembly.LoadFile(Path.Combine(version, "PostProcessor.dll")).GetType("PostProcessor.Processor");
			((Microsoft.ApplicationBlocks.ApplicationUpdater.Interfaces.IPostProcessor)System.Activator.CreateInstance(type)).Run();
			Assert.Equal(root, Load(file).SelectSingleNode("//baseDir").InnerText);
		}
	}
}
