using System;
using System.Xml;

namespace Config
{
	/// <summary>
	/// 修改config配置文件中的BaseDir,XMLFile和临时下载文件夹相关路径信息
	/// </summary>
	public class ConfigFile : IDisposable
	{
		//原始的config xml config文件名字跟路径
		string configfilepath = @".\Appstart.config";
		/// <summary>
		/// config 配置文件的xmldoc
		/// </summary>
		private XmlDocument xmlconfig ;

		public ConfigFile(string path)
		{
			configfilepath = path;
			xmlconfig = new XmlDocument();
			// With no resolver, external resources the file refers to are not fetched while
			// loading.
			xmlconfig.XmlResolver = null;
			xmlconfig.Load(path);
		}

		public void SetLogPath(string path)
		{
			// Works on a fresh load from the file and keeps that document after saving, so later
			// saves from this object carry the change.
			XmlDocument xmlconfig = new XmlDocument();
			xmlconfig.XmlResolver = null;
			xmlconfig.Load(configfilepath);
			XmlNodeList nodelist = xmlconfig.GetElementsByTagName("logListener");
			// A non-empty path creates or updates the logListener element and turns exception
			// publishing on; an empty path removes the element and turns publishing off.
			if (path.Length>0)
			{
				XmlNode logNode=null;
				if (nodelist.Count>0)
				{
					logNode = nodelist[0];
				}
				else
				{
					// The new element gets an empty logPath attribute, filled in below, and goes
					// under configuration/appUpdater/UpdaterConfiguration.
					logNode = xmlconfig.CreateElement("logListener");
					XmlAttribute logPathattri = xmlconfig.CreateAttribute("logPath");
					logNode.Attributes.Append(logPathattri);
					xmlconfig.SelectSingleNode("configuration/appUpdater/UpdaterConfiguration").AppendChild(logNode);
				}
				logNode.Attributes["logPath"].Value = path;
			}
			else
			{
				XmlNode node = xmlconfig.SelectSingleNode("configuration/appUpdater/UpdaterConfiguration/logListener");
				if (node!=null)
				{
					node.ParentNode.RemoveChild(node);
				}
			}
			SetEMABLogPublish(path.Length>0,xmlconfig);
			xmlconfig.Save(configfilepath);
			this.xmlconfig = xmlconfig;
		}

		private void SetEMABLogPublish(bool enable,XmlDocument doc)
		{
			// Sets the mode attribute of this element to "on" or "off", so the element must exist
			// and carry that attribute.
			XmlNode node = doc.SelectSingleNode("configuration/exceptionManagement");
			if (enable)
				node.Attributes["mode"].Value = "on";
			else
				node.Attributes["mode"].Value = "off";
		}

		public void ChangePath(string Appname,string newPath)
		{
			try
			{
				ChangeAppConfigPathOnly(Appname,newPath);
				// A trailing backslash is added, so C:\App becomes C:\App\ and the second file is
				// read from C:\App\AppStart.exe.config.
				string path =GetPathFullName(newPath);
                AppStartConfig appstartconfig= new AppStartConfig(path+@"AppStart.exe.config");
				appstartconfig.ChangeAppStartPath(path+@"1.0.0.0");
			}
			catch (Exception ex)
			{
				throw new ConfigException("更改配置文件时产生错误！",ex);
			}
		}

		public void ChangeAppConfigPathOnly(string Appname,string newPath)
		{
			try
			{
				ChangeApplicationPath(Appname,newPath);
				ChangelogListener(newPath);

				// Both edits are made in memory first and written by this single save, so the file
				// on disk is untouched if either one throws.
				xmlconfig.Save(configfilepath);
			}
			catch (Exception ex)
			{
				throw new ConfigException("更改配置文件时产生错误！",ex);
			}
		}

		public int UpdateInterval
		{
			get{ return GetUpdateInterval();}
			set{ SetUpdateInterval(value);}
		}

		private void SetUpdateInterval(int interval)
		{
			XmlNode node = GetPollingNode();
			// The interval is always written in seconds, whatever unit the file used before.
			node.Attributes["type"].Value = "Seconds";
			node.Attributes["value"].Value  = interval.ToString();
			xmlconfig.Save(configfilepath);
		}

