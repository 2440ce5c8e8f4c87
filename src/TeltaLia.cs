using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

using log4net;

using Ionic.Zip;
using Interop.QBXMLRP2;
using System.Xml;
using System.Security.AccessControl;

using Microsoft.Win32;

[assembly: log4net.Config.XmlConfigurator]

namespace TeltaLia
{
    static class TeltaLia
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Run(false, args.Length > 1 && args[0] == "-guid" ? args[1] : null);
        }

        /// <summary>
        /// Runs the start of the application
        /// </summary>
        /// <param name="DuringInstall">If this was run during install or manually</param>
        /// <param name="guid">If specified, this is the Computer GUID</param>
        public static void Run(bool DuringInstall, string guid = null)
        {
            try
            {
                // if we don't have a guid, get it using the guid-less method
                if (guid == null)
                    guid = GetComputerGuid();

                // download content of required.htm
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(Constants.ClientUpdateRequiredUri);
                HttpWebResponse resp = (HttpWebResponse)web.GetResponse();
                StreamReader s = new StreamReader(resp.GetResponseStream());
                string versionStr = s.ReadToEnd();

                Version needVersion = new Version(versionStr);
                Version currentVersion = ReadSelredexVersion();
                if (currentVersion == null || currentVersion < needVersion)
                {
                    WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    bool hasAdministrativeRight = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
                    if (!hasAdministrativeRight)
                    {
                        MessageBox.Show("Selredex Connector needs to upgrade to a newer version.\nPlease give Selredex Connector administrator permissions to upgrade.", Constants.AppName,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        bool elevated = RunElevated(Application.ExecutablePath, guid);
                        if (!elevated)
                        {
                            MessageBox.Show("Selredex Connector requires administrator permissions to run.\nPlease run Selredex Connector with administrator privileges.",
                                Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        // Stop the client if it's running
                        Process[] processes = Process.GetProcessesByName("SelredexClient");
                        if (processes.Length > 0)
                            processes[0].Kill();

                        DeleteTmpFiles();
                        DownloadSelredex(needVersion);

                        if (DuringInstall)
                        {
                            string clientExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SelredexClient.exe";

                            // Write CLSID reg entries
                            WriteCLSID(Constants.ClientGUID, clientExePath);
                            SubscribeForEvents(Constants.UIEventSubscription);
                            SubscribeForEvents(Constants.DataEventSubscription);

                            // Start Selredex program
                            ProcessStartInfo selredexClientProcessStartInfo = new ProcessStartInfo();
                            selredexClientProcessStartInfo.FileName = clientExePath;
                            selredexClientProcessStartInfo.Arguments = "-guid " + guid;
                            Process.Start(selredexClientProcessStartInfo);
                        }

                        WriteSelredexVersion(needVersion);

                        if (!DuringInstall)
                        {
                            string url = "http://app.connector.example/get_started/restart_required?version=" + Convert.ToString(currentVersion) + "&guid=" + guid;
                            Process.Start(url);
                        }
                    }
                }
                else
                {
                    // Start Selredex program
                    string clientExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SelredexClient.exe";
                    ProcessStartInfo selredexClientProcessStartInfo = new ProcessStartInfo();
                    selredexClientProcessStartInfo.FileName = clientExePath;
                    selredexClientProcessStartInfo.Arguments = "-guid " + guid;
                    Process.Start(selredexClientProcessStartInfo); //run exe
                }
            }
            catch (Exception ex)
            {
                if (DuringInstall)
                {
                    if (ex.GetType() == typeof(WebException))
                    {
                        log.Error("TeltaLia had WebException, DuringInstall", ex);
                        MessageBox.Show("There was an error during installation. Please ensure you have a network connection and try again.", "Selredex Installation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw new System.Configuration.Install.InstallException("Please ensure you have a network connection and try again.");
                    }
                    else if (ex.GetType() == typeof(System.Configuration.Install.InstallException))
                    {
                        log.Error("TeltaLia had InstallException, DuringInstall", ex);
                        MessageBox.Show("There was an error during installation: "+ex.ToString(), "Selredex Installation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw;
                    }
                    else
                    {
                        log.Error("TeltaLia had unknown exception, DuringInstall", ex);
                        MessageBox.Show("There was an error during installation: " + ex.ToString(), "Selredex Installation Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw new System.Configuration.Install.InstallException("There was an issue during installation!");
                    }
                }
                else
                {
                    if (ex.GetType() == typeof(WebException))
                    {
                        log.Error("TeltaLia had WebException, not DuringInstall", ex);
                        MessageBox.Show(Constants.AppName + " could not contact the update servers.\nPlease ensure you have a network connection and try again.", Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        log.Error("TeltaLia had unknown exception, not DuringInstall", ex);
                        MessageBox.Show(Constants.AppName + " had an error while trying to update.\nPlease try again later.", Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        public static void DeleteTmpFiles()
        {
            string[] tmpFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.tmp", SearchOption.AllDirectories);
            foreach (string file in tmpFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
            string[] PendingOverwriteFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.PendingOverwrite", SearchOption.AllDirectories);
            foreach (string file in PendingOverwriteFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        public static void DeleteFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (FileInfo file in dir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch { }
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                try
                {
                    subDir.Delete(true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Downloads the newest version of Selredex
        /// </summary>
        /// <param name="newVersion">The Version to download</param>
        public static void DownloadSelredex(Version newVersion)
        {
            string zipPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\latest.zip";
            WebClient downloadClient = new WebClient();
            downloadClient.DownloadFile(Constants.ClientDownloadUri + "connector-" + newVersion.ToString() + ".zip", zipPath);
            // Extract the downloaded zip file
            ZipFile zip = ZipFile.Read(zipPath);
            zip.ExtractAll(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ExtractExistingFileAction.OverwriteSilently);
        }

        /// <summary>
        /// Executes the process as a new one with elevated priveleges
        /// </summary>
        /// <param name="fileName">File name of the process</param>
        /// <param name="guid">Computer GUID raw string</param>
        /// <returns></returns>
        public static bool RunElevated(string fileName, string guid)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            processInfo.Arguments = "-guid " + guid;
            try
            {
                Process.Start(processInfo);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Write a CLSID entry in registry that points to the exePath
        /// </summary>
        /// <param name="guid">CLSID</param>
        /// <param name="exePath">Exe_Path</param>
        public static void WriteCLSID(string guid, string exePath)
        {
            RegistryKey rootKey = null;
            RegistryKey serverKey = null;
            try
            {
                rootKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + guid);
                serverKey = rootKey.CreateSubKey(@"LocalServer32");
                serverKey.SetValue(null, exePath);
            }
            finally
            {
                if (rootKey != null) rootKey.Close();
                if (serverKey != null) serverKey.Close();
            }
        }

        /// <summary>
        /// Deletes the CLSID entry in the registry with the given guid
        /// </summary>
        /// <param name="guid">CLSID</param>
        public static void DeleteCLSID(string guid)
        {
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + guid);
            }
            catch (Exception) { }
        }

        public static void DeleteSelredexVersion()
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(Constants.RegistryBaseSubkey);
            }
            catch (Exception) { }
        }

        public static void WriteSelredexVersion(Version v)
        {
            RegistryKey selredexSubKey = Registry.LocalMachine.CreateSubKey(Constants.RegistryBaseSubkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            Console.WriteLine(selredexSubKey.Name);
            selredexSubKey.SetValue("version", v.ToString());
            selredexSubKey.Close();
        }

        public static string GetComputerGuid()
        {
            RegistryKey selredexSubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Constants.RegistryBaseSubkey);
            string guid = (string)selredexSubKey.GetValue("ClientGuid");
            if (guid == null)
            {
                // if no guid was stored, create a new one and save it
                guid = Guid.NewGuid().ToString();
                selredexSubKey.SetValue("ClientGuid", guid);
            }
            selredexSubKey.Close();
            return guid;
        }

        public static Version ReadSelredexVersion()
        {
            RegistryKey selredexSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.RegistryBaseSubkey);
            if (selredexSubKey == null)
                return null;

            string versionStr = (string)selredexSubKey.GetValue("version");
            selredexSubKey.Close();
            if (versionStr == null)
                return null;

            return new Version(versionStr);
        }

        /// <summary>
        /// Subscribe for callback from Quickbooks events
        /// </summary>
        /// <param name="subscribeQBXML">The QBXML to subscribe with</param>
        public static void SubscribeForEvents(string subscribeQBXML)
        {
            try
            {
                RequestProcessor2 requestProcessor = new RequestProcessor2Class();
                requestProcessor.OpenConnection2("", Constants.AppName, QBXMLRPConnectionType.localQBD);

                string response = requestProcessor.ProcessSubscription(subscribeQBXML);

                XmlDocument respXmlDoc = new XmlDocument();
                respXmlDoc.XmlResolver = null;
                respXmlDoc.LoadXml(response);

                XmlNodeList subscribeRsList = respXmlDoc.GetElementsByTagName("UIEventSubscriptionAddRs");
                if (subscribeRsList.Count == 1)
                {
                    XmlAttributeCollection rsAttributes = subscribeRsList.Item(0).Attributes;

                    string rsStatusCode = rsAttributes.GetNamedItem("statusCode").Value;
                    string rsStatusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                    string rsStatusMessage = rsAttributes.GetNamedItem("statusMessage").Value;

                    switch (rsStatusCode)
                    {
                        // Subscription already exist
                        case "3180":
                        // Subscribe ok
                        case "0":
                            break;
                        default:
                            throw new System.Configuration.Install.InstallException("There was an error while subscribing to Quickbooks");
                    }

                    if (requestProcessor != null)
                        requestProcessor.CloseConnection();
                }
            }
            catch (COMException comex)
            {
                if(comex.ErrorCode == -2147221164)
                    throw new System.Configuration.Install.InstallException("Quickbooks needs to be installed in order to use selredex.\nPlease install Quickbooks first, and then install Selredex.");
                else
                    throw;
            }
        }

        /// <summary>
        /// Unsubscribe to any existing events
        /// </summary>
        /// <param name="unsubscribeQBXML">The QBXML to unsubscribe with</param>
        public static void UnsubscribeForEvents(string unsubscribeQBXML)
        {
            try
            {
                RequestProcessor2 requestProcessor = new RequestProcessor2Class();
                requestProcessor.OpenConnection2("", Constants.AppName, QBXMLRPConnectionType.localQBD);

                string response = requestProcessor.ProcessSubscription(unsubscribeQBXML);

                XmlDocument respXmlDoc = new XmlDocument();
                respXmlDoc.XmlResolver = null;
                respXmlDoc.LoadXml(response);

                XmlNodeList subscribeRsList = respXmlDoc.GetElementsByTagName("SubscriptionDelRs");
                XmlAttributeCollection rsAttributes = subscribeRsList.Item(0).Attributes;

                string rsStatusCode = rsAttributes.GetNamedItem("statusCode").Value;
                string rsStatusSeverity = rsAttributes.GetNamedItem("statusSeverity").Value;
                string rsStatusMessage = rsAttributes.GetNamedItem("statusMessage").Value;

                switch (rsStatusCode)
                {
                    case "0":
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uninstall the old 'Selredex Client' app
        /// </summary>
        public static void UninstallOldClient()
        {
            try
            {
                string uninstallPath64 = @"C:\Program Files\Selredex Client\bin\Uninstall.exe";
                string uninstallPath86 = @"C:\Program Files (x86)\Levion Client\bin\Uninstall.exe";
                string uninstallPath = null;

                Process[] selredexClientProcesses = Process.GetProcessesByName("Selredex Client");
                foreach (Process p in selredexClientProcesses) p.Kill();

                if (File.Exists(uninstallPath64))
                    uninstallPath = uninstallPath64;
                else if (File.Exists(uninstallPath86))
                    uninstallPath = uninstallPath86;

                if (uninstallPath != null)
                {
                    Process p = new Process();
                    p.StartInfo.FileName = uninstallPath;
                    p.Start();
                    while (!p.HasExited)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
