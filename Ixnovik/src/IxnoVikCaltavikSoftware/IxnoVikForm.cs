/*
 * Runs a single-window field tool that switches a chosen network adapter between preset static
 * IPv4 settings and DHCP. It also keeps user-edited site and profile lists, pings targets, opens
 * device web pages and shows stored NAS login details. The window never changes adapter settings
 * itself: it writes a five-line request file into a shared ProgramData folder and polls for a
 * matching response file, first making sure the helper service is installed and running. Sites and
 * profiles live in memory and are saved as tab-separated files under the user's AppData. Each nav
 * button rebuilds the central page from those lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace IxnoVikCaltavikSoftware
{
    public class IxnoVikForm : Form
    {
        private const string Version = "0.19";
        private const string ProductName = "IxnoVik";
        private const string Publisher = "Caltavik Software";
        private const string HelperServiceName = "IxnoVikNetworkHelper";
        /// <summary>
        /// Per-user data folder, set in the constructor; SiteFile, CustomFile and NasCredentialFile
        /// all sit inside it.
        /// </summary>
        private string DataDir;
        private string SiteFile;
        private string CustomFile;
        private string NasCredentialFile;
        /// <summary>
        /// Machine-wide folder under CommonApplicationData, so the requests and responses
        /// subfolders are the same path for every user and for the helper service.
        /// </summary>
        private string HelperDir;
        private string RequestDir;
        private string ResponseDir;

        private readonly Color Bg = Color.FromArgb(22, 25, 31);
        private readonly Color Panel = Color.FromArgb(31, 35, 43);
        private readonly Color Panel2 = Color.FromArgb(39, 44, 54);
        private readonly Color Accent = Color.FromArgb(42, 130, 218);
        private readonly Color TextMain = Color.FromArgb(240, 242, 245);
        private readonly Color TextDim = Color.FromArgb(165, 174, 185);
        private ComboBox adapterBox = new ComboBox();
        /// <summary>
        /// These label instances are replaced in BuildShell, so any code that writes to them must
        /// run after BuildShell or it updates controls that are never shown.
        /// </summary>
        private Label currentIpLabel = new Label();
        private Label statusLabel = new Label();
        private Label helperStatusLabel = new Label();
        /// <summary>
        /// Replaced on each ShowDashboard call; AddProfileCard and AddOmniaCard append to whichever
        /// panel is current, so they only work after ShowDashboard has assigned it.
        /// </summary>
        private FlowLayoutPanel cards = new FlowLayoutPanel();
        private Panel page = new Panel();
        /// <summary>
        /// In-memory copies of the two TSV files: LoadData fills them, the editors change them, and
        /// SaveVeeder or SaveCustom rewrites the whole file from them.
        /// </summary>
        private List<VeederSite> veederSites = new List<VeederSite>();
        private List<Profile> customProfiles = new List<Profile>();

        /// <summary>
        /// Constructor arguments run in the order name, laptop IP, mask, gateway, target IP, URL,
        /// notes. ShowDashboard and AddOmniaCard look entries up by exact Name with First, so
        /// renaming an entry makes those lookups throw.
        /// </summary>
        private List<Profile> BuiltIns = new List<Profile>
        {
            new Profile("Gilbarco", "10.5.55.200", "255.255.255.0", "", "", "", "Standard Gilbarco 10.5.55.x service network."),
            new Profile("Commander", "192.168.31.200", "255.255.255.0", "", "192.168.31.11", "https://192.168.31.11/ConfigClient.html", "Verifone Commander Control Center login."),
            new Profile("Omnia 2000", "172.20.100.200", "255.255.255.0", "", "172.20.100.254", "http://172.20.100.254:2000", "CRIND Omnia browser GUI — port 2000."),
            new Profile("Omnia", "172.20.100.200", "255.255.255.0", "", "172.20.100.254", "http://172.20.100.254:3000", "CRIND Omnia browser GUI — port 3000."),
            new Profile("SSOM 172.20", "172.20.100.200", "255.255.255.0", "", "172.20.100.254", "https://172.20.100.254:61084", "CRIND SSOM — 172.20 network."),
            new Profile("SSOM 172.16", "172.16.100.200", "255.255.255.0", "", "172.16.100.254", "https://172.16.100.254:61084", "CRIND SSOM — 172.16 network."),
            new Profile("GSOM A Side", "172.16.100.200", "255.255.255.0", "", "172.16.100.5", "https://172.16.100.5:6568", "CRIND GSOM A-side."),
            new Profile("GSOM B Side", "172.16.100.200", "255.255.255.0", "", "172.16.100.6", "https://172.16.100.6:6568", "CRIND GSOM B-side.")
        };

        /// <summary>
        /// The order matters: paths must exist before LoadData, BuildShell must create the labels
        /// and page before RefreshAdapters and CheckHelperAtStartup write to them, and
        /// ShowDashboard needs the page panel.
        /// </summary>
        public IxnoVikForm()
        {
            Text = "IxnoVik — Caltavik Software";
            // A missing or unreadable executable icon only leaves the default icon, so the failure
            // is ignored.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            Width = 1180; Height = 790; MinimumSize = new Size(980, 650);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Bg; ForeColor = TextMain;
            Font = new Font("Segoe UI", 10);
            AutoScaleMode = AutoScaleMode.Dpi;
            DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Publisher, ProductName);
            Directory.CreateDirectory(DataDir);
            SiteFile = Path.Combine(DataDir, "veeder_sites.tsv");
            CustomFile = Path.Combine(DataDir, "custom_profiles.tsv");
            NasCredentialFile = Path.Combine(DataDir, "nas_login.cfg");
            // Request and response folders are created on demand in SendHelperRequest, not here.
            HelperDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Publisher, ProductName);
            RequestDir = Path.Combine(HelperDir, "requests");
            ResponseDir = Path.Combine(HelperDir, "responses");
            LoadData();
            BuildShell();
            RefreshAdapters();
            CheckHelperAtStartup();
            ShowDashboard();
        }

        /// <summary>
        /// Docked controls are added as side bar, top bar, status bar, then page. The order of
        /// docking decides which edges each one takes.
        /// </summary>
        private void BuildShell()
        {
            Panel side = new Panel { Dock = DockStyle.Left, Width = 225, BackColor = Color.FromArgb(18, 21, 26) };
            Controls.Add(side);
            Label logo = new Label { Text = ProductName, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 25), AutoSize = true, Location = new Point(22, 25) };
            side.Controls.Add(logo);
            Label sub = new Label { Text = Publisher, ForeColor = TextDim, Font = new Font("Segoe UI Semibold", 10.5f), AutoSize = true, Location = new Point(25, 67) };
            side.Controls.Add(sub);

            // Each nav button is 44 px tall and y steps by 52, leaving an 8 px gap: buttons sit at
            // 118, 170, 222, 274 and 326.
            int y = 118;
            AddNav(side, "Dashboard", y, delegate { ShowDashboard(); }); y += 52;
            AddNav(side, "Veeder-Root", y, delegate { ShowVeeder(); }); y += 52;
            AddNav(side, "Custom Profiles", y, delegate { ShowCustom(); }); y += 52;
            AddNav(side, "Network Tools", y, delegate { ShowTools(); }); y += 52;
            AddNav(side, "Open Caltavik NAS", y, delegate { OpenNasLogin(); });
            Label ver = new Label { Text = "v0.19", AutoSize = true, ForeColor = TextDim, Location = new Point(24, 710) };
            ver.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            side.Controls.Add(ver);

            Panel top = new Panel { Dock = DockStyle.Top, Height = 88, BackColor = Panel };
            Controls.Add(top);
            Label al = new Label { Text = "Ethernet Adapter", AutoSize = true, ForeColor = TextDim, Location = new Point(25, 12) };
            top.Controls.Add(al);
            adapterBox.DropDownStyle = ComboBoxStyle.DropDownList;
            adapterBox.Width = 250;
            adapterBox.Location = new Point(25, 34);
            adapterBox.BackColor = Panel2;
            adapterBox.ForeColor = TextMain;
            // Any change of adapter updates the Current IPv4 label straight away.
            adapterBox.SelectedIndexChanged += delegate { RefreshCurrentIP(); };
            top.Controls.Add(adapterBox);
            Label cl = new Label { Text = "Current IPv4", AutoSize = true, ForeColor = TextDim, Location = new Point(310, 12) };
            top.Controls.Add(cl);
            currentIpLabel = new Label { Text = "Checking...", AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 14), Location = new Point(310, 36) };
            top.Controls.Add(currentIpLabel);
            Label hl = new Label { Text = "Network Helper", AutoSize = true, ForeColor = TextDim, Location = new Point(500, 12) };
            top.Controls.Add(hl);
            helperStatusLabel = new Label { Text = "Checking...", AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 11), Location = new Point(500, 39) };
            top.Controls.Add(helperStatusLabel);
            // The filled style marks RESTORE DHCP as a primary action; the right anchor keeps it
            // in place when the window is resized.
            Button restore = MakeButton("RESTORE DHCP", 160, 42, true);
            restore.Location = new Point(730, 23);
            restore.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            restore.Click += delegate { RestoreDhcp(); };
            top.Controls.Add(restore);

            statusLabel = new Label { Dock = DockStyle.Bottom, Height = 35, Padding = new Padding(18, 8, 0, 0), BackColor = Color.FromArgb(18,21,26), ForeColor = TextDim, Text = "Ready" };
            Controls.Add(statusLabel);
            page = new Panel { Dock = DockStyle.Fill, BackColor = Bg, Padding = new Padding(24, 18, 24, 18), AutoScroll = true };
            Controls.Add(page);
            // Bringing the Fill panel to the front makes it the last one docked, so it takes only
            // the space left by the side, top and status bars.
            page.BringToFront();
        }

        private void AddNav(Panel parent, string text, int y, Action action)
        {
            // The action is wrapped in a delegate so each nav button calls its own page method
            // when clicked.
            Button b = new Button { Text = text, FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderSize = 0 }, ForeColor = TextMain, BackColor = Color.FromArgb(18,21,26), Font = new Font("Segoe UI Semibold", 10.5f), TextAlign = ContentAlignment.MiddleLeft, Width = 200, Height = 44, Location = new Point(12, y), Padding = new Padding(12,0,0,0), Cursor = Cursors.Hand };
            b.FlatAppearance.MouseOverBackColor = Panel2;
            b.Click += delegate { action(); };
            parent.Controls.Add(b);
        }

        private Button MakeButton(string text, int w, int h, bool filled)
        {
            // Filled buttons get the accent background and no border. Outlined ones use the darker
            // panel colour with a 1 px accent border.
            Button b = new Button { Text = text, Width = w, Height = h, FlatStyle = FlatStyle.Flat, ForeColor = TextMain, BackColor = filled ? Accent : Panel2, Font = new Font("Segoe UI Semibold", 9.5f), Cursor = Cursors.Hand };
            b.FlatAppearance.BorderSize = filled ? 0 : 1;
            b.FlatAppearance.BorderColor = Accent;
            return b;
        }
        private void ClearPage()
        {
            // The list is copied first because disposing a control removes it from page.Controls,
            // and iterating the live collection would skip every other child.
            foreach (Control c in page.Controls.Cast<Control>().ToList()) c.Dispose();
            page.Controls.Clear();
        }
        private void AddHeader(string title, string sub)
        {
            Label t = new Label { Text = title, AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 22), Location = new Point(8, 4) };
            page.Controls.Add(t);
            Label s = new Label { Text = sub, AutoSize = true, ForeColor = TextDim, Font = new Font("Segoe UI", 10), Location = new Point(10, 45) };
            page.Controls.Add(s);
        }

        private void ShowDashboard()
        {
            ClearPage();
            AddHeader("Field Connections", "One-click network setup for common field equipment.");
            // The size has a floor: with a 600 px wide page the list is still 700 px wide, and
            // AutoScroll handles the overflow. Anchoring on all sides lets it grow with the window
            // after that.
            cards = new FlowLayoutPanel { Location = new Point(5, 82), Width = Math.Max(700, page.ClientSize.Width - 25), Height = Math.Max(480, page.ClientSize.Height - 100), AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Bg };
            cards.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            page.Controls.Add(cards);
            // Cards appear top to bottom in this call order. The Omnia card is built by hand
            // because it offers a port choice instead of a single URL.
            AddProfileCard(BuiltIns.First(p => p.Name == "Gilbarco"));
            AddProfileCard(BuiltIns.First(p => p.Name == "Commander"));
            AddOmniaCard();
            AddProfileCard(BuiltIns.First(p => p.Name == "SSOM 172.20"));
            AddProfileCard(BuiltIns.First(p => p.Name == "SSOM 172.16"));
            AddProfileCard(BuiltIns.First(p => p.Name == "GSOM A Side"));
            AddProfileCard(BuiltIns.First(p => p.Name == "GSOM B Side"));
        }

        /// <summary>
        /// Builds one card with CHANGE IP always shown. PING appears only when a target IP exists,
        /// and the two GUI buttons only when a URL exists. Every handler captures the same profile
        /// object.
        /// </summary>
        private void AddProfileCard(Profile p)
        {
            Panel card = NewCard(840, 145);
            Label name = new Label { Text = p.Name, AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 16), Location = new Point(18, 16) };
            card.Controls.Add(name);
            Label ips = new Label { Text = "Laptop  " + p.LaptopIP + (string.IsNullOrWhiteSpace(p.TargetIP) ? "" : "     •     Target  " + p.TargetIP), AutoSize = true, ForeColor = TextDim, Location = new Point(20, 53) };
            card.Controls.Add(ips);
            Label note = new Label { Text = p.Notes, AutoSize = false, Width = 545, Height = 42, ForeColor = TextDim, Location = new Point(20, 79) };
            card.Controls.Add(note);
            Button chg = MakeButton("CHANGE IP", 175, 38, true);
            chg.Location = new Point(640, 14);
            chg.Click += delegate { ConnectProfile(p); };
            card.Controls.Add(chg);

            if (!string.IsNullOrWhiteSpace(p.TargetIP))
            {
                Button ping = MakeButton("PING", 175, 32, false);
                ping.Location = new Point(640, 57);
                ping.Click += delegate { PingTarget(p); };
                card.Controls.Add(ping);
            }

            if (!string.IsNullOrWhiteSpace(p.Url))
            {
                Button gui = MakeButton("OPEN GUI ONLY", 175, 28, false);
                gui.Location = new Point(640, 88);
                gui.Click += delegate { OpenUrl(p.Url); };
                card.Controls.Add(gui);

                Button copy = MakeButton("COPY GUI ADDRESS", 175, 24, false);
                copy.Location = new Point(640, 119);
                copy.Click += delegate { SetClipboardTextSafe(NormalizeGuiUrl(p.Url), "GUI address"); };
                card.Controls.Add(copy);
            }

            cards.Controls.Add(card);
        }

        /// <summary>
        /// Builds a taller card whose buttons draw on two built-in entries, "Omnia" and "Omnia
        /// 2000", looked up by name at click time.
        /// </summary>
        private void AddOmniaCard()
        {
            Panel card = NewCard(840, 158);
            card.Controls.Add(new Label { Text = "Omnia", AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 16), Location = new Point(18,16) });
            card.Controls.Add(new Label { Text = "Laptop  172.20.100.200     •     Target  172.20.100.254", AutoSize = true, ForeColor = TextDim, Location = new Point(20,53) });
            card.Controls.Add(new Label { Text = "Choose the Omnia GUI port used by this site/device.", AutoSize = true, ForeColor = TextDim, Location = new Point(20,82) });
            Button set = MakeButton("CHANGE IP", 190, 34, true);
            set.Location = new Point(625, 8);
            // The "Omnia" and "Omnia 2000" entries share laptop IP, mask and target, so the IP
            // change and ping are the same whichever one is used.
            set.Click += delegate { ConnectProfile(BuiltIns.First(p => p.Name == "Omnia")); };
            card.Controls.Add(set);
            Button ping = MakeButton("PING", 190, 30, false);
            ping.Location = new Point(625, 47);
            ping.Click += delegate { PingTarget(BuiltIns.First(p => p.Name == "Omnia")); };
            card.Controls.Add(ping);
            Button g2000 = MakeButton("GUI :2000", 190, 30, false);
            g2000.Location = new Point(625, 117);
            g2000.Click += delegate { OpenUrl(BuiltIns.First(p => p.Name == "Omnia 2000").Url); };
            card.Controls.Add(g2000);
            cards.Controls.Add(card);
        }

        private Panel NewCard(int w, int h)
        {
            return new Panel { Width = w, Height = h, BackColor = Panel, Margin = new Padding(3,5,3,5) };
        }

        /// <summary>
        /// Returns "" when nothing is selected; callers treat blank as "no adapter".
        /// </summary>
        private string SelectedAdapter()
        {
            return adapterBox.SelectedItem == null ? "" : adapterBox.SelectedItem.ToString();
        }

        /// <summary>
        /// Rebuilds the adapter list while keeping the previous selection by name when it still
        /// exists; otherwise it falls back to the first item.
        /// </summary>
        private void RefreshAdapters()
        {
            string keep = SelectedAdapter();
            adapterBox.Items.Clear();
            // Loopback, tunnel and unknown interfaces are dropped and the rest are sorted by name,
            // so the list order is stable between refreshes.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel && x.NetworkInterfaceType != NetworkInterfaceType.Unknown).OrderBy(x => x.Name))
            {
                adapterBox.Items.Add(n.Name);
            }
            // When no interface qualifies, a plain "Ethernet" entry keeps the combo non-empty. If
            // no real interface has that name, RefreshCurrentIP then shows "No adapter".
            if (adapterBox.Items.Count == 0) adapterBox.Items.Add("Ethernet");
            // IndexOf returns -1 when the old name is gone, and that falls through to index 0.
            int i = string.IsNullOrWhiteSpace(keep) ? -1 : adapterBox.Items.IndexOf(keep);
            adapterBox.SelectedIndex = i >= 0 ? i : 0;
            // Setting SelectedIndex to the index it already has raises no SelectedIndexChanged
            // event, so the IP label is refreshed explicitly.
            RefreshCurrentIP();
        }

        /// <summary>
        /// Finds the interface by its display name and shows its first usable IPv4 address. Any
        /// exception from the network API shows "Unknown".
        /// </summary>
        private void RefreshCurrentIP()
        {
            string name = SelectedAdapter();
            try
            {
                NetworkInterface n = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name == name);
                if (n == null) { currentIpLabel.Text = "No adapter"; return; }
                UnicastIPAddressInformation ip = n.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !a.Address.ToString().StartsWith("169.254."));
                currentIpLabel.Text = ip == null ? "No IPv4 address" : ip.Address.ToString();
            }
            catch { currentIpLabel.Text = "Unknown"; }
        }

        /// <summary>
        /// Any failure while reading the current Windows identity counts as not being an
        /// administrator.
        /// </summary>
        private bool IsAdministrator()
        {
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal p = new WindowsPrincipal(id);
                return p.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }

        /// <summary>
        /// Shows the explanation first and then throws, so a caller that reaches this stops instead
        /// of going on without rights.
        /// </summary>
        private void EnsureAdminOrExplain()
        {
            if (IsAdministrator()) return;
            MessageBox.Show("IxnoVik must be run as Administrator to change Ethernet IP settings.\n\nRight-click IxnoVik.exe and choose Run as administrator.", "IxnoVik — Caltavik Software", MessageBoxButtons.OK, MessageBoxIcon.Information);
            throw new UnauthorizedAccessException("Administrator privileges required.");
        }

        /// <summary>
        /// Sends a STATIC request for the selected adapter and shows the result in the status bar.
        /// Any failure, including the helper not being ready, ends in the catch and an error box.
        /// </summary>
        private void ConnectProfile(Profile p)
        {
            string a = SelectedAdapter();
            if (string.IsNullOrWhiteSpace(a)) { MessageBox.Show("Select an Ethernet adapter first."); return; }
            try
            {
                statusLabel.Text = "Setting " + a + " to " + p.LaptopIP + "...";
                // Lets the status text repaint before the blocking helper round trip.
                Application.DoEvents();
                string r = SendHelperRequest("STATIC", a, p.LaptopIP, p.Mask, p.Gateway);
                // The helper's reply counts as success only if it starts with "OK"; otherwise the
                // whole reply becomes the error message shown to the user.
                if (!r.StartsWith("OK")) throw new Exception(r);
                // Short pause so the new address has a chance to show up before the label is read
                // again.
                System.Threading.Thread.Sleep(500);
                RefreshCurrentIP();
                statusLabel.Text = "IP changed: " + p.Name + " — " + p.LaptopIP;
            }
            catch (Exception e)
            {
                statusLabel.Text = "Connection failed";
                MessageBox.Show(e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends a DHCP request with empty IP, mask and gateway fields.
        /// Errors only show a message box; the status bar stays as it was.
        /// </summary>
        private void RestoreDhcp()
        {
            string a = SelectedAdapter();
            if (string.IsNullOrWhiteSpace(a)) return;
            if (MessageBox.Show("Restore DHCP on " + a + "?", ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            try { string r = SendHelperRequest("DHCP", a, "", "", ""); if (!r.StartsWith("OK")) throw new Exception(r); System.Threading.Thread.Sleep(500); RefreshCurrentIP(); statusLabel.Text = a + " restored to DHCP"; }
            catch (Exception e) { MessageBox.Show(e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Any exception from ServiceController is read as "not installed".
        /// </summary>
        private bool HelperInstalled()
        {
            try { using (ServiceController sc = new ServiceController(HelperServiceName)) { string x = sc.ServiceName; return !string.IsNullOrWhiteSpace(x); } }
            catch { return false; }
        }

        /// <summary>
        /// Only the Running state counts; StartPending, Paused or a lookup failure all return
        /// false.
        /// </summary>
        private bool HelperRunning()
        {
            try { using (ServiceController sc = new ServiceController(HelperServiceName)) { return sc.Status == ServiceControllerStatus.Running; } }
            catch { return false; }
        }

        /// <summary>
        /// Sets the top-bar text and colour to one of three states, checked in order: not
        /// installed, stopped, running.
        /// </summary>
        private void RefreshHelperStatus()
        {
            if (!HelperInstalled()) { helperStatusLabel.Text = "Not installed"; helperStatusLabel.ForeColor = Color.OrangeRed; return; }
            if (!HelperRunning()) { helperStatusLabel.Text = "Stopped"; helperStatusLabel.ForeColor = Color.Orange; return; }
            helperStatusLabel.Text = "Running"; helperStatusLabel.ForeColor = Color.LimeGreen;
        }

        /// <summary>
        /// Prompts for setup only when the helper is missing or not running. Choosing No leaves the
        /// app open, and each later request checks again through EnsureHelperAvailable.
        /// </summary>
        private void CheckHelperAtStartup()
        {
            RefreshHelperStatus();
            if (HelperInstalled() && HelperRunning()) return;
            DialogResult r = MessageBox.Show("IxnoVik needs to finish one-time network setup on this laptop.\n\nWindows will ask for Administrator approval once. After setup, IxnoVik will run normally without repeated admin prompts.\n\nContinue?", "IxnoVik — First-Time Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (r == DialogResult.Yes) InstallHelperInteractive();
        }

        /// <summary>
        /// Points into the same ProgramData product folder that HelperDir uses.
        /// </summary>
        private string InstalledHelperExePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Publisher, ProductName, "IxnoVikServiceHost.exe");
        }

        /// <summary>
        /// Starts this executable again with --install-helper through an elevation prompt. It then
        /// waits for that process to exit and re-checks the service.
        /// </summary>
        private void InstallHelperInteractive()
        {
            try
            {
                string self = Application.ExecutablePath;
                ProcessStartInfo psi = new ProcessStartInfo(self, "--install-helper");
                psi.WorkingDirectory = Application.StartupPath;
                psi.UseShellExecute = true;
                // The "runas" verb needs UseShellExecute set to true; that combination is what
                // brings up the Windows elevation prompt.
                psi.Verb = "runas";
                using (Process p = Process.Start(psi))
                {
                    // Blocks the UI thread until the elevated process exits.
                    p.WaitForExit();
                }

                // Gives the service a moment to reach Running before its status is read.
                System.Threading.Thread.Sleep(800);
                RefreshHelperStatus();
                if (HelperInstalled() && HelperRunning())
                {
                    statusLabel.Text = "Network helper ready.";
                    MessageBox.Show("IxnoVik setup is complete.\n\nThis laptop is ready to use.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("IxnoVik could not finish the one-time network setup.\n\nOpen Network Tools and choose INSTALL / REPAIR HELPER, then send a screenshot if Windows reports an error.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (System.ComponentModel.Win32Exception wex)
            {
                // Native error 1223 is ERROR_CANCELLED, which is raised when the user declines the
                // elevation prompt.
                if (wex.NativeErrorCode == 1223)
                    MessageBox.Show("Administrator approval was cancelled, so network setup was not completed.", ProductName);
                else
                    MessageBox.Show("Could not start one-time setup:\n" + wex.Message, ProductName);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not install the network helper:\n" + e.Message, ProductName);
            }
        }

        /// <summary>
        /// Gets the helper running or throws. A missing helper triggers an optional install, a
        /// stopped one gets a start attempt, and the final check throws if either condition still
        /// fails.
        /// </summary>
        private void EnsureHelperAvailable()
        {
            RefreshHelperStatus();
            if (!HelperInstalled())
            {
                DialogResult r = MessageBox.Show("IxnoVik Network Helper is not installed.\n\nInstall it now?", ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (r == DialogResult.Yes) InstallHelperInteractive();
            }
            else if (!HelperRunning())
            {
                // Waits up to 5 seconds for Running. A timeout or start failure is shown here, and
                // the line below still throws because the service is not running.
                try { using (ServiceController sc = new ServiceController(HelperServiceName)) { sc.Start(); sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5)); } }
                catch (Exception e) { MessageBox.Show("The helper is installed but could not be started:\n" + e.Message, ProductName); }
                RefreshHelperStatus();
            }
            if (!HelperInstalled() || !HelperRunning()) throw new Exception("IxnoVik Network Helper is not ready.");
        }

        /// <summary>
        /// File-based round trip with the helper. It writes a request file named by a fresh id,
        /// then polls for a response file with the same id and returns its trimmed text.
        /// </summary>
        private string SendHelperRequest(string command, string adapter, string ip, string mask, string gateway)
        {
            EnsureHelperAvailable();
            try { Directory.CreateDirectory(RequestDir); Directory.CreateDirectory(ResponseDir); }
            catch { throw new Exception("IxnoVik Network Helper is not installed. Run INSTALL_IXNOVIK_HELPER.bat once as Administrator."); }

            // The "N" format gives 32 hex digits with no dashes, which pairs each request file
            // with its response file.
            string id = Guid.NewGuid().ToString("N");
            string reqPath = Path.Combine(RequestDir, id + ".req");
            string resPath = Path.Combine(ResponseDir, id + ".res");
            // The request is always five lines: command, adapter, IP, mask, gateway. Nulls become
            // empty lines so the line count never changes.
            string[] lines = new string[] { command ?? "", adapter ?? "", ip ?? "", mask ?? "", gateway ?? "" };
            File.WriteAllLines(reqPath, lines);

            // With 120 ms sleeps the 12 second window allows about 100 checks. DoEvents keeps the
            // window painting while it waits.
            DateTime deadline = DateTime.Now.AddSeconds(12);
            while (DateTime.Now < deadline)
            {
                if (File.Exists(resPath))
                {
                    string response = File.ReadAllText(resPath).Trim();
                    // The response is deleted after reading. A failed delete is ignored because
                    // the text has already been read.
                    try { File.Delete(resPath); } catch { }
                    return response;
                }
                System.Threading.Thread.Sleep(120);
                Application.DoEvents();
            }
            throw new Exception("IxnoVik Network Helper did not respond. Make sure the IxnoVik Network Helper service is installed and running.");
        }

        /// <summary>
        /// Reads all of stdout, then stderr, then waits for exit. A non-zero exit code throws with
        /// the stderr text, or with stdout when stderr is blank.
        /// </summary>
        private string RunProcess(string exe, string args, bool hidden)
        {
            ProcessStartInfo psi = new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false; psi.RedirectStandardOutput = true; psi.RedirectStandardError = true; psi.CreateNoWindow = hidden;
            using (Process p = Process.Start(psi)) { string o = p.StandardOutput.ReadToEnd(); string e = p.StandardError.ReadToEnd(); p.WaitForExit(); if (p.ExitCode != 0) throw new Exception(string.IsNullOrWhiteSpace(e) ? o : e); return o; }
        }

        /// <summary>
        /// Sends one ICMP echo to the target IP. Both success and failure are shown in the status
        /// bar and a message box; exceptions, such as an unparsable host, take the catch path.
        /// </summary>
        private void PingTarget(Profile p)
        {
            if (string.IsNullOrWhiteSpace(p.TargetIP)) { MessageBox.Show("This profile does not have a target IP saved.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            statusLabel.Text = "Pinging " + p.TargetIP + "...";
            Application.DoEvents();
            try
            {
                using (Ping ping = new Ping())
                {
                    // The timeout is 1500 ms; a non-success status such as TimedOut is reported
                    // without throwing.
                    PingReply r = ping.Send(p.TargetIP, 1500);
                    if (r.Status == IPStatus.Success)
                    {
                        statusLabel.Text = "Ping OK: " + p.TargetIP + " — " + r.RoundtripTime + " ms";
                        MessageBox.Show(p.TargetIP + " responded in " + r.RoundtripTime + " ms.", "Ping Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        statusLabel.Text = "Ping failed: " + p.TargetIP + " — " + r.Status;
                        MessageBox.Show(p.TargetIP + " did not respond.\n\nStatus: " + r.Status + "\n\nSome field devices may block ICMP ping even when their GUI/service works.", "Ping Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception e) { statusLabel.Text = "Ping error: " + p.TargetIP; MessageBox.Show("Ping test failed:\n" + e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private string NormalizeGuiUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return "";
            string v = url.Trim();
            if (v.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || v.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) return v;
            return "https://" + v;
        }

        private void OpenUrl(string url)
        {
            try
            {
                string u = NormalizeGuiUrl(url);
                if (string.IsNullOrWhiteSpace(u)) throw new Exception("No GUI address is configured.");
                // Opening through the shell lets the default browser handle the URL. Mono cannot hand
                // a URL to the shell, so there the desktop's opener, xdg-open, is asked directly.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + u + "\"") : new ProcessStartInfo(u) { UseShellExecute = true });
                statusLabel.Text = "Opened GUI: " + u;
            }
            catch (Exception e) { MessageBox.Show("Could not open GUI:\n" + e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Builds the sites page: scan and new-site buttons, a search box, and a card list that the
        /// render delegate rebuilds on every keystroke.
        /// </summary>
        private void ShowVeeder()
        {
            ClearPage();
            AddHeader("Veeder-Root", "Saved TLS sites, adjacent laptop IP setup, and Lantronix discovery assistance.");
            Button find = MakeButton("AUTO FIND TLS-350 / LANTRONIX", 260, 44, true);
            find.Location = new Point(10, 82);
            find.Click += delegate { ScanLantronix(); };
            page.Controls.Add(find);
            Button add = MakeButton("+ NEW SITE", 150, 44, false);
            add.Location = new Point(282, 82);
            add.Click += delegate { EditVeeder(null, null); };
            page.Controls.Add(add);
            TextBox search = new TextBox { Width = 820, Location = new Point(10, 143), BackColor = Panel2, ForeColor = TextMain, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 11) };
            page.Controls.Add(search);
            FlowLayoutPanel list = new FlowLayoutPanel { Location = new Point(5, 185), Width = Math.Max(700, page.ClientSize.Width - 25), Height = Math.Max(420, page.ClientSize.Height - 205), AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Bg };
            list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            page.Controls.Add(list);

            // Clears the list and re-adds one card per site that matches the current search text.
            Action render = delegate
            {
                list.Controls.Clear();
                string q = search.Text.Trim().ToLowerInvariant();
                // Matching is a case-insensitive substring test over name, store number, address,
                // device IP and MAC joined by spaces. Typing "00:20" would match a site whose MAC
                // contains it; an empty box shows every site.
                foreach (VeederSite s in veederSites.Where(v => string.IsNullOrWhiteSpace(q) || (v.SiteName + " " + v.StoreNumber + " " + v.Address + " " + v.DeviceIP + " " + v.Mac).ToLowerInvariant().Contains(q)))
                {
                    Panel p = NewCard(840, 128);
                    p.Controls.Add(new Label { Text = (string.IsNullOrWhiteSpace(s.SiteName) ? "Veeder-Root Site" : s.SiteName) + (string.IsNullOrWhiteSpace(s.StoreNumber) ? "" : " #" + s.StoreNumber), AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 15), Location = new Point(16,14) });
                    p.Controls.Add(new Label { Text = s.Address, AutoSize = true, ForeColor = TextDim, Location = new Point(18,47) });
                    p.Controls.Add(new Label { Text = "TLS  " + s.DeviceIP + "     •     Laptop  " + s.LaptopIP + (string.IsNullOrWhiteSpace(s.Mac)?"":"     •     " + s.Mac), AutoSize = true, ForeColor = TextDim, Location = new Point(18,76) });
                    Button go = MakeButton("CHANGE IP", 125, 32, true);
                    go.Location = new Point(690,9);
                    go.Click += delegate { ConnectVeeder(s); };
                    p.Controls.Add(go);

                    Button vping = MakeButton("PING", 125, 28, false);
                    vping.Location = new Point(690,45);
                    // Ping needs a profile, so a temporary one is built with the site's device IP
                    // as its target.
                    vping.Click += delegate { PingTarget(new Profile("Veeder-Root", s.LaptopIP, s.Mask, "", s.DeviceIP, s.Url, "")); };
                    p.Controls.Add(vping);

                    Button edit = MakeButton("EDIT", 125, 28, false);
                    edit.Location = new Point(690, 77);
                    edit.Click += delegate { EditVeeder(s, null); };
                    p.Controls.Add(edit);
                    list.Controls.Add(p);
                }
            };
            search.TextChanged += delegate { render(); };
            render();
        }

        /// <summary>
        /// Wraps the site in a profile with no gateway and uses the device IP as the target, so the
        /// IP change goes through the same path as the built-in profiles.
        /// </summary>
        private void ConnectVeeder(VeederSite s)
        {
            ConnectProfile(new Profile("Veeder-Root — " + s.SiteName, s.LaptopIP, s.Mask, "", s.DeviceIP, s.Url, "Saved Veeder-Root site"));
        }
        private string AdjacentIP(string ip)
        {
            IPAddress a;
            if (!IPAddress.TryParse(ip, out a)) throw new Exception("Invalid TLS IP.");
            byte[] b = a.GetAddressBytes();
            if (b.Length != 4) throw new Exception("IPv4 required.");
            if (b[3] < 254) b[3]++;
            else if (b[3] > 1) b[3]--;
            else throw new Exception("Cannot choose adjacent address.");
            return new IPAddress(b).ToString();
        }

        /// <summary>
        /// existing is edited in place when saved; prefill only seeds the fields, and saving it
        /// adds a new site. With both null an empty form appears.
        /// </summary>
        private void EditVeeder(VeederSite existing, VeederSite prefill)
        {
            VeederSite vs = existing ?? prefill ?? new VeederSite();
            using (Form f = NewEditor("Veeder-Root Site", 650, 800))
            {
                Dictionary<string, TextBox> fields = new Dictionary<string, TextBox>();
                int y = 70;
                AddField(f, fields, "SiteName", "Site Name / Brand", vs.SiteName, ref y);
                AddField(f, fields, "StoreNumber", "Store Number", vs.StoreNumber, ref y);
                AddField(f, fields, "Address", "Address", vs.Address, ref y);
                AddField(f, fields, "DeviceIP", "TLS / Lantronix IP", vs.DeviceIP, ref y);
                AddField(f, fields, "Mask", "Subnet Mask", string.IsNullOrWhiteSpace(vs.Mask)?"255.255.255.0":vs.Mask, ref y);
                AddField(f, fields, "LaptopIP", "Laptop IP (+1 / -1 from TLS)", vs.LaptopIP, ref y);
                AddField(f, fields, "Mac", "Lantronix MAC (optional)", vs.Mac, ref y);
                AddField(f, fields, "Url", "Browser URL (optional)", vs.Url, ref y);
                AddField(f, fields, "Notes", "Notes", vs.Notes, ref y);
                Button calc = MakeButton("AUTO CALCULATE LAPTOP IP", 220, 38, false);
                calc.Location = new Point(24, y + 10);
                // Fills Laptop IP from the device IP field; an invalid IP only shows the error and
                // leaves the field alone.
                calc.Click += delegate { try { fields["LaptopIP"].Text = AdjacentIP(fields["DeviceIP"].Text.Trim()); } catch(Exception e){ MessageBox.Show(e.Message); } };
                f.Controls.Add(calc);
                Button save = MakeButton("SAVE SITE", 150, 40, true);
                save.Location = new Point(450, y + 10);
                save.Click += delegate
                {
                    try
                    {
                        // IPAddress.Parse throws on bad input, so these two calls are the
                        // validation; mask, MAC and URL are stored unchecked.
                        IPAddress.Parse(fields["DeviceIP"].Text.Trim()); IPAddress.Parse(fields["LaptopIP"].Text.Trim());
                        VeederSite target = existing ?? new VeederSite();
                        target.SiteName = fields["SiteName"].Text.Trim(); target.StoreNumber = fields["StoreNumber"].Text.Trim(); target.Address = fields["Address"].Text.Trim();
                        target.DeviceIP = fields["DeviceIP"].Text.Trim(); target.Mask = fields["Mask"].Text.Trim(); target.LaptopIP = fields["LaptopIP"].Text.Trim();
                        target.Mac = fields["Mac"].Text.Trim(); target.Url = fields["Url"].Text.Trim(); target.Notes = fields["Notes"].Text.Trim();
                        // Only new sites are appended, because existing was already changed in
                        // place. SaveVeeder then rewrites the whole file.
                        if (existing == null) veederSites.Add(target);
                        SaveVeeder(); f.DialogResult = DialogResult.OK; f.Close();
                    }
                    catch(Exception e){ MessageBox.Show("Check the IP information.\n\n" + e.Message); }
                };
                f.Controls.Add(save);
                // Re-renders the sites page only when the dialog closed through a successful save.
                if (f.ShowDialog(this) == DialogResult.OK) ShowVeeder();
            }
        }

        /// <summary>
        /// Gathers candidate devices from two sources: the ARP cache and replies to a UDP
        /// broadcast. Failures in either source are swallowed, then any candidates are offered in a
        /// pick list.
        /// </summary>
        private void ScanLantronix()
        {
            statusLabel.Text = "Scanning LAN / ARP cache for TLS-350 / Lantronix candidates...";
            Application.DoEvents();
            List<VeederSite> candidates = new List<VeederSite>();
            try
            {
                string arp = RunProcess("arp", "-a", true);
                foreach (string line in arp.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2 && parts[0].Count(c => c == '.') == 3 && parts[1].Contains("-"))
                    {
                        IPAddress ip; if (!IPAddress.TryParse(parts[0], out ip)) continue;
                        candidates.Add(new VeederSite { DeviceIP = parts[0], Mac = parts[1].Replace("-", ":").ToUpperInvariant(), LaptopIP = AdjacentIP(parts[0]) });
                    }
                }
            }
            catch { }
            try
            {
                using (System.Net.Sockets.UdpClient u = new System.Net.Sockets.UdpClient())
                {
                    // Each Receive gives up after 600 ms with a SocketException, which ends the
                    // loop.
                    u.EnableBroadcast = true; u.Client.ReceiveTimeout = 600;
                    byte[] m = System.Text.Encoding.ASCII.GetBytes("DISCOVER");
                    u.Send(m, m.Length, new IPEndPoint(IPAddress.Broadcast, 30718));
                    // Replies are collected for at most 2 seconds, or until a single wait times
                    // out.
                    DateTime until = DateTime.Now.AddSeconds(2);
                    while (DateTime.Now < until)
                    {
                        try
                        {
                            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                            u.Receive(ref ep);
                            // A broadcast reply is skipped when the ARP pass already found that
                            // IP; those replies carry no MAC.
                            if (!candidates.Any(c => c.DeviceIP == ep.Address.ToString()))
                                candidates.Add(new VeederSite { DeviceIP = ep.Address.ToString(), LaptopIP = AdjacentIP(ep.Address.ToString()) });
                        }
                        catch (System.Net.Sockets.SocketException) { break; }
                    }
                }
            }
            catch { }
            // With no candidates the user is told and no picker opens.
            statusLabel.Text = "Lantronix scan complete."; if (candidates.Count == 0) { MessageBox.Show("No device responded.\n\nTry opening Lantronix DeviceInstaller or enter the TLS IP manually.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (Form pick = NewEditor("Network Candidates", 650, 420))
            {
                Label l = new Label { Text = "Verify the IP/MAC before using a candidate:", AutoSize = true, ForeColor = TextDim, Location = new Point(24,70) };
                pick.Controls.Add(l);
                ListBox lb = new ListBox { Location = new Point(24,105), Width = 575, Height = 200, BackColor = Panel2, ForeColor = TextMain, Font = new Font("Consolas", 10) };
                foreach (VeederSite c in candidates) lb.Items.Add(c.DeviceIP + "    " + (string.IsNullOrWhiteSpace(c.Mac)?"MAC unknown":c.Mac));
                pick.Controls.Add(lb);
                Button use = MakeButton("USE FOR VEEDER SITE", 190, 40, true);
                use.Location = new Point(409, 325);
                // Picker rows are in the same order as candidates, so SelectedIndex maps straight
                // back to the list. The pick is passed on as prefill, so saving it creates a new
                // site.
                use.Click += delegate { if (lb.SelectedIndex < 0){ MessageBox.Show("Select a candidate first."); return; } VeederSite c = candidates[lb.SelectedIndex]; pick.Close(); EditVeeder(null, c); };
                pick.Controls.Add(use);
                pick.ShowDialog(this);
            }
        }

        /// <summary>
        /// Rebuilds the page with one card per saved profile, in list order; each card's buttons
        /// capture that profile object.
        /// </summary>
        private void ShowCustom()
        {
            ClearPage();
            AddHeader("Custom Profiles", "Add any equipment IP scheme without rebuilding IxnoVik.");
            Button add = MakeButton("+ ADD PROFILE", 160, 42, true);
            add.Location = new Point(10, 82);
            add.Click += delegate { EditCustom(null); };
            page.Controls.Add(add);
            FlowLayoutPanel list = new FlowLayoutPanel { Location = new Point(5, 140), Width = Math.Max(700, page.ClientSize.Width - 25), Height = Math.Max(430, page.ClientSize.Height - 160), AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Bg };
            page.Controls.Add(list);
            foreach (Profile p in customProfiles)
            {
                Panel c = NewCard(840, 105);
                c.Controls.Add(new Label { Text = p.Name, AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 15), Location = new Point(16,14) });
                c.Controls.Add(new Label { Text = "Laptop " + p.LaptopIP + "     •     Target " + (string.IsNullOrWhiteSpace(p.TargetIP)?"none":p.TargetIP), AutoSize = true, ForeColor = TextDim, Location = new Point(18,49) });
                Button go = MakeButton("CONNECT", 120, 36, true);
                go.Location = new Point(692,15);
                go.Click += delegate { ConnectProfile(p); };
                c.Controls.Add(go);
                Button edit = MakeButton("EDIT", 120, 32, false);
                edit.Location = new Point(692,58);
                edit.Click += delegate { EditCustom(p); };
                c.Controls.Add(edit);
                list.Controls.Add(c);
            }
        }

        /// <summary>
        /// Opens the profile form, seeded from existing or with defaults when it is null. Saving
        /// builds a new Profile and either appends it or puts it at the old profile's index.
        /// </summary>
        private void EditCustom(Profile existing)
        {
            using (Form f = NewEditor("Custom Profile", 650, 670))
            {
                Dictionary<string, TextBox> fields = new Dictionary<string, TextBox>();
                int y = 70;
                AddField(f, fields, "Name", "Profile Name", existing == null ? "" : existing.Name, ref y);
                AddField(f, fields, "LaptopIP", "Laptop IP", existing == null ? "" : existing.LaptopIP, ref y);
                AddField(f, fields, "Mask", "Subnet Mask", existing == null ? "255.255.255.0" : existing.Mask, ref y);
                AddField(f, fields, "Gateway", "Gateway (optional)", existing == null ? "" : existing.Gateway, ref y);
                AddField(f, fields, "TargetIP", "Target IP (optional)", existing == null ? "" : existing.TargetIP, ref y);
                AddField(f, fields, "Url", "Browser URL (optional)", existing == null ? "" : existing.Url, ref y);
                AddField(f, fields, "Notes", "Notes", existing == null ? "" : existing.Notes, ref y);
                Button save = MakeButton("SAVE PROFILE", 160, 40, true);
                save.Location = new Point(440, y + 14);
                save.Click += delegate
                {
                    // Laptop IP must parse and a non-blank target IP must parse; then a blank name
                    // is rejected. Mask, gateway and URL are not checked.
                    try { IPAddress.Parse(fields["LaptopIP"].Text.Trim()); if (!string.IsNullOrWhiteSpace(fields["TargetIP"].Text)) IPAddress.Parse(fields["TargetIP"].Text.Trim()); Profile x = new Profile(fields["Name"].Text.Trim(), fields["LaptopIP"].Text.Trim(), fields["Mask"].Text.Trim(), fields["Gateway"].Text.Trim(), fields["TargetIP"].Text.Trim(), fields["Url"].Text.Trim(), fields["Notes"].Text.Trim()); if (string.IsNullOrWhiteSpace(x.Name)) throw new Exception("Profile name is required."); if (existing == null) customProfiles.Add(x); else { int i = customProfiles.IndexOf(existing); customProfiles[i] = x; } SaveCustom(); f.DialogResult = DialogResult.OK; f.Close(); }
                    catch(Exception e){ MessageBox.Show(e.Message); }
                };
                f.Controls.Add(save);
                // Refreshes the profile list only after a successful save.
                if (f.ShowDialog(this) == DialogResult.OK) ShowCustom();
            }
        }

        /// <summary>
        /// Opens the NAS page in the browser, then shows the stored login in a dialog.
        /// </summary>
        private void OpenNasLogin()
        {
            statusLabel.Text = "Opening Caltavik NAS login...";
            OpenUrl("https://nas.example/login");
            ShowNasLoginReminder();
        }

        /// <summary>
        /// Seed bytes that DecodeSeed turns into the default username whenever EnsureNasCredentials
        /// has to rewrite the file.
        /// </summary>
        private byte[] DefaultNasUserBytes()
        {
            return new byte[] { }; // NAS_USER_PLACEHOLDER
        }
        private byte[] DefaultNasPasswordBytes()
        {
            return new byte[] { }; // NAS_PASSWORD_PLACEHOLDER
        }
        /// <summary>
        /// XORs every byte with one fixed key byte and reads the result as UTF-8; the output has
        /// the same byte length as the input.
        /// </summary>
        private string DecodeSeed(byte[] data)
        {
            byte key = 93;
            byte[] outb = new byte[data.Length];
            for (int i = 0; i < data.Length; i++) outb[i] = (byte)(data[i] ^ key);
            return Encoding.UTF8.GetString(outb);
        }
        /// <summary>
        /// Rewrites the credential file from the seeds when it is missing, unreadable, or has no
        /// exact "v=2" line; otherwise it leaves the stored values alone.
        /// </summary>
        private void EnsureNasCredentials()
        {
            bool needsRewrite = true;
            if (File.Exists(NasCredentialFile))
            {
                try
                {
                    string[] lines = File.ReadAllLines(NasCredentialFile);
                    needsRewrite = !lines.Any(x => x.Trim() == "v=2");
                }
                catch { needsRewrite = true; }
            }

            if (!needsRewrite) return;
            string u = DecodeSeed(DefaultNasUserBytes());
            string p = DecodeSeed(DefaultNasPasswordBytes());
            SaveNasCredentials(u, p);
        }
        /// <summary>
        /// Stores the username and password encrypted, each on its own base64 line after a "v=2"
        /// marker line.
        /// </summary>
        private void SaveNasCredentials(string user, string pass)
        {
            Directory.CreateDirectory(DataDir);
            byte[] entropy = Encoding.UTF8.GetBytes("IxnoVik-CaltavikSoftware-NAS-v1");
            byte[] u = Encoding.UTF8.GetBytes(user ?? "");
            byte[] p = Encoding.UTF8.GetBytes(pass ?? "");
            // DPAPI with CurrentUser scope ties the ciphertext to this Windows account, and the
            // fixed entropy must match the one in LoadNasCredentials.
            byte[] eu = ProtectedData.Protect(u, entropy, DataProtectionScope.CurrentUser);
            byte[] ep = ProtectedData.Protect(p, entropy, DataProtectionScope.CurrentUser);
            File.WriteAllLines(NasCredentialFile, new string[] { "v=2", "u=" + Convert.ToBase64String(eu), "p=" + Convert.ToBase64String(ep) });
        }
        /// <summary>
        /// Calls EnsureNasCredentials first so the file exists. It then takes the u= and p= lines,
        /// base64-decodes them and unprotects them with the same entropy. Any failure propagates to
        /// the caller.
        /// </summary>
        private void LoadNasCredentials(out string user, out string pass)
        {
            EnsureNasCredentials();
            string eu = "", ep = "";
            foreach (string l in File.ReadAllLines(NasCredentialFile))
            {
                if (l.StartsWith("u=")) eu = l.Substring(2).Trim();
                else if (l.StartsWith("p=")) ep = l.Substring(2).Trim();
            }
            byte[] entropy = Encoding.UTF8.GetBytes("IxnoVik-CaltavikSoftware-NAS-v1");
            user = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(eu), entropy, DataProtectionScope.CurrentUser));
            pass = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(ep), entropy, DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Makes up to five attempts, 120 ms apart, because another process can hold the clipboard
        /// open. If all five fail, the last exception's message is shown.
        /// </summary>
        private void SetClipboardTextSafe(string text, string what)
        {
            Exception clipErr = null;
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetText(text ?? "", TextDataFormat.UnicodeText);
                    statusLabel.Text = what + " copied to clipboard.";
                    return;
                }
                catch (Exception e)
                {
                    clipErr = e;
                    System.Threading.Thread.Sleep(120);
                    Application.DoEvents();
                }
            }
            MessageBox.Show("Could not copy " + what.ToLowerInvariant() + " to the clipboard.\n\n" + (clipErr == null ? "Unknown clipboard error." : clipErr.Message), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Loads the stored login and shows it in a dialog with a copy button for each field; any
        /// load failure shows a single error box instead.
        /// </summary>
        private void ShowNasLoginReminder()
        {
            try
            {
                string user, pass;
                LoadNasCredentials(out user, out pass);
                using (Form f = NewEditor("Caltavik NAS Login", 560, 300))
                {
                    Label h = new Label { Text = "NAS login reminder", AutoSize = true, ForeColor = TextDim, Location = new Point(24, 70) };
                    f.Controls.Add(h);
                    Label u = new Label { Text = "Username", AutoSize = true, ForeColor = TextDim, Location = new Point(24, 105) };
                    f.Controls.Add(u);
                    TextBox tu = new TextBox { Text = user, ReadOnly = true, Width = 300, Location = new Point(24, 127), BackColor = Panel2, ForeColor = TextMain, BorderStyle = BorderStyle.FixedSingle };
                    f.Controls.Add(tu);
                    Button cu = MakeButton("COPY USERNAME", 160, 34, false);
                    cu.Location = new Point(350, 124);
                    cu.Click += delegate { SetClipboardTextSafe(user, "NAS username"); };
                    f.Controls.Add(cu);
                    Label l2 = new Label { Text = "Password", AutoSize = true, ForeColor = TextDim, Location = new Point(24, 170) };
                    f.Controls.Add(l2);
                    // The password box is masked and has shortcuts disabled, so Ctrl+C on it does
                    // nothing; the COPY PASSWORD button is the copy route.
                    TextBox tp = new TextBox { Text = pass, ReadOnly = true, Width = 300, Location = new Point(24, 192), BackColor = Panel2, ForeColor = TextMain, BorderStyle = BorderStyle.FixedSingle, UseSystemPasswordChar = true, ShortcutsEnabled = false };
                    f.Controls.Add(tp);
                    Button cp = MakeButton("COPY PASSWORD", 160, 34, false);
                    cp.Location = new Point(350, 189);
                    cp.Click += delegate { SetClipboardTextSafe(pass, "NAS password"); };
                    f.Controls.Add(cp);
                    Button close = MakeButton("CLOSE", 120, 36, true);
                    close.Location = new Point(390, 235);
                    close.Click += delegate { f.Close(); };
                    f.Controls.Add(close);
                    f.ShowDialog(this);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("NAS login reminder could not be opened.\n\n" + e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds a diagnostics card whose adapter and IP texts are captured when the page is
        /// built; REFRESH ADAPTERS updates the top bar but not these labels.
        /// </summary>
        private void ShowTools()
        {
            ClearPage(); AddHeader("Network Tools", "Quick diagnostics for the selected Ethernet adapter.");
            Panel p = NewCard(840, 150); p.Location = new Point(8,82); page.Controls.Add(p);
            p.Controls.Add(new Label { Text = "Selected adapter: " + SelectedAdapter(), AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 14), Location = new Point(18,18) });
            p.Controls.Add(new Label { Text = "Current IPv4: " + currentIpLabel.Text, AutoSize = true, ForeColor = TextDim, Location = new Point(20,55) });
            Button refresh = MakeButton("REFRESH ADAPTERS", 170, 38, true); refresh.Location = new Point(18,91); refresh.Click += delegate { RefreshAdapters(); }; p.Controls.Add(refresh);
            Button copy = MakeButton("COPY TEST REPORT", 170, 38, false); copy.Location = new Point(205,91); copy.Click += delegate { CopyTestReport(); }; p.Controls.Add(copy);
            Button helper = MakeButton("INSTALL / REPAIR HELPER", 210, 38, false); helper.Location = new Point(392,91); helper.Click += delegate { InstallHelperInteractive(); }; p.Controls.Add(helper);
        }
        /// <summary>
        /// Builds a plain-text report of version, time, machine, OS, adapter, IP label and status
        /// text. It copies the report with a single SetText call and no retry.
        /// </summary>
        private void CopyTestReport()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("IxnoVik v0.19 — Caltavik Software");
            sb.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("Computer: " + Environment.MachineName);
            sb.AppendLine("Windows: " + Environment.OSVersion);
            sb.AppendLine("Adapter: " + SelectedAdapter());
            sb.AppendLine("Current IPv4: " + currentIpLabel.Text);
            sb.AppendLine("Status: " + statusLabel.Text);
            try { Clipboard.SetText(sb.ToString()); MessageBox.Show("Field test report copied to the clipboard.\n\nPaste it into a text/email along with what device was being tested and what happened.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information); }
            catch (Exception e) { MessageBox.Show("Could not copy report:\n" + e.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Returns a fixed-size dialog that already has its title label; callers add their fields
        /// and dispose of it through using.
        /// </summary>
        private Form NewEditor(string title, int w, int h)
        {
            Form f = new Form { Text = title + " — Caltavik Software", Width = w, Height = h, StartPosition = FormStartPosition.CenterParent, BackColor = Bg, ForeColor = TextMain, Font = new Font("Segoe UI", 10), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
            f.Controls.Add(new Label { Text = title, AutoSize = true, ForeColor = TextMain, Font = new Font("Segoe UI Semibold", 20), Location = new Point(22,20) });
            return f;
        }
        /// <summary>
        /// Each field takes 70 px: a label, then a text box 22 px lower, then 48 px more. Starting
        /// at y = 70, nine fields leave y at 700.
        /// </summary>
        private void AddField(Form f, Dictionary<string, TextBox> map, string key, string label, string value, ref int y)
        {
            f.Controls.Add(new Label { Text = label, AutoSize = true, ForeColor = TextDim, Location = new Point(24,y) });
            y += 22;
            TextBox t = new TextBox { Text = value, Location = new Point(24,y), Width = 575, BackColor = Panel2, ForeColor = TextMain, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI",10.5f) };
            f.Controls.Add(t); map[key] = t; y += 48;
        }

        /// <summary>
        /// Doubles backslashes first so later escapes stay unambiguous. Tabs and newlines become \t
        /// and \n, and carriage returns are dropped, so each record fits on one tab-separated line.
        /// </summary>
        private static string Escape(string s) { return (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "").Replace("\n", "\\n"); }
        /// <summary>
        /// Reverses Escape: \t and \n become tab and newline, and a backslash before any other
        /// character yields that character. A trailing lone backslash is kept as is.
        /// </summary>
        private static string Unescape(string s) { StringBuilder b = new StringBuilder(); bool esc = false; foreach(char c in (s??"")){ if(esc){ if(c=='t')b.Append('\t'); else if(c=='n')b.Append('\n'); else b.Append(c); esc=false;} else if(c=='\\') esc=true; else b.Append(c);} if(esc)b.Append('\\'); return b.ToString(); }

        /// <summary>
        /// Clears both lists and reloads them from the TSV files. Lines with too few fields are
        /// skipped, and extra fields are ignored.
        /// </summary>
        private void LoadData()
        {
            veederSites.Clear(); customProfiles.Clear();
            if (File.Exists(SiteFile))
                foreach (string l in File.ReadAllLines(SiteFile)) { string[] p = l.Split('\t').Select(Unescape).ToArray(); if (p.Length>=9) veederSites.Add(new VeederSite{ SiteName=p[0], StoreNumber=p[1], Address=p[2], DeviceIP=p[3], Mask=p[4], LaptopIP=p[5], Mac=p[6], Url=p[7], Notes=p[8]}); }
            if (File.Exists(CustomFile))
                foreach (string l in File.ReadAllLines(CustomFile)) { string[] p = l.Split('\t').Select(Unescape).ToArray(); if (p.Length>=7) customProfiles.Add(new Profile(p[0],p[1],p[2],p[3],p[4],p[5],p[6])); }
        }
        /// <summary>
        /// Rewrites the whole site file from memory, one escaped tab-joined line per site, in list
        /// order.
        /// </summary>
        private void SaveVeeder()
        {
            File.WriteAllLines(SiteFile, veederSites.Select(s => string.Join("\t", new string[] { Escape(s.SiteName), Escape(s.StoreNumber), Escape(s.Address), Escape(s.DeviceIP), Escape(s.Mask), Escape(s.LaptopIP), Escape(s.Mac), Escape(s.Url), Escape(s.Notes) })).ToArray());
        }
        /// <summary>
        /// Rewrites the whole profile file with the seven fields in constructor order, matching
        /// what LoadData reads back.
        /// </summary>
        private void SaveCustom()
        {
            File.WriteAllLines(CustomFile, customProfiles.Select(p => string.Join("\t", new string[] { Escape(p.Name), Escape(p.LaptopIP), Escape(p.Mask), Escape(p.Gateway), Escape(p.TargetIP), Escape(p.Url), Escape(p.Notes) })).ToArray());
        }
    }
}
