using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace TeltaLia
{
    [RunInstaller(true)]
    public class TeltaLiaInstaller : Installer
    {
        /// <summary>
        /// Uninstalls the old client, then installs and starts the newest Selredex Connector
        /// </summary>
        /// <param name="stateSaver">The state of the installation</param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            TeltaLia.UninstallOldClient();
            TeltaLia.Run(true);
        }

        /// <summary>
        /// Unsubscribes from Quickbooks events and removes the CLSID entry, the version and the program's folder
        /// </summary>
        /// <param name="savedState">The state of the installation</param>
        public override void Uninstall(IDictionary savedState)
        {
            TeltaLia.UnsubscribeForEvents(Constants.UIEventUnsubscription);
            TeltaLia.UnsubscribeForEvents(Constants.DataEventUnsubscription);
            TeltaLia.DeleteCLSID(Constants.ClientGUID);
            TeltaLia.DeleteSelredexVersion();
            TeltaLia.DeleteFolder();
            base.Uninstall(savedState);
        }
    }
}
