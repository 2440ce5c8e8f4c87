using System.Diagnostics;
using System.IO;

using Xunit;

namespace TeltaLia.Tests
{
    public class JobTests
    {
        private const string Key = @"SOFTWARE\Selredex\SelredexClient";
        private const string Clsid = @"CLSID\{F2CA3ACF-47A0-47C2-A3DA-10ED511A4461}\LocalServer32";
        private const string Subscriber = "{99aa8bba-f88d-4922-b982-1379a817a075}";
        private const string Subscriptions = "home/.local/share/QBXMLRP2/subscriptions.txt";

        private static Machine WithVersionInstalled(string version)
        {
            Machine machine = new Machine();
            File.Copy(Path.Combine(Machine.Built, "SelredexClient.exe"), Path.Combine(machine.App, "SelredexClient.exe"));
            string values = machine.RegistryFile("reg/LocalMachine", Key);
            Directory.CreateDirectory(Path.GetDirectoryName(values));
            File.WriteAllText(values, "<values><value name=\"version\" type=\"string\">" + version + "</value></values>");
            return machine;
        }

        [Fact]
        public void LaunchStartsTheClientWithTheSavedGuid()
        {
            using (Machine machine = WithVersionInstalled("1.2.0"))
            {
                Assert.Equal(0, machine.Run("TeltaLia.exe"));
                string started = Machine.WaitFor(Path.Combine(machine.App, "SelredexClient.log"), "-guid");
                Assert.Equal("-guid " + machine.SavedGuid(), started.Trim());
            }
        }

        [Fact]
        public void GuidOnTheCommandLineIsTheOneTheClientGets()
        {
            using (Machine machine = WithVersionInstalled("1.2.0"))
            {
                Assert.Equal(0, machine.Run("TeltaLia.exe -guid given-guid"));
                string started = Machine.WaitFor(Path.Combine(machine.App, "SelredexClient.log"), "-guid");
                Assert.Equal("-guid given-guid", started.Trim());
                Assert.Null(machine.RegistryValues("home/.mono/registry/CurrentUser", Key));
            }
        }

        [Fact]
        public void UpdateExtractsWritesTheVersionAndOpensTheRestartPage()
        {
            using (Machine machine = new Machine())
            {
                Directory.CreateDirectory(Path.Combine(machine.App, "sub"));
                File.WriteAllText(Path.Combine(machine.App, "sub", "a.tmp"), "");
                File.WriteAllText(Path.Combine(machine.App, "b.PendingOverwrite"), "");
                // Mono runs the URL as a path in the working directory: a stand-in browser stands there
                string browser = Path.Combine(machine.App, "http:/app.connector.example/get_started/restart_required?version=&guid=g1");
                Directory.CreateDirectory(Path.GetDirectoryName(browser));
                File.WriteAllText(browser, "#!/bin/sh\necho \"$0\" > opened.log\n");
                Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();

                Assert.Equal(0, machine.Run("TeltaLia.exe -guid g1"));

                Assert.True(File.Exists(Path.Combine(machine.App, "SelredexClient.exe")));
                Assert.False(File.Exists(Path.Combine(machine.App, "sub", "a.tmp")));
                Assert.False(File.Exists(Path.Combine(machine.App, "b.PendingOverwrite")));
                Assert.Contains(">1.2.0<", machine.RegistryValues("reg/LocalMachine", Key));
                Assert.Contains("restart_required?version=&guid=g1", Machine.WaitFor(Path.Combine(machine.App, "opened.log"), "g1"));
            }
        }

        [Fact]
        public void InstallRegistersSubscribesAndStartsTheClientAlsoOverANewerVersion()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Run("InstallUtil.exe TeltaLia.exe"));

                Assert.Contains(">" + machine.App + "\\SelredexClient.exe<", machine.RegistryValues("reg/ClassesRoot", Clsid));
                Assert.Equal(new[] { Subscriber + " UI", Subscriber + " Data" }, File.ReadAllLines(machine.PathOf(Subscriptions)));
                string started = Machine.WaitFor(Path.Combine(machine.App, "SelredexClient.log"), "-guid");
                Assert.Equal("-guid " + machine.SavedGuid(), started.Trim());
                Assert.Contains(">1.2.0<", machine.RegistryValues("reg/LocalMachine", Key));

                // the subscriptions are there already (3180)
                machine.Required = "1.3.0";
                Assert.Equal(0, machine.Run("InstallUtil.exe TeltaLia.exe"));
                Assert.Contains(">1.3.0<", machine.RegistryValues("reg/LocalMachine", Key));
            }
        }

        [Fact]
        public void UninstallRemovesSubscriptionsRegistryAndFiles()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Run("InstallUtil.exe TeltaLia.exe"));
                Machine.WaitFor(Path.Combine(machine.App, "SelredexClient.log"), "-guid");

                Assert.Equal(0, machine.Run("InstallUtil.exe /u TeltaLia.exe"));

                Assert.Empty(File.ReadAllLines(machine.PathOf(Subscriptions)));
                Assert.Null(machine.RegistryValues("reg/ClassesRoot", Clsid));
                Assert.Null(machine.RegistryValues("reg/LocalMachine", Key));
                Assert.Empty(Directory.GetFileSystemEntries(machine.App));
            }
        }

        [Theory]
        [InlineData("TeltaLia.exe", null, "TeltaLia had WebException, not DuringInstall")]
        [InlineData("TeltaLia.exe", "not a version", "TeltaLia had unknown exception, not DuringInstall")]
        [InlineData("InstallUtil.exe TeltaLia.exe", null, "TeltaLia had WebException, DuringInstall")]
        public void ErrorsAreLoggedAndShown(string command, string required, string logged)
        {
            using (Machine machine = new Machine())
            {
                if (required == null)
                    machine.StopServer();
                else
                    machine.Required = required;

                using (Process process = machine.Start(command))
                {
                    // the error message waits for its OK on the display
                    Assert.Contains(logged, Machine.WaitFor(Path.Combine(machine.App, "TeltaLia.log"), logged));
                    Assert.False(process.HasExited);
                    process.Kill();
                }
            }
        }
    }
}
