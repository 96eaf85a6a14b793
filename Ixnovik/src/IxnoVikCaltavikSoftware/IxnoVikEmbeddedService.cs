/*
 * Runs a Windows service that polls a request folder under the common application data directory
 * for *.req files, applies each one as an IPv4 setting through netsh, and writes a matching .res
 * file holding OK or an ERROR message. OnStart starts a background thread that loops until OnStop
 * sets the volatile stop flag, and ProcessRequest handles one file and then deletes it.
 * EmbeddedHelperInstaller copies the running executable into that folder, grants access on the
 * request and response folders with icacls, and recreates and starts the service with sc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace IxnoVikCaltavikSoftware
{
    public class IxnoVikEmbeddedService : ServiceBase
    {
        private Thread worker;
        /// <summary>
        /// OnStop sets this and WorkLoop reads it on another thread; volatile makes the loop see
        /// the change rather than a cached value.
        /// </summary>
        private volatile bool stop;
        private string requestDir;
        private string responseDir;

        /// <summary>
        /// The installer builds the same root, creates these folders and sets their permissions.
        /// </summary>
        private readonly string baseDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Caltavik Software",
            "IxnoVik");

        public IxnoVikEmbeddedService()
        {
            ServiceName = "IxnoVikNetworkHelper";
            CanStop = true;
            AutoLog = true;
        }

        protected override void OnStart(string[] args)
        {
            requestDir = Path.Combine(baseDir, "requests");
            responseDir = Path.Combine(baseDir, "responses");

            // CreateDirectory does nothing if the folder exists, so this is harmless when the
            // installer has already made them.
            Directory.CreateDirectory(requestDir);
            Directory.CreateDirectory(responseDir);

            stop = false;
            worker = new Thread(WorkLoop);
            // Marked background so a worker still running after OnStop's bounded Join does not
            // keep the process alive.
            worker.IsBackground = true;
            worker.Start();
        }

        protected override void OnStop()
        {
            stop = true;
            // Waits at most 1500 ms, and a netsh call in progress can take longer than that.
            if (worker != null && worker.IsAlive)
                worker.Join(1500);
        }

        private void WorkLoop()
        {
            while (!stop)
            {
                try
                {
                    // ProcessRequest catches its own errors, so this mainly covers GetFiles
                    // failing; the loop then retries after the sleep.
                    foreach (string req in Directory.GetFiles(requestDir, "*.req"))
                        ProcessRequest(req);
                }
                catch
                {
                    // Keep the service alive.
                }

                // At 200 ms per pass, the folder is polled about five times a second.
                Thread.Sleep(200);
            }
        }

        private void ProcessRequest(string req)
        {
            // The request's base name also names the response: abc.req gives responses\abc.res.
            string id = Path.GetFileNameWithoutExtension(req);
            string res = Path.Combine(responseDir, id + ".res");

            try
            {
                string[] lines = File.ReadAllLines(req);
                if (lines.Length < 2)
                    throw new Exception("Invalid request.");

                string mode = lines[0].Trim().ToUpperInvariant();
                string adapter = lines[1].Trim();

                if (string.IsNullOrWhiteSpace(adapter))
                    throw new Exception("Adapter is required.");

                // The adapter name goes inside double quotes in the netsh argument, so a quote
                // within it would end the quoted name early.
                if (adapter.IndexOf('"') >= 0)
                    throw new Exception("Invalid adapter name.");

                if (mode == "STATIC")
                {
                    if (lines.Length < 5)
                        throw new Exception("Invalid STATIC request.");

                    string ip = lines[2].Trim();
                    string mask = lines[3].Trim();
                    string gw = lines[4].Trim();

                    // The parsed values are discarded; Parse only validates, and its exception
                    // becomes an ERROR response. A blank gateway skips the check.
                    IPAddress.Parse(ip);
                    IPAddress.Parse(mask);
                    if (!string.IsNullOrWhiteSpace(gw))
                        IPAddress.Parse(gw);

                    string args =
                        "interface ipv4 set address name=\"" + adapter + "\" source=static address=" + ip + " mask=" + mask + " " +
                        (string.IsNullOrWhiteSpace(gw) ? "gateway=none" : "gateway=" + gw);

                    RunNetsh(args);
                    File.WriteAllText(res, "OK");
                    return;
                }

                if (mode == "DHCP")
                {
                    // If this call fails, its exception skips the DNS reset and no OK is written.
                    RunNetsh("interface ipv4 set address name=\"" + adapter + "\" source=dhcp");
                    RunNetsh("interface ipv4 set dnsservers name=\"" + adapter + "\" source=dhcp");
                    File.WriteAllText(res, "OK");
                    return;
                }

                throw new Exception("Unsupported helper command.");
            }
            catch (Exception ex)
            {
                // Writing the error is best effort; any failure is swallowed so the finally block
                // still runs.
                try { File.WriteAllText(res, "ERROR: " + ex.Message); } catch { }
            }
            finally
            {
                // The request is deleted on success and failure alike, so the next poll never
                // processes it again.
                try { File.Delete(req); } catch { }
            }
        }

        private void RunNetsh(string args)
        {
            var psi = new ProcessStartInfo("netsh", args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;

            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();

                // A non-zero exit becomes an exception carrying stderr, or stdout when stderr is
                // blank, and ProcessRequest writes its message into the response.
                if (p.ExitCode != 0)
                    throw new Exception(string.IsNullOrWhiteSpace(err) ? output : err);
            }
        }
    }

    /// <summary>
    /// Registers, starts and removes the service with sc, using the same root folder and service
    /// name as the service class.
    /// </summary>
    internal static class EmbeddedHelperInstaller
    {
        private const string ServiceName = "IxnoVikNetworkHelper";

        public static int Install()
        {
            try
            {
                string root = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Caltavik Software",
                    "IxnoVik");

                string requests = Path.Combine(root, "requests");
                string responses = Path.Combine(root, "responses");
                string exeTarget = Path.Combine(root, "IxnoVikServiceHost.exe");

                Directory.CreateDirectory(root);
                Directory.CreateDirectory(requests);
                Directory.CreateDirectory(responses);

                string currentExe = Application.ExecutablePath;

                // A running helper locks its executable, so it is stopped before the copy.
                Run("sc", "stop IxnoVikNetworkHelper", true);
                Thread.Sleep(500);

                // Skipped when already running from the target path, because copying a file onto
                // itself would fail.
                if (!string.Equals(currentExe, exeTarget, StringComparison.OrdinalIgnoreCase))
                    File.Copy(currentExe, exeTarget, true);

                // Grants the listed group modify rights on each folder, inherited by new files and
                // subfolders; the exit code is returned but not checked.
                Run("icacls", "\"" + requests + "\" /grant *S-1-5-32-545:(OI)(CI)M /T /C", false);
                Run("icacls", "\"" + responses + "\" /grant *S-1-5-32-545:(OI)(CI)M /T /C", false);
                // Removes any earlier registration so the create below does not meet an existing
                // name; failure is ignored because none may exist.
                Run("sc", "delete IxnoVikNetworkHelper", true);
                Thread.Sleep(500);

                // The escaped quotes keep the path quoted inside sc's binPath value, and --service
                // is passed to the executable when the service starts.
                string binPath = "\\\"" + exeTarget + "\\\" --service";

                int result = Run(
                    "sc",
                    "create IxnoVikNetworkHelper binPath= \"" + binPath + "\" start= auto DisplayName= \"IxnoVik Network Helper\"",
                    false);

                // A failed create returns sc's exit code and skips the description and start
                // steps.
                if (result != 0)
                    return result;

                Run("sc", "description IxnoVikNetworkHelper \"Caltavik Software IxnoVik controlled IPv4 helper.\"", true);
                result = Run("sc", "start IxnoVikNetworkHelper", false);

                return result;
            }
            catch (Exception ex)
            {
                // Only exceptions reach this dialog; sc failures come back as exit codes.
                MessageBox.Show(
                    "IxnoVik one-time setup failed:\n\n" + ex.Message,
                    "IxnoVik Setup",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return 1;
            }
        }

        public static int Uninstall()
        {
            Run("sc", "stop IxnoVikNetworkHelper", true);
            Thread.Sleep(500);
            // Run is called with ignoreFailure set to true, so this always returns 0.
            return Run("sc", "delete IxnoVikNetworkHelper", true);
        }

        /// <summary>
        /// With ignoreFailure true the exit code is dropped and 0 is returned; both streams are
        /// read to the end before WaitForExit, which stops the child blocking on a full output
        /// pipe.
        /// </summary>
        private static int Run(string exe, string args, bool ignoreFailure)
        {
            var psi = new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;

            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();

                if (ignoreFailure)
                    return 0;

                return p.ExitCode;
            }
        }
    }
}
