/*
 * Drives the application updater component: it starts and stops the updater, reports whether it is
 * running, and edits the update interval and log path. Those settings live in the application's
 * own configuration file. The same file path is used by the updater, by the ConfigFile editor and
 * by the direct XML read of the log path. When an update is applied, a notice is posted to the
 * owner form's UI thread.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Config;
using Microsoft.ApplicationBlocks.ApplicationUpdater;

namespace HISClinic
{
	public delegate void UpdaterCallBackHandle(object sender, UpdaterArgs args);

	/// <summary>
	/// 更新状态
	/// </summary>
	public class UpdaterArgs : EventArgs
	{
		/// <summary>
		/// Snapshot of the updater's IsRunning state at the moment the report is made.
		/// </summary>
		private bool _isRunning;

		public UpdaterArgs(bool isRunning)
		{
			_isRunning = isRunning;
		}

		public bool IsRunning
		{
			get { return _isRunning; }
		}
	}

	/// <summary>
	/// 自动更新：驱动应用程序更新组件，更新间隔和更新日志保存在程序配置文件中
	/// </summary>
	public class SelfUpdater
	{
		private ApplicationUpdateManager _updater;
		private string _configFile;
		private Form _msgBoxOwner;
		private UpdaterCallBackHandle _updaterStateCallBack;

		public SelfUpdater()
		{
			// The updater reads its settings from the application's configuration file, the same
			// file that Interval and LogFile edit.
			_configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			_updater = new ApplicationUpdateManager(_configFile);
			_updater.UpdateApplied += new UpdateAppliedEventHandler(OnUpdateApplied);
		}

		public Form MsgBoxOwner
		{
			get { return _msgBoxOwner; }
			set { _msgBoxOwner = value; }
		}

		public UpdaterCallBackHandle UpdaterStateCallBack
		{
			get { return _updaterStateCallBack; }
			set { _updaterStateCallBack = value; }
		}

		public void StartUpdate()
		{
			_updater.StartUpdater();
			// The report comes after the call, so the callback sees the state that starting
			// produced.
			ReportState();
		}

		public void StopUpdate()
		{
			_updater.StopUpdater();
			ReportState();
		}

		public void ReStartUpdate()
		{
			// Both calls report, so the callback fires twice: first after stopping, then after
			// starting.
			StopUpdate();
			StartUpdate();
		}

		/// <summary>
		/// 更新间隔（秒）
		/// </summary>
		public int Interval
		{
			get
			{
				using (ConfigFile config = new ConfigFile(_configFile))
					return config.UpdateInterval;
			}
			set
			{
				using (ConfigFile config = new ConfigFile(_configFile))
					config.UpdateInterval = value;
				// This runs after the ConfigFile is disposed, so the updater rereads its settings
				// once the edit is finished.
				_updater.RefreshSettings();
			}
		}

		/// <summary>
		/// 更新日志文件，没有日志时为空
		/// </summary>
		public string LogFile
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops Load from fetching any external resources the file refers
				// to.
				doc.XmlResolver = null;
				doc.Load(_configFile);
				XmlNode node = doc.SelectSingleNode("configuration/appUpdater/UpdaterConfiguration/logListener/@logPath");
				// If the logListener element or its logPath attribute is missing, the result is an
				// empty string, meaning no log.
				return node == null ? "" : node.Value;
			}
			set
			{
				using (ConfigFile config = new ConfigFile(_configFile))
					config.SetLogPath(value);
			}
		}

		private void ReportState()
		{
			if (_updaterStateCallBack != null)
				_updaterStateCallBack(this, new UpdaterArgs(_updater.IsRunning));
		}

		private void OnUpdateApplied(object sender, UpdateAppliedEventArgs e)
		{
			string message = string.Format("{0} 已更新到版本 {1}，重新启动程序后生效。", e.ApplicationName, e.Version);
			// BeginInvoke needs the owner's window handle, so with no owner or no handle yet the
			// notice is dropped. Otherwise the message box runs on the owner's UI thread,
			// whichever thread raised the event.
			if (_msgBoxOwner != null && _msgBoxOwner.IsHandleCreated)
				_msgBoxOwner.BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(_msgBoxOwner, message, "自动更新", MessageBoxButtons.OK, MessageBoxIcon.Information); }));
		}
	}
}