		private int GetUpdateInterval()
		{
			XmlNode node = GetPollingNode();
			int ivalue = Convert.ToInt32(node.Attributes["value"].Value);
			string unit = node.Attributes["type"].Value;
			return ToSeconds(ivalue,unit);
		}

		private XmlNode GetPollingNode()
		{
			XmlNodeList xmlnl = GetXmlNode("polling");
			if (xmlnl.Count>0)
				return xmlnl[0];
			else
				throw new ConfigException("未找到Polling节点,请确认配置文件!");
		}

		public int ToSeconds(int ivalue,string unit)
		{
			// The unit is matched without regard to case, so value 5 with type "minutes" gives
			// 300.
			switch(unit.ToUpper())
			{
				case "SECONDS":
					return ivalue;
				case "MINUTES":
					return ivalue*60;
				case "HOURS":
					return ivalue*3600;
				default:
					throw new ConfigException("请使用小的单位（秒/分钟/小时）");
			}
		}

		private void ChangeApplicationPath(string appname,string newpath)
		{
			XmlNodeList xmlnl = GetXmlNode("application");
			if (xmlnl.Count>0)
			{
				// Only the first application element is edited.
				xmlnl[0].Attributes["name"].InnerText = appname;

				XmlNode basenode = xmlnl[0].SelectSingleNode("descendant::baseDir");
				ChangeXmlNodeInnerText(basenode,newpath);

				basenode = xmlnl[0].SelectSingleNode("descendant::xmlFile");
				// The file name is kept and moved into the new folder: with newpath D:\App,
				// C:\Old\manifest.xml becomes D:\App\manifest.xml.
				ChangeXmlNodeInnerText(basenode,GetPathFullName(newpath)+System.IO.Path.GetFileName(basenode.InnerText));

				basenode = xmlnl[0].SelectSingleNode("descendant::tempDir");
				// tempDir is replaced outright rather than keeping any part of its old value.
				basenode.InnerText = GetPathFullName(newpath)+@"DownloadFiles";

				basenode = xmlnl[0].SelectSingleNode("descendant::xmlFileDest");
				ChangeXmlNodeInnerText(basenode,GetPathFullName(newpath)+System.IO.Path.GetFileName(basenode.InnerText));
			}
		}

		private void ChangeXmlNodeInnerText(XmlNode node,string innertext)
		{
			node.InnerText = innertext;
		}

		private void ChangelogListener(string newpath)
		{
			XmlNodeList xmlnl = GetXmlNode("logListener");
			// The log file is moved the same way, keeping only its file name.
			if (xmlnl.Count>0)
				xmlnl[0].Attributes["logPath"].InnerText=GetPathFullName(newpath)+System.IO.Path.GetFileName(xmlnl[0].Attributes["logPath"].InnerText);
		}


		private string GetPathFullName(string path)
		{
			// An empty path is returned unchanged, without a separator.
			if (path.Length >0 && path.Substring(path.Length-1,1) != @"\")
				return path + "\\";
			else
				return path;
		}

		private XmlNodeList GetXmlNode(string nodename)
		{
			return xmlconfig.GetElementsByTagName(nodename);
		}

		public void Dispose()
		{
			// Only the document reference is released; nothing is saved here.
			xmlconfig = null;
		}
        /// <summary>
        /// 修改AppStart.exe.config的配置
        /// </summary>
        private class AppStartConfig
        {
            string starterconfig="";
            public AppStartConfig(string file)
            {
                starterconfig = file;
            }

            public void ChangeAppStartPath(string startpath)
            {
                // Loads, edits and saves in one call; if there is no appFolderName element, the
                // file is still saved back without changes.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(starterconfig);
                XmlNodeList xmlnl = doc.GetElementsByTagName("appFolderName");
                if (xmlnl.Count>0)
                    xmlnl[0].InnerText = startpath;
                doc.Save(starterconfig);
            }
        }

	}
}
