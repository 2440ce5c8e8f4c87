// Stand-in for Windows' InstallUtil, the host that runs installer classes (Mono's installutil calls
// Install with no Context and calls Install again for /u). Usage: InstallUtil.exe [/u] <assembly>
// It creates each [RunInstaller(true)] installer of the assembly and calls Install then Commit, or with
// /u Uninstall; on an exception it prints the message and exits with 1.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool uninstall = args[0] == "/u";
            try
            {
                Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[args.Length - 1]));
                foreach (Type type in assembly.GetTypes())
                {
                    RunInstallerAttribute attribute = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (attribute == null || !attribute.RunInstaller)
                        continue;
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = new InstallContext(null, new string[0]);
                    IDictionary state = new Hashtable();
                    if (uninstall)
                    {
                        installer.Uninstall(state);
                    }
                    else
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
