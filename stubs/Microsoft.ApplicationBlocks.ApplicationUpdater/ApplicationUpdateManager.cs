// Stand-in for the Updater Application Block (served by no registry): a small updater that reads
// the appUpdater section of the program's config, polls a server manifest on that interval and
// applies a newer version.
//
// The "server" is a folder on this machine. Its manifest (appUpdater/.../server/xmlFile) is:
//   <manifest version="2.0.0.0">
//     <postProcessor assembly="PostProcessor.dll" type="PostProcessor.Processor" />  (optional)
//   </manifest>
// and the version's files lie in the folder <manifest folder>/<version>/.
// An update is newer than the version whose folder AppStart.exe.config (client/xmlFile) names in
// appFolderName. Applying it copies the files through tempDir into baseDir/<version>, runs the
// post-processor through IPostProcessor.Run, points appFolderName at the new folder and raises
// UpdateApplied. Each step is written to logListener's logPath when one is set.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using Microsoft.ApplicationBlocks.ApplicationUpdater.Interfaces;

namespace Microsoft.ApplicationBlocks.ApplicationUpdater
{
	public delegate void UpdateAppliedEventHandler(object sender, UpdateAppliedEventArgs e);

	public class UpdateAppliedEventArgs : EventArgs
	{
		public UpdateAppliedEventArgs(string applicationName, string version, string folder)
		{
			ApplicationName = applicationName;
			Version = version;
			Folder = folder;
		}
		public string ApplicationName { get; private set; }
		public string Version { get; private set; }
		public string Folder { get; private set; }
	}

	public class ApplicationUpdateManager
	{
		private readonly string _configFile;
		private Thread _thread;
		private readonly AutoResetEvent _wake = new AutoResetEvent(false);
		private volatile bool _running;
		// The log path of the settings read last, so each log line does not read the config again.
		private string _logPath = "";

		public event UpdateAppliedEventHandler UpdateApplied;

		public ApplicationUpdateManager(string configFile)
		{
			_configFile = configFile;
		}

		public bool IsRunning { get { return _running; } }

		/// <summary>Starts polling on a thread of its own.</summary>
		public void StartUpdater()
		{
			if (_running)
				return;
			_running = true;
			_thread = new Thread(Poll) { IsBackground = true, Name = "ApplicationUpdater" };
			_thread.Start();
		}

		public void StopUpdater()
		{
			if (!_running)
				return;
			_running = false;
			_wake.Set();
			_thread.Join();
		}

		/// <summary>Wakes the polling thread so a changed interval takes effect at once.</summary>
		public void RefreshSettings()
		{
			_wake.Set();
		}

		private void Poll()
		{
			while (_running)
			{
				int seconds = 60;
				try
				{
					seconds = Settings().Interval;
					CheckForUpdate();
				}
				catch (Exception e)
				{
					Log("更新失败：" + e.Message);
				}
				_wake.WaitOne(TimeSpan.FromSeconds(Math.Max(1, seconds)));
			}
		}

		/// <summary>One poll: applies the server's version when it is newer; true when it did.</summary>
		public bool CheckForUpdate()
		{
			UpdaterSettings s = Settings();
			if (!File.Exists(s.ServerManifest))
			{
				Log("未找到服务器清单 " + s.ServerManifest);
				return false;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(s.ManifestDest));
			File.Copy(s.ServerManifest, s.ManifestDest, true);
			XmlDocument manifest = Load(s.ManifestDest);
			string version = manifest.DocumentElement.GetAttribute("version");
			XmlDocument appStart = Load(s.AppStartConfig);
			XmlNode folderNode = appStart.SelectSingleNode("//appFolderName");
			string current = Path.GetFileName(LocalPath(folderNode.InnerText).TrimEnd(Path.DirectorySeparatorChar));
			if (!IsNewer(version, current))
				return false;

			Log("发现新版本 " + version + "（当前 " + current + "）");
			string source = Path.Combine(Path.GetDirectoryName(s.ServerManifest), version);
			string temp = Path.Combine(s.TempDir, version);
			string target = Path.Combine(s.BaseDir, version);
			CopyFolder(source, temp);
			Log("已下载到 " + temp);
			CopyFolder(temp, target);
			Directory.Delete(temp, true);
			Log("已复制到 " + target);

			XmlElement post = (XmlElement)manifest.SelectSingleNode("/manifest/postProcessor");
			if (post != null)
			{
				Assembly assembly = Assembly.LoadFile(Path.Combine(target, post.GetAttribute("assembly")));
				IPostProcessor processor = (IPostProcessor)Activator.CreateInstance(assembly.GetType(post.GetAttribute("type"), true));
				processor.Run();
				Log("已运行 " + post.GetAttribute("type"));
			}

			folderNode.InnerText = target;
			appStart.Save(s.AppStartConfig);
			Log("AppStart.exe.config 指向 " + target);
			if (UpdateApplied != null)
				UpdateApplied(this, new UpdateAppliedEventArgs(s.ApplicationName, version, target));
			return true;
		}

		private static bool IsNewer(string offered, string current)
		{
			Version a, b;
			if (!System.Version.TryParse(offered, out a))
				return false;
			return !System.Version.TryParse(current, out b) || a > b;
		}

		private static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			foreach (string dir in Directory.GetDirectories(source))
				CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
		}

		private void Log(string message)
		{
			try
			{
				if (_logPath.Length > 0)
					File.AppendAllText(_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
			}
			catch (Exception)
			{
			}
		}

		private static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			return doc;
		}

		/// <summary>The config's paths may be written with backslashes; they are read as local paths.</summary>
		private static string LocalPath(string path)
		{
			return path.Trim().Replace('\\', Path.DirectorySeparatorChar);
		}

		private UpdaterSettings Settings()
		{
			XmlDocument doc = Load(_configFile);
			XmlNode root = doc.SelectSingleNode("configuration/appUpdater/UpdaterConfiguration");
			Func<string, string> text = xpath =>
			{
				XmlNode node = root.SelectSingleNode(xpath);
				return node == null ? "" : LocalPath(node.Value ?? node.InnerText);
			};
			UpdaterSettings s = new UpdaterSettings();
			int value = Convert.ToInt32(text("polling/@value"));
			switch (text("polling/@type").ToUpper())
			{
				case "MINUTES": s.Interval = value * 60; break;
				case "HOURS": s.Interval = value * 3600; break;
				default: s.Interval = value; break;
			}
			_logPath = text("logListener/@logPath");
			s.ApplicationName = text("application/@name");
			s.BaseDir = text("application/client/baseDir");
			s.AppStartConfig = text("application/client/xmlFile");
			s.TempDir = text("application/client/tempDir");
			s.ServerManifest = text("application/server/xmlFile");
			s.ManifestDest = text("application/server/xmlFileDest");
			return s;
		}

		private class UpdaterSettings
		{
			public int Interval;
			public string ApplicationName, BaseDir, AppStartConfig, TempDir, ServerManifest, ManifestDest;
		}
	}
}
