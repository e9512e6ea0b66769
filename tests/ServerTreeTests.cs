/*
 * Builds a temporary server tree and drives ConfigTool's windows on it, then reads back what they
 * saved. ServerTree is a class fixture made once for every ServerTreeTests test. It copies the
 * configuration and AtscQam files, makes the source folder current, loads Configuration and
 * upgrades the settings file. Each test starts from an empty channel list and opens windows
 * through FormDriver.Run. A step that returns false is retried on the next tick, so each step
 * waits for the window it needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ConfigTool;
using Xunit;
using Configuration = BridgeConfig.Configuration;

namespace Tests
{
    /// <summary>
    /// A server tree in a temporary folder, made from stubs/ (its configuration file, the Bridge.dll
    /// stand-in and its air file), with ConfigTool's Configuration loaded from it as Program.Main
    /// does.
    /// </summary>
    public class ServerTree : IDisposable
    {
        /// <summary>
        /// The trailing slash lets the paths below be joined by plain concatenation.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly string SettingsFile;
        /// <summary>
        /// This is captured at field initialisation, before the constructor changes the current
        /// directory, so Dispose can put it back.
        /// </summary>
        private readonly string m_currentDirectory = Directory.GetCurrentDirectory();

        public ServerTree()
        {
            string bin = Path.GetDirectoryName(typeof(ServerTree).Assembly.Location);
            Directory.CreateDirectory(Root + "Sources/AtscQam");
            Directory.CreateDirectory(Root + "Data/AtscQam");
            File.Copy(bin + "/server/dvblink_configuration.xml", Root + "dvblink_configuration.xml");
            foreach (string file in new[] { "Bridge.dll", "Air.txt" })
                File.Copy(bin + "/server/Sources/AtscQam/" + file, Root + "Sources/AtscQam/" + file);

            // Configuration is created only once the source folder is current; GetDataPath then
            // yields Root followed by Data\AtscQam\ with backslashes.
            Directory.SetCurrentDirectory(Root + "Sources/AtscQam");
            // The instance is dropped; the tests use only Configuration's static members.
            new Configuration();
            SettingsFile = Config.GetDataPath() + "settings.xml";
            // The first test asserts that the settings file exists after this call.
            Config.UpgradeConfigFile(SettingsFile);
        }

        public void Dispose()
        {
            // Leaving the tree first keeps the process out of a directory that is about to be
            // deleted.
            Directory.SetCurrentDirectory(m_currentDirectory);
            Directory.Delete(Root, true);
        }
    }

    public class ServerTreeTests : IClassFixture<ServerTree>
    {
        private readonly ServerTree m_tree;

        public ServerTreeTests(ServerTree tree)
        {
            m_tree = tree;
            // The fixture's settings file is shared, so each test clears the channel list whatever
            // an earlier test saved.
            Config.WriteChannelList(m_tree.SettingsFile, new List<Config.BridgeChannel>());
        }

        /// <summary>Runs a click later from the message loop, so that a modal window it opens doesn't block the driver.</summary>
        private static void Post(Control control, Action click)
        {
            // Run advances only after a step returns. A direct click that opens a modal window
            // wouldn't return until that window closed, and the ticks inside it would keep
            // retrying the same step. BeginInvoke queues the click so the step returns first.
            control.BeginInvoke((MethodInvoker)delegate { click(); });
        }

        /// <summary>
        /// Clicks a button of the main window, takes the steps in the dialog it opens, and closes the
        /// main window once the dialog has gone.
        /// </summary>
        private void RunFromMainWindow<T>(string button, params Func<bool>[] steps) where T : Form
        {
            WndMain main = new WndMain(m_tree.SettingsFile);
            // The steps are: post the button click, run the caller's steps, then wait until no
            // visible T remains. The last step then closes the main window, which ends ShowDialog
            // and so the start call of Run.
            List<Func<bool>> all = new List<Func<bool>>();
            all.Add(() =>
            {
                Post(main, () => FormDriver.Click(main, button));
                return true;
            });
            all.AddRange(steps);
            all.Add(() =>
            {
                if (FormDriver.Find<T>() != null)
                    return false;
                main.Close();
                return true;
            });
            FormDriver.Run(() => main.ShowDialog(), all.ToArray());
        }

        private static ToolStripItem ToolStripButton(WndScan dlg, string name)
        {
            // Tool strip buttons aren't in Controls, so they are looked up by name in the
            // TbChannels strip's Items.
            return FormDriver.Control<ToolStrip>(dlg, "TbChannels").Items[name];
        }

        private static bool ChooseFrequencies(params uint[] frequencies)
        {
            WndSelectFrequencies select = FormDriver.Find<WndSelectFrequencies>();
            // Returning false until the selection window is visible makes the driver try again on
            // the next tick.
            if (select == null)
                return false;
            // With no frequencies given, nothing is checked and the selection is confirmed as it
            // stands.
            foreach (uint frequency in frequencies)
                select.SetTuningInfoCheck(frequency, true);
            FormDriver.Click(select, "BtnOk");
            return true;
        }

        [Fact]
        public void ConfigurationReadsTheSourceAndResolvesTheBridge()
        {
            Assert.Equal(Configuration.eSourceType.AtscQam, Configuration.GetSourceType());
            Assert.Equal("atscqam", Configuration.GetProductSlug());
            Assert.Equal("atscqam", Configuration.GetLicenseProductId2());
            Assert.Null(Configuration.GetProductForumId());
            Assert.Equal(m_tree.Root + "Data\\AtscQam\\", Config.GetDataPath());
            Assert.True(File.Exists(m_tree.SettingsFile));

            // The capacity is passed as the buffer size. The moniker call overwrites FTest's text,
            // and its result, which must start with @device:, feeds the filter call.
            StringBuilder text = new StringBuilder(1024);
            Assert.True(Configuration.FTest("AtscQam", text, text.Capacity));
            Configuration.FGetDigitalTunerMonikerList("AtscQam", text, text.Capacity);
            Assert.StartsWith("@device:", text.ToString());
            Assert.True(Configuration.FShowHdpvrFilterProperties(Configuration.GetProductTemplateName(), IntPtr.Zero, 0, text.ToString()));
        }

        [Fact]
        public void ScanFillsTheListAndARescanReplacesItsChannels()
        {
            WndScan dlg = new WndScan(WndScan.eDialogType.ShowChannelList);
            List<WndScan.ScannedChannel> first = null;
            List<WndScan.ScannedChannel> second = null;

            // The steps pick two frequencies, then wait for the first scan and post Add. They
            // confirm the next selection with nothing checked, then wait for the rescan and press
            // OK.
            FormDriver.Run(() => dlg.ShowDialog(),
                () => ChooseFrequencies(177000, 473000),
                () =>
                {
                    first = dlg.GetScannedChannels();
                    // Three channels and no visible WndWait mean the first scan has finished.
                    if (first.Count != 3 || FormDriver.Find<WndWait>() != null)
                        return false;
                    Post(dlg, () => ToolStripButton(dlg, "BtnAdd").PerformClick());
                    return true;
                },
                () => ChooseFrequencies(),
                () =>
                {
                    second = dlg.GetScannedChannels();
                    // Contains uses Equals, so this keeps waiting while any 177000 channel from
                    // the first list remains. It passes once those entries have been replaced.
                    if (second.Any(channel => first.Contains(channel) && channel.Frequency == 177000) || FormDriver.Find<WndWait>() != null)
                        return false;
                    FormDriver.Click(dlg, "BtnOk");
                    return true;
                });

            // Sorting the names makes the check independent of the list's order.
            Assert.Equal(new[] { "14.1 WTRN", "7.1 WKST-HD", "7.2 WKST-WX" }, second.Select(channel => channel.DisplayName).OrderBy(name => name));
            Assert.Equal("7|177000|23|52|49|49|48", second.Single(channel => channel.Name == "WKST-HD").TuningInfo);
        }

        private static Config.BridgeChannel Channel(Config.eBridgeChannelType type, string name, int number, int subNumber, string tuningInfo)
        {
            Config.BridgeChannel channel = new Config.BridgeChannel();
            channel.Type = type;
            channel.MediaCenterName = name;
            channel.SetTopBoxChannelNumber = number;
            channel.SetTopBoxChannelSubNumber = subNumber;
            channel.TuningInfo = tuningInfo;
            return channel;
        }

        [Fact]
        public void MainWindowShowsTheSavedChannelsAndSavesTheList()
        {
            Config.BridgeChannel user = Channel(Config.eBridgeChannelType.BridgeChannelTypeUser, "MYCH", 42, 0, null);
            user.XmltvChannelId = "mych.example";
            user.XmltvName = "My \"Channel\"";
            // The user channel sits between the scanned ones, and its XMLTV name holds quotes that
            // must come back unchanged.
            Config.WriteChannelList(m_tree.SettingsFile, new List<Config.BridgeChannel> {
                Channel(Config.eBridgeChannelType.BridgeChannelTypeScanned, "WKST-HD", 7, 1, "7|177000|23|52|49|49|48"),
                user,
                Channel(Config.eBridgeChannelType.BridgeChannelTypeScanned, "WKST-WX", 7, 2, "7|177000|23|68|65|65|64") });
            string[] listed = null;

            RunFromMainWindow<WndScan>("BtnChannels",
                () =>
                {
                    WndSelectFrequencies select = FormDriver.Find<WndSelectFrequencies>();
                    if (select == null)
                        return false;
                    // The channel window opens with a frequency selection, and cancelling it
                    // leaves the saved list shown.
                    FormDriver.Click(select, "BtnCancel");
                    return true;
                },
                () =>
                {
                    WndScan dlg = FormDriver.Find<WndScan>();
                    if (dlg == null || FormDriver.Find<WndSelectFrequencies>() != null)
                        return false;
                    // Only the two scanned channels are listed here, not the user channel.
                    listed = dlg.GetScannedChannels().Select(channel => channel.DisplayName).ToArray();
                    ListView list = FormDriver.Control<ListView>(dlg, "LvChannels");
                    // The row's third column holds the channel name.
                    list.Items.Cast<ListViewItem>().Single(item => item.SubItems[2].Text == "WKST-WX").Selected = true;
                    ToolStripButton(dlg, "BtnDelete").PerformClick();
                    FormDriver.Click(dlg, "BtnOk");
                    return true;
                });

            Assert.Equal(new[] { "7.1 WKST-HD", "7.2 WKST-WX" }, listed);
            List<Config.BridgeChannel> saved = Config.GetChannelList(m_tree.SettingsFile);
            // After the delete, the file holds the user channel first and the remaining scanned
            // channel second.
            Assert.Equal(new[] { "MYCH", "WKST-HD" }, saved.Select(channel => channel.MediaCenterName));
            Assert.Equal("mych.example", saved[0].XmltvChannelId);
            Assert.Equal("My \"Channel\"", saved[0].XmltvName);
            Assert.Equal("7|177000|23|52|49|49|48", saved[1].TuningInfo);
            Assert.Equal(Config.eBridgeChannelType.BridgeChannelTypeScanned, saved[1].Type);
        }

        [Fact]
        public void AddedUserChannelJoinsTheList()
        {
            Config.WriteChannelList(m_tree.SettingsFile, new List<Config.BridgeChannel> {
                Channel(Config.eBridgeChannelType.BridgeChannelTypeScanned, "WKST-HD", 7, 1, "7|177000|23|52|49|49|48") });

            RunFromMainWindow<WndAddChannel>("BtnAddChannel",
                () =>
                {
                    WndAddChannel dlg = FormDriver.Find<WndAddChannel>();
                    if (dlg == null)
                        return false;
                    dlg.EbCallSign.Text = "MYCH";
                    dlg.EbNumber.Text = "5.1";
                    // 42.3 is saved below as set-top box number 42 and sub-number 3.
                    dlg.EbSetTopBoxNumber.Text = "42.3";
                    return true;
                },
                () =>
                {
                    WndAddChannel dlg = FormDriver.Find<WndAddChannel>();
                    // This waits until the entered values have enabled OK.
                    if (!FormDriver.Control<Button>(dlg, "BtnOk").Enabled)
                        return false;
                    FormDriver.Click(dlg, "BtnOk");
                    return true;
                });

            List<Config.BridgeChannel> saved = Config.GetChannelList(m_tree.SettingsFile);
            // The new user channel comes after the existing scanned one.
            Assert.Equal(new[] { "WKST-HD", "MYCH" }, saved.Select(channel => channel.MediaCenterName));
            Assert.Equal(Config.eBridgeChannelType.BridgeChannelTypeUser, saved[1].Type);
            Assert.Equal(42, saved[1].SetTopBoxChannelNumber);
            Assert.Equal(3, saved[1].SetTopBoxChannelSubNumber);
        }

        [Fact]
        public void PassthroughChannelGoesIntoTheOptions()
        {

            RunFromMainWindow<WndScan>("BtnPassthroughChannel",
                () =>
                {
                    WndScan dlg = FormDriver.Find<WndScan>();
                    if (dlg == null)
                        return false;
                    // Scan opens a frequency selection window, so the click is posted.
                    Post(dlg, () => FormDriver.Click(dlg, "BtnScan"));
                    return true;
                },
                () => ChooseFrequencies(473000),
                () =>
                {
                    WndScan dlg = FormDriver.Find<WndScan>();
                    if (dlg.GetSelectedScannedChannel() == null || !FormDriver.Control<Button>(dlg, "BtnOk").Enabled)
                        return false;
                    FormDriver.Click(dlg, "BtnOk");
                    return true;
                });

            Config.Options options = Config.GetOptions(m_tree.SettingsFile);
            // The selected channel goes into the options as the passthrough tuning info.
            Assert.True(options.BdaPassthroughChannel);
            Assert.Equal("14|473000|23|52|49|49|48", options.BdaPassthroughTuningInfo);
        }

        [Fact]
        public void ActivationIsRefused()
        {
            string result = null;

            RunFromMainWindow<WndActivation>("BtnActivation",
                () =>
                {
                    WndActivation wizard = FormDriver.Find<WndActivation>();
                    if (wizard == null)
                        return false;
                    // The activation box is checked before Next, and the next step fills the email
                    // field.
                    FormDriver.Control<CheckBox>(wizard, "cbActivate").Checked = true;
                    FormDriver.Click(wizard, "btnNext");
                    return true;
                },
                () =>
                {
                    WndActivation wizard = FormDriver.Find<WndActivation>();
                    FormDriver.Control<TextBox>(wizard, "ebEmail").Text = "user@example.com";
                    // The click is posted so that this step returns while the activation attempt
                    // runs.
                    Post(wizard, () => FormDriver.Click(wizard, "btnNext"));
                    return true;
                },
                () =>
                {
                    WndActivation wizard = FormDriver.Find<WndActivation>();
                    // The result label becoming visible marks the end of the attempt, and the
                    // final Next must close the wizard for the last step to finish.
                    if (wizard == null || !FormDriver.Control<Label>(wizard, "lblActivationResult").Visible)
                        return false;
                    result = FormDriver.Control<Label>(wizard, "lblActivationResult").Text;
                    FormDriver.Click(wizard, "btnNext");
                    return true;
                });

            Assert.StartsWith("Unable to get activation key: Failed to get required computer information", result);
            // A refused activation leaves no license file in the data folder.
            Assert.False(File.Exists(Config.GetDataPath() + "license.xml"));
        }
    }
}
