// Stand-in for System.ServiceProcess (ServiceController, ServiceBase.Run), whose Mono version throws
// NotImplementedException. The Windows service manager is the sc stand-in (stubs/windows/sc): the
// controller asks it with "sc query"/"sc start", and a service that sc started runs in ServiceBase.Run
// until sc stop leaves a "stop" file in the service's folder under $WINDOWS_SC_DIR (/tmp/windows-sc).
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4 }

    public class ServiceController : Component
    {
        private readonly string name;

        public ServiceController(string name) { this.name = name; }

        /// <summary>Throws InvalidOperationException when no service of that name is installed.</summary>
        public string ServiceName { get { Query(); return name; } }

        public ServiceControllerStatus Status { get { return Query(); } }

        public void Start()
        {
            string output;
            if (Sc("start " + name, out output) != 0) throw new InvalidOperationException("Cannot start service " + name + ": " + output.Trim());
        }

        public void WaitForStatus(ServiceControllerStatus desired, TimeSpan timeout)
        {
            DateTime until = DateTime.Now + timeout;
            while (Status != desired)
            {
                if (DateTime.Now > until) throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        private ServiceControllerStatus Query()
        {
            string output;
            if (Sc("query " + name, out output) != 0) throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            return (ServiceControllerStatus)int.Parse(Regex.Match(output, @"STATE\s*:\s*(\d+)").Groups[1].Value);
        }

        private static int Sc(string args, out string output)
        {
            var psi = new ProcessStartInfo("sc", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }

    public class ServiceBase : Component
    {
        public string ServiceName { get; set; }
        public bool CanStop { get; set; }
        public bool AutoLog { get; set; }

        protected virtual void OnStart(string[] args) { }
        protected virtual void OnStop() { }

        /// <summary>Runs the service until sc stop asks it to stop.</summary>
        public static void Run(ServiceBase service)
        {
            string stopFile = Path.Combine(Environment.GetEnvironmentVariable("WINDOWS_SC_DIR") ?? "/tmp/windows-sc", service.ServiceName, "stop");
            service.OnStart(new string[0]);
            while (!File.Exists(stopFile)) Thread.Sleep(200);
            service.OnStop();
        }
    }
}
