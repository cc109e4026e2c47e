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
            // The install folder is taken from this assembly's location, so the processor must sit
            // beside HISClinic.exe.config.
            string assemblyFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DirectoryInfo info = new DirectoryInfo(assemblyFile);
            Config.ConfigFile _appConfigFile = new Config.ConfigFile(Path.Combine(assemblyFile, "HISClinic.exe.config"));
            // Parent is null when the install folder is a drive root, and the call then throws.
            _appConfigFile.ChangeAppConfigPathOnly("HISClinic", info.Parent.FullName);
        }
        public void Dispose()
        {
        }
    }
}
