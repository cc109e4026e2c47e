/*
 * Run opens the HISClinic.exe.config file next to this assembly and passes the parent of the
 * assembly's folder to ConfigFile.ChangeAppConfigPathOnly under the name HISClinic.
 */
using System;
using System.IO;
using System.Reflection;

#pragma warning disable 1591
namespace PostProcessor
{
     public class Processor : Microsoft.ApplicationBlocks.ApplicationUpdater.Interfaces.IPostProcessor, IDisposable
    {
        public  Processor()
        {
        }

        public void Run()
        {
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DirectoryInfo info = new DirectoryInfo(assemblyFolder);
            Config.ConfigFile appConfigFile = new Config.ConfigFile(Path.Combine(assemblyFolder, "HISClinic.exe.config"));
            appConfigFile.ChangeAppConfigPathOnly("HISClinic", info.Parent.FullName);
        }
        public void Dispose()
        {
        }
    }
}
