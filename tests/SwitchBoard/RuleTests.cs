/*
 * Tests the change checks of UIModeSettings and Options, and reads the live TCP listener table
 * through ManagedIpHelper. The UIModeSettings tests start from a baseline built by Loaded, where
 * each private ...Load field equals its public value. Each test then alters one public value and
 * checks which of the four change checks turn true. The listener test opens one socket in this
 * process and one in a child python3 process, then finds each in the table by its port.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MECSwitchBoard;
using Xunit;

namespace Tests.SwitchBoard
{
    public class UIModeSettingsTests
    {
        // The settings as ResolveSettings leaves them for an IIS install on site 1.
        private static UIModeSettings Loaded()
        {
            UIModeSettings ui = new UIModeSettings();
            // The array holds name/value pairs: even indices are private field names and odd
            // indices the values written to them, so ten entries set five fields.
            object[] load = { "iisUIModeLoad", true, "virtualDirLoad", "MailEssentials", "rssVirtualDirLoad", "MailEssentialsRSS",
                "webAddressLoad", "http://localhost/MailEssentials", "webSiteNumLoad", 1 };
            for (int i = 0; i < load.Length; i += 2)
            {
                // GetField returns null for an unknown name, so a misspelt entry makes SetValue
                // throw a NullReferenceException and every test fail in setup.
                typeof(UIModeSettings).GetField((string)load[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ui, load[i + 1]);
            }
            // The public values are set equal to the loaded ones, so a fresh result of Loaded
            // reports no change.
            ui.IISUIMode = true;
            ui.VirtualDir = "MailEssentials";
            ui.RssVirtualDir = "MailEssentialsRSS";
            ui.WebAddress = "http://localhost/MailEssentials";
            ui.WebSiteNum = 1;
            return ui;
        }

        [Fact]
        public void UnchangedSettingsAreNoChange()
        {
            UIModeSettings ui = Loaded();
            // Only the letter case differs from the loaded directory, and the test expects all
            // four checks to stay false, so case alone must not count as a change.
            ui.VirtualDir = "mailessentials";

            Assert.False(ui.SettingsChanged() || ui.SettingsChangedUIMode() || ui.SettingsChangedVirtualDir() || ui.SettingsChangedRSSVirtualDir());
        }

        [Fact]
        public void SwitchingToLocalModeIsAModeChange()
        {
            UIModeSettings ui = Loaded();
            // Both mode flags are flipped together; the directory name is untouched, so only the
            // mode check and the overall check are expected true.
            ui.IISUIMode = false;
            ui.LocalUIMode = true;

            Assert.True(ui.SettingsChangedUIMode() && ui.SettingsChanged());
            Assert.False(ui.SettingsChangedVirtualDir());
        }

        [Fact]
        public void AnotherSiteMovesBothVirtualDirectories()
        {
            UIModeSettings ui = Loaded();
            // Both directory names stay the same, but on another site both directory checks must
            // report a change while the mode stays IIS.
            ui.WebSiteNum = 2;

            Assert.True(ui.SettingsChanged() && ui.SettingsChangedVirtualDir() && ui.SettingsChangedRSSVirtualDir());
            Assert.False(ui.SettingsChangedUIMode());
        }

        [Fact]
        public void RenamedRssDirectoryOrNewAddressAloneAreChanges()
        {
            UIModeSettings ui = Loaded();
            ui.RssVirtualDir = "Feeds";
            Assert.True(ui.SettingsChanged() && ui.SettingsChangedRSSVirtualDir());
            Assert.False(ui.SettingsChangedVirtualDir());

            // A fresh baseline keeps the RSS rename above from carrying into the address check.
            ui = Loaded();
            // Only the host in the address changes and neither directory name does, so only the
            // overall check is expected true.
            ui.WebAddress = "http://mail01/MailEssentials";
            Assert.True(ui.SettingsChanged());
            Assert.False(ui.SettingsChangedVirtualDir() || ui.SettingsChangedRSSVirtualDir());
        }
    }

    public class ManagedIpHelperTests
    {
        [Fact]
        public void ListenersCarryTheIdOfTheProcessOwningThem()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            TcpListener own = new TcpListener(IPAddress.Loopback, 0);
            own.Start();
            int ownPort = ((IPEndPoint)own.LocalEndpoint).Port;
            // The child prints its bound port and then blocks on stdin, so its socket keeps
            // listening until the child is killed.
            ProcessStartInfo psi = new ProcessStartInfo("python3", "-c \"import socket,sys;s=socket.socket();s.bind(('127.0.0.1',0));s.listen(1);" +
                "print(s.getsockname()[1],flush=True);sys.stdin.read()\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            using (Process child = Process.Start(psi))
            {
                try
                {
                    // ReadLine waits for the child's print, which comes after listen, so the
                    // child's port is open before the table is read.
                    int childPort = int.Parse(child.StandardOutput.ReadLine());

                    // Single in the lookups below throws if a port is absent or listed twice, so
                    // each lookup also checks that the listener appears exactly once.
                    TcpRow[] rows = ManagedIpHelper.GetExtendedTcpTable(true).ToArray();

                    Assert.Equal(Process.GetCurrentProcess().Id, rows.Single(r => r.LocalEndPoint.Port == ownPort).ProcessId);
                    Assert.Equal(child.Id, rows.Single(r => r.LocalEndPoint.Port == childPort).ProcessId);
                    // The rows must come back in ascending order of local port.
                    Assert.Equal(rows.Select(r => r.LocalEndPoint.Port).OrderBy(p => p), rows.Select(r => r.LocalEndPoint.Port));
                }
                finally
                {
                    // Both sockets are released even when an assertion throws.
                    child.Kill();
                    own.Stop();
                }
            }
        }
    }

    public class OptionsTests
    {
        [Fact]
        public void RemotingPortsChangeWhenAnyPortDiffers()
        {
            Options opt = new Options();
            opt.RemotingPortsLoad.AddRange(new[] { 18020, 18021, 18022 });
            opt.RemotingPorts.AddRange(new[] { 18020, 18021, 18022 });
            Assert.False(opt.RemotingPortsChanged());

            // Setting -1 at index 2 makes the lists differ at one position while their lengths
            // stay equal, and that alone must count as a change.
            opt.RemotingPorts[2] = -1;
            Assert.True(opt.RemotingPortsChanged());
        }

        [Fact]
        public void QuarantineStorePathChangesOnlyForAnotherFolder()
        {
            Options opt = new Options();
            opt.QuarStorePathLoad = "/var/quarantine/";
            // The two paths differ only by a trailing slash, which must not count as another
            // folder.
            opt.QuarStorePath = "/var/quarantine";
            Assert.False(opt.QuarStorePathLoadChanged());

            opt.QuarStorePath = "/srv/quarantine";
            Assert.True(opt.QuarStorePathLoadChanged());

            // An empty path counts as a change.
            opt.QuarStorePath = string.Empty;
            Assert.True(opt.QuarStorePathLoadChanged());
        }
    }
}
