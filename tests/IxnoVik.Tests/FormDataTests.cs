/*
 * Tests private members of IxnoVikForm by reflection, on an instance made without running its
 * constructor. Every field therefore starts at its default, and each test first sets the fields
 * that the method under test reads. Call looks up a non-public instance method by name and unwraps
 * TargetInvocationException, so assertions see the form's own exception. Set writes a non-public
 * instance field.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using IxnoVikCaltavikSoftware;
using Xunit;

// The form's own data and page code (private members), on a form whose constructor did not run: the constructor
// builds the window and asks about the helper, which needs a person (the page's controls need a display).
public class FormDataTests
{
    /// <summary>
    /// GetUninitializedObject allocates the form without calling any constructor, so no window or
    /// control is created.
    /// </summary>
    private readonly IxnoVikForm form = (IxnoVikForm)FormatterServices.GetUninitializedObject(typeof(IxnoVikForm));

    private object Call(string method, params object[] args)
    {
        // Rethrowing the inner exception keeps its message, which the first test compares.
        try { return typeof(IxnoVikForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    private void Set(string field, object value)
    {
        typeof(IxnoVikForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
    }

    [Fact]
    public void LaptopIpIsNextToTheTlsAddressAndStepsDownAtTheTop()
    {
        // The last octet steps up by one (2 gives 3), and 254 steps down to 253. A non-numeric
        // octet throws with the "Invalid TLS IP." message.
        Assert.Equal("10.99.0.3", Call("AdjacentIP", "10.99.0.2"));
        Assert.Equal("10.99.0.253", Call("AdjacentIP", "10.99.0.254"));
        Assert.Equal("Invalid TLS IP.", Assert.ThrowsAny<System.Exception>(() => Call("AdjacentIP", "10.99.0.x")).Message);
    }

    [Fact]
    public void ClearingThePageDisposesEveryOldControl()
    {
        var page = new Panel();
        var old = new List<Label>();
        // Five labels go on a panel. After ClearPage the panel must be empty and each label must
        // report IsDisposed.
        for (int i = 0; i < 5; i++) { old.Add(new Label()); page.Controls.Add(old[i]); }
        Set("page", page);
        Call("ClearPage");
        Assert.Empty(page.Controls);
        Assert.All(old, c => Assert.True(c.IsDisposed));
    }

    [Fact]
    public void SitesAndProfilesAreWrittenAndReadBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        // The notes hold a tab, a newline and a backslash, which are the field and line separators
        // of a tab-separated file and its escape sign. They must come back unchanged.
        var sites = new List<VeederSite> { new VeederSite { SiteName = "Test Station", StoreNumber = "42", Address = "1 Test Road", DeviceIP = "10.99.0.2", LaptopIP = "10.99.0.3", Mac = "7E:C6:F7:1D:2B:B3", Url = "127.0.0.5:8080", Notes = "tab\there\nnew line, back\\slash" } };
        var profiles = new List<Profile> { new Profile("Bench Kit", "10.99.0.50", "255.255.255.0", "10.99.0.1", "10.99.0.2", "127.0.0.7:8443", "a\tb") };
        Set("SiteFile", Path.Combine(dir, "veeder_sites.tsv"));
        Set("CustomFile", Path.Combine(dir, "custom_profiles.tsv"));
        Set("veederSites", sites);
        Set("customProfiles", profiles);
        Call("SaveVeeder");
        Call("SaveCustom");
        // One site gives exactly one line, so the newline inside the notes must be written
        // escaped, not raw.
        Assert.Single(File.ReadAllLines(Path.Combine(dir, "veeder_sites.tsv")));

        var loadedSites = new List<VeederSite>();
        var loadedProfiles = new List<Profile>();
        Set("veederSites", loadedSites);
        Set("customProfiles", loadedProfiles);
        Call("LoadData");

        VeederSite s = Assert.Single(loadedSites);
        // Mask is never set on the saved site, yet the test expects it to read back filled.
        Assert.Equal(new[] { "Test Station", "42", "1 Test Road", "10.99.0.2", "255.255.255.0", "10.99.0.3", "7E:C6:F7:1D:2B:B3", "127.0.0.5:8080", "tab\there\nnew line, back\\slash" },
            new[] { s.SiteName, s.StoreNumber, s.Address, s.DeviceIP, s.Mask, s.LaptopIP, s.Mac, s.Url, s.Notes });
        Profile p = Assert.Single(loadedProfiles);
        Assert.Equal(new[] { "Bench Kit", "10.99.0.50", "255.255.255.0", "10.99.0.1", "10.99.0.2", "127.0.0.7:8443", "a\tb" },
            new[] { p.Name, p.LaptopIP, p.Mask, p.Gateway, p.TargetIP, p.Url, p.Notes });
        Directory.Delete(dir, true);
    }
}
