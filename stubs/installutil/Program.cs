// Stand-in for the InstallUtil installer host: loads an assembly, gives each [RunInstaller(true)]
// installer an InstallContext built from the /KEY=value arguments, calls Install, and on a
// failure prints the message (and the inner one) and exits non-zero.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string file = args.FirstOrDefault(a => !a.StartsWith("/") && !a.StartsWith("-"));
			if (file == null)
			{
				Console.Error.WriteLine("usage: installutil Assembly.dll [/KEY=value ...]");
				return 2;
			}
			string[] options = args.Where(a => a != file).Select(a => a.TrimStart('/', '-')).ToArray();
			try
			{
				foreach (Type type in Assembly.LoadFrom(file).GetTypes())
				{
					var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
					if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
						continue;
					var installer = (Installer)Activator.CreateInstance(type);
					installer.Context = new InstallContext(null, options);
					installer.Install(new Hashtable());
					Console.WriteLine(type.FullName + ": install done.");
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				if (e.InnerException != null)
					Console.Error.WriteLine(e.InnerException.Message);
				return 1;
			}
		}
	}
}
