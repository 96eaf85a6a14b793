/*
 * Runs the helper service in process and talks to it only through files. A request is a set of
 * lines dropped into its requests folder, and the answer is read from the file with the same id in
 * its responses folder. xUnit builds a new class instance for each test and disposes it
 * afterwards, so each test gets a fresh network namespace with a veth pair and a freshly started
 * helper. The netsh found on the prepended PATH learns the namespace through NETSH_NETNS.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using IxnoVikCaltavikSoftware;
using Xunit;

// The helper service's request and response files through its own work loop, with the netsh stand-in
// changing an adapter inside a network namespace made for the test (needs root and ip).
public class HelperServiceTests : IDisposable
{
    /// <summary>
    /// Exposes the protected OnStart and OnStop, so the test can start and stop the service without
    /// a service manager.
    /// </summary>
    private class Helper : IxnoVikEmbeddedService
    {
        public void Start() { OnStart(new string[0]); }
        public void Stop() { OnStop(); }
    }

    private const string Ns = "ixnovik-test";
    private readonly Helper helper = new Helper();
    private readonly string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Caltavik Software", "IxnoVik");

    public HelperServiceTests()
    {
        // The stubs folder is found two folders up from this source file's compile-time path. The
        // colon separator is the Linux PATH form.
        string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Source()), "..", "..", "stubs", "windows"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("NETSH_NETNS", Ns);
        // Deleting first clears a namespace left over from an earlier run. The exit code is not
        // checked, so a missing namespace does not stop setup.
        Ip("netns delete " + Ns);
        Ip("netns add " + Ns);
        Ip("-n " + Ns + " link add TestLan type veth peer name TestPeer");
        helper.Start();
    }

    public void Dispose()
    {
        helper.Stop();
        Ip("netns delete " + Ns);
    }

    private static string Source([CallerFilePath] string path = "") { return path; }

    private static string Ip(string args)
    {
        using (Process p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o;
        }
    }

    private string Address() { return Ip("-n " + Ns + " -4 addr show TestLan"); }

    private string Send(params string[] lines)
    {
        string id = Guid.NewGuid().ToString("N");
        string tmp = Path.Combine(dir, "requests", id + ".tmp");
        File.WriteAllLines(tmp, lines);
        // The request is written under .tmp and renamed only when complete, so it appears under
        // its .req name fully written.
        File.Move(tmp, Path.ChangeExtension(tmp, ".req"));
        string res = Path.Combine(dir, "responses", id + ".res");
        // Polls up to 100 times at 100 ms, about ten seconds. If no answer arrives, ReadAllText
        // throws FileNotFoundException.
        for (int i = 0; i < 100 && !File.Exists(res); i++) Thread.Sleep(100);
        string answer = File.ReadAllText(res);
        File.Delete(res);
        return answer;
    }

    [Fact]
    public void StaticAndDhcpRequestsSetTheAdapter()
    {
        // Five lines: command, adapter, address, mask and an empty fifth. The mask given here
        // shows up as /24 on the adapter.
        Assert.Equal("OK", Send("STATIC", "TestLan", "10.99.1.5", "255.255.255.0", ""));
        Assert.Contains("inet 10.99.1.5/24", Address());
        Assert.Equal("OK", Send("DHCP", "TestLan", "", "", ""));
        // After DHCP, no IPv4 address remains on the adapter.
        Assert.DoesNotContain("inet ", Address());
    }

    [Fact]
    public void BadRequestsAreRefused()
    {
        Assert.Equal("ERROR: Invalid adapter name.", Send("STATIC", "Test\"Lan", "10.99.1.5", "255.255.255.0", ""));
        Assert.Equal("ERROR: Unsupported helper command.", Send("REBOOT", "TestLan", "", "", ""));
        Assert.Equal("ERROR: Invalid STATIC request.", Send("STATIC", "TestLan", "10.99.1.5"));
        Assert.StartsWith("ERROR: ", Send("STATIC", "TestLan", "10.99.1.300", "255.255.255.0", ""));
        // The error for an unknown adapter names that adapter.
        Assert.Contains("NoSuchLan", Send("STATIC", "NoSuchLan", "10.99.1.5", "255.255.255.0", ""));
        // None of the refused requests may have set an address.
        Assert.DoesNotContain("inet ", Address());
    }
}
