using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace IxnoVikCaltavikSoftware
{
    /// <summary>
    /// One executable, three roles: the window (no argument), the elevated one-time setup that
    /// InstallHelperInteractive starts (--install-helper), and the helper service that the setup
    /// registers with binPath "...IxnoVikServiceHost.exe --service".
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode == "--install-helper") return EmbeddedHelperInstaller.Install();
            if (mode == "--service") { ServiceBase.Run(new IxnoVikEmbeddedService()); return 0; }
            Application.EnableVisualStyles();
            Application.Run(new IxnoVikForm());
            return 0;
        }
    }
}
