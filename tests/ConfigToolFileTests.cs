/*
 * Tests Config's reading and writing of the settings file, WndScan's frequencies parser and the
 * activation state. xUnit makes a new instance for each test, so every test gets its own empty
 * folder under the temp path, which Dispose deletes with all it holds. Tests that need a settings
 * file start from the one UpgradeConfigFile writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ConfigTool;
using Xunit;

namespace Tests
{
    public class ConfigToolFileTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "configtool-" + Guid.NewGuid().ToString("N"));

        public ConfigToolFileTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// The tests read this file right away, so UpgradeConfigFile is relied on to create it when
        /// none exists.
        /// </summary>
        private string NewSettingsFile()
        {
            string file = Path.Combine(m_dir, "settings.xml");
            Config.UpgradeConfigFile(file);
            return file;
        }

        [Fact]
        public void FrequenciesFileSkipsEntriesWithoutValidNumbers()
        {
            // Market A holds one valid entry (channel 2 at 57000), one with a non-numeric channel,
            // one without a frequency and one with frequency -1. The second market has no Name,
            // and its only entry lacks a channel number.
            string xml = "<Frequencies>" +
                "<Market Name=\"A\"><TuningInfo ChannelNumber=\"2\" Frequency=\"57000\"/><TuningInfo ChannelNumber=\"x\" Frequency=\"63000\"/>" +
                "<TuningInfo ChannelNumber=\"4\"/><TuningInfo ChannelNumber=\"5\" Frequency=\"-1\"/></Market>" +
                "<Market><TuningInfo Frequency=\"79000\"/></Market></Frequencies>";

            List<WndScan.Market> markets = WndScan.ReadFrequenciesFile(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            // Both markets stay even though the second keeps no entry; its display name reports
            // the missing name and a count of 0.
            Assert.Equal(2, markets.Count);
            Assert.Equal(57000u, markets[0].TuningInfos.Single().Frequency);
            Assert.Equal("Unknown (Name attribute not defined) (0 frequencies)", markets[1].DisplayName);
        }

        [Fact]
        public void EmbeddedFrequenciesFileLoads()
        {
            using (WndScan dlg = new WndScan(WndScan.eDialogType.SelectChannel))
            {
                // 57000 is shown as 57.000MHz, so the display divides the frequency by 1000 and
                // keeps three decimals.
                List<WndScan.Market> markets = WndScan.ReadFrequenciesFile(dlg.GetEmbeddedFile("AtscFrequencies.xml"));

                Assert.Equal(2, markets.Count);
                Assert.Equal(68, markets[0].TuningInfos.Count);
                Assert.Equal("2 (57.000MHz)", markets[0].TuningInfos[0].DisplayName);
            }
        }

        [Fact]
        public void OptionsMergeDefaultsAndRewriteTheFileInPlace()
        {
            string file = NewSettingsFile();
            // The file gets a Settings section with only StopAcquisitionOnIdleDelay and is saved
            // as UTF-16 with a byte order mark, so the test also checks that SetOptions keeps that
            // encoding.
            string original = File.ReadAllText(file).Replace("</Config>",
                "  <Settings>\r\n    <StopAcquisitionOnIdleDelay>60</StopAcquisitionOnIdleDelay>\r\n  </Settings>\r\n</Config>");
            File.WriteAllText(file, original, Encoding.Unicode);

            Config.Options options = Config.GetOptions(file);
            // The value in the file wins; the options missing from it come back as defaults.
            Assert.Equal(60, options.StopAcquisitionOnIdleDelay);
            Assert.Equal(Config.eProcessPriority.ProcessPriorityAboveNormal, options.ProcessPriority);
            Assert.False(options.BdaPassthroughChannel);

            options.StopAcquisitionOnIdleDelay = 120;
            options.BdaPassthroughChannel = true;
            Config.SetOptions(file, options);

            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
            string text = Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2);
            Assert.Contains("<StopAcquisitionOnIdleDelay>120</StopAcquisitionOnIdleDelay>", text);
            // The text between <Settings> and </Settings>, where the pass-through option and its
            // description are expected.
            string settings = text.Substring(text.IndexOf("<Settings>"), text.IndexOf("</Settings>") - text.IndexOf("<Settings>"));
            Assert.Contains("Set to true if the BDA adapter has a single channel to receive all channels.", settings);
            Assert.Contains("<BdaPassthroughChannel>true</BdaPassthroughChannel>", settings);
            // Not every option is written: no LogVerbose element appears anywhere in the file.
            Assert.DoesNotContain("<LogVerbose>", text);
            Assert.Equal(120, Config.GetOptions(file).StopAcquisitionOnIdleDelay);
        }

        [Fact]
        public void ChannelListRoundTripKeepsTheTuningInfo()
        {
            string file = NewSettingsFile();
            Config.BridgeChannel channel = new Config.BridgeChannel();
            channel.Type = Config.eBridgeChannelType.BridgeChannelTypeScanned;
            channel.MediaCenterName = "WKST & Co";
            channel.SetTopBoxChannelNumber = 7;
            channel.SetTopBoxChannelSubNumber = 2;
            // The test reads the frequency and audio PID back out of this string through
            // CreateScannedChannelFromConfig.
            channel.TuningInfo = "7|177000|23|68|65|65|64";

            Assert.True(Config.WriteChannelList(file, new List<Config.BridgeChannel> { channel }));

            Config.BridgeChannel read = Config.GetChannelList(file).Single();
            Assert.Equal(Config.eBridgeChannelType.BridgeChannelTypeScanned, read.Type);
            WndScan.ScannedChannel scanned = WndScan.CreateScannedChannelFromConfig(read.MediaCenterName,
                (uint)read.SetTopBoxChannelNumber, (uint)read.SetTopBoxChannelSubNumber, read.TuningInfo);
            // The display name is number.subnumber followed by the name, and the ampersand
            // survives the round trip.
            Assert.Equal("7.2 WKST & Co", scanned.DisplayName);
            Assert.Equal(177000u, scanned.Frequency);
            Assert.Equal(68u, scanned.AudioPid);
            Assert.Equal(Config.eModulationType.ModulationType8VSB, scanned.ModulationType.Type);

            // An empty list writes and reads back as an empty list, not null.
            Assert.True(Config.WriteChannelList(file, new List<Config.BridgeChannel>()));
            Assert.Empty(Config.GetChannelList(file));
        }

        [Fact]
        public void ChannelListKeepsATuningInfoWithMarkupCharacters()
        {
            string file = NewSettingsFile();
            Config.BridgeChannel channel = new Config.BridgeChannel();
            channel.TuningInfo = "<a href=\"x\">&amp;";

            Assert.True(Config.WriteChannelList(file, new List<Config.BridgeChannel> { channel }));

            // Markup characters in the tuning info come back unchanged, so Config's writing and
            // reading keep the string verbatim.
            Assert.Equal("<a href=\"x\">&amp;", Config.GetChannelList(file).Single().TuningInfo);
        }

        /// <summary>
        /// Static, so DoCallBack can run it in another AppDomain; the path and the result cross
        /// through SetData and GetData.
        /// </summary>
        private static void ReadOptionsFirst()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData("delay", Config.GetOptions((string)domain.GetData("file")).StopAcquisitionOnIdleDelay);
        }

        [Fact]
        public void OptionsOfASettingsFileThatDoesNotParseAreTheDefaults()
        {
            string file = Path.Combine(m_dir, "settings.xml");
            File.WriteAllText(file, "<Config><Settings>");
            // A domain of its own, in which nothing of Config has run before.
            AppDomain domain = AppDomain.CreateDomain("options", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("file", file);
                domain.DoCallBack(ReadOptionsFirst);
                // A settings file that doesn't parse must still give 300 for the delay.
                Assert.Equal(300, domain.GetData("delay"));
            }
            finally
            {
                // Unloaded in finally, so a failed assertion doesn't leave the domain behind.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ActivationStateWithoutLicenceDataIsMissing()
        {
            // The fresh folder holds no license.xml; the expected state is MissingLicenseData.
            Activation activation = new Activation(Path.Combine(m_dir, "license.xml"), "atscqam", "");
            string licenseId;
            DateTime expiration;
            Activation.eLicenseType type;

            Assert.Equal(Activation.eActivationState.MissingLicenseData, activation.GetActivationState(out licenseId, out expiration, out type));
        }
    }
}
