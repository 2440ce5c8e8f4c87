using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Ionic.Zip;
using Xunit;

namespace TeltaLia.Tests
{
    /// <summary>
    /// A copy of the build in a temporary folder with a registry and home of its own, and a download
    /// server on 127.0.0.1 that its config points at
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string root = Path.Combine(Path.GetTempPath(), "teltalia-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();
        public readonly string App;
        public string Required = "1.2.0";

        public Machine()
        {
            App = PathOf("app");
            Directory.CreateDirectory(App);
            foreach (string file in new[] { "TeltaLia.exe", "TeltaLia.exe.config", "log4net.dll", "DotNetZip.dll", "Interop.QBXMLRP2.dll", "InstallUtil.exe" })
                File.Copy(Path.Combine(Built, file), Path.Combine(App, file));

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string uri = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            server.Prefixes.Add(uri);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            string config = Path.Combine(App, "TeltaLia.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("</configuration>", "<appSettings>" +
                "<add key=\"ClientUpdateRequiredUri\" value=\"" + uri + "required.htm\" />" +
                "<add key=\"ClientDownloadUri\" value=\"" + uri + "\" /></appSettings></configuration>"));
            File.Copy(config, Path.Combine(App, "InstallUtil.exe.config"));
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    string name = context.Request.Url.AbsolutePath;
                    MemoryStream body = new MemoryStream();
                    if (name == "/required.htm")
                        body.Write(Encoding.ASCII.GetBytes(Required), 0, Required.Length);
                    else if (name == "/connector-" + Required + ".zip")
                        using (ZipFile zip = new ZipFile())
                        {
                            zip.AddFile(Path.Combine(Built, "SelredexClient.exe"), "");
                            zip.Save(body);
                        }
                    else
                        context.Response.StatusCode = 404;
                    body.WriteTo(context.Response.OutputStream);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void StopServer()
        {
            server.Stop();
        }

        /// <summary>Starts "mono <paramref name="command"/>" in the program's folder</summary>
        public Process Start(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", command);
            info.UseShellExecute = false;
            info.WorkingDirectory = App;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = PathOf("reg");
            info.EnvironmentVariables["HOME"] = PathOf("home");
            return Process.Start(info);
        }

        public int Run(string command)
        {
            using (Process process = Start(command))
            {
                Assert.True(process.WaitForExit(120000), command + " did not end");
                return process.ExitCode;
            }
        }

        public string PathOf(string relative)
        {
            return Path.Combine(root, relative);
        }

        /// <summary>The file of a key's values in Mono's registry</summary>
        /// <param name="store">reg/LocalMachine, reg/ClassesRoot or home/.mono/registry/CurrentUser</param>
        public string RegistryFile(string store, string key)
        {
            return PathOf(Path.Combine(store, key.ToLowerInvariant().Replace('\\', '/'), "values.xml"));
        }

        /// <summary>The values of a key in Mono's registry, or null where the key is missing</summary>
        public string RegistryValues(string store, string key)
        {
            string file = RegistryFile(store, key);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public string SavedGuid()
        {
            string values = RegistryValues("home/.mono/registry/CurrentUser", @"SOFTWARE\Selredex\SelredexClient");
            return Regex.Match(values, "string\">([^<]+)<").Groups[1].Value;
        }

        /// <summary>Waits up to a minute until the file holds <paramref name="text"/>, and gives its content</summary>
        public static string WaitFor(string file, string text)
        {
            for (int i = 0; i < 600 && !(File.Exists(file) && File.ReadAllText(file).Contains(text)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public void Dispose()
        {
            server.Close();
            try
            {
                Directory.Delete(root, true);
            }
            catch (Exception) { }
        }
    }
}
