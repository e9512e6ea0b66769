/*
 * Main window of the configuration tool, with four buttons that each open one dialog. The channel
 * and option handlers read the settings file through Config, let the user edit in a dialog, and
 * write the result back only when the dialog returns OK. ReportIfNotSaved shows an error whenever
 * Config reports that the write failed. The activation button instead works on the licence file in
 * the data folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConfigTool
{
    /// <summary>
    /// Main window: one button for each configuration dialog, all working on the source's
    /// settings file.
    /// </summary>
    public class WndMain : Form
    {
        /// <summary>
        /// Made for this tool in place of the product's public key, which these files don't hold;
        /// its private half was never kept, so no licence data validates against it.
        /// </summary>
        const string LICENSE_PUBLIC_KEY =
            "-----BEGIN PUBLIC KEY-----\n" +
            "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCy2f4q9lAZgDC4hyB2BlPEOPAV\n" +
            "GPeQHOiAt0vZphh8+vpRvDPK6b2FoRCR9FANk+aFyj0Vl/ieNEoSuGmY8rzutq6q\n" +
            "JlLwxtE4+5QxjYZscekAcneLWjoWhTXC30URMsh4WTiRyfRtlmhc+nIBZ4k0N5m8\n" +
            "1y/nCJSwmp7Ap1UuQQIDAQAB\n" +
            "-----END PUBLIC KEY-----";
        const string LICENSE_FILE_NAME = "license.xml";

        private System.Windows.Forms.Button BtnChannels;
        private System.Windows.Forms.Button BtnPassthroughChannel;
        private System.Windows.Forms.Button BtnAddChannel;
        private System.Windows.Forms.Button BtnActivation;

        private string m_settingsFile;

        public WndMain(string settingsFile)
        {
            m_settingsFile = settingsFile;
            InitializeComponent();
            Text = BridgeConfig.Configuration.GetProductName();
        }

        /// <summary>
        /// Config may give null instead of a list; an empty list lets the handlers add channels and
        /// save without checking.
        /// </summary>
        private List<Config.BridgeChannel> GetChannelList()
        {
            List<Config.BridgeChannel> channels = Config.GetChannelList(m_settingsFile);
            return channels != null ? channels : new List<Config.BridgeChannel>();
        }

        private void ReportIfNotSaved(bool saved)
        {
            if (!saved)
                MessageBox.Show(this, "Unable to save " + m_settingsFile, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void OnBtnChannels(object sender, EventArgs e)
        {
            List<Config.BridgeChannel> channels = GetChannelList();
            using (WndScan dlg = new WndScan(WndScan.eDialogType.ShowChannelList))
            {
                foreach (Config.BridgeChannel channel in channels)
                {
                    // Only scanned channels go into the dialog; user channels are neither shown
                    // nor changed.
                    if (channel.Type != Config.eBridgeChannelType.BridgeChannelTypeScanned)
                        continue;
                    WndScan.ScannedChannel scannedChannel = WndScan.CreateScannedChannelFromConfig(channel.MediaCenterName,
                        (UInt32)channel.SetTopBoxChannelNumber, (UInt32)channel.SetTopBoxChannelSubNumber, channel.TuningInfo);
                    // A stored scanned channel for which CreateScannedChannelFromConfig gives null
                    // is not listed. Since every scanned channel is removed below, it is not
                    // written back after OK.
                    if (scannedChannel != null)
                        dlg.AddScannedChannel(scannedChannel);
                }

                // On Cancel the method returns before anything is written, leaving the file as it
                // was.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                // The scanned channels are replaced by the dialog's list; other channels stay.
                channels.RemoveAll(delegate(Config.BridgeChannel channel)
                {
                    return channel.Type == Config.eBridgeChannelType.BridgeChannelTypeScanned;
                });
                // Non-scanned channels keep their order and the dialog's channels follow: for
                // stored [user A, scanned B, user C] and a dialog list [X, Y], the saved list is
                // [A, C, X, Y].
                foreach (WndScan.ScannedChannel scannedChannel in dlg.GetScannedChannels())
                {
                    Config.BridgeChannel channel = new Config.BridgeChannel();
                    channel.Type = Config.eBridgeChannelType.BridgeChannelTypeScanned;
                    channel.MediaCenterName = scannedChannel.Name;
                    channel.SetTopBoxChannelNumber = (int)scannedChannel.VirtualNumber;
                    channel.SetTopBoxChannelSubNumber = (int)scannedChannel.VirtualSubNumber;
                    channel.TuningInfo = scannedChannel.TuningInfo;
                    channels.Add(channel);
                }
            }
            ReportIfNotSaved(Config.WriteChannelList(m_settingsFile, channels));
        }

        private void OnBtnPassthroughChannel(object sender, EventArgs e)
        {
            using (WndScan dlg = new WndScan(WndScan.eDialogType.SelectChannel))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                // Only the two pass-through fields change; every other option is kept as read from
                // the file.
                Config.Options options = Config.GetOptions(m_settingsFile);
                options.BdaPassthroughTuningInfo = dlg.GetSelectedScannedChannel().TuningInfo;
                options.BdaPassthroughChannel = true;
                ReportIfNotSaved(Config.SetOptions(m_settingsFile, options));
            }
        }

        private void OnBtnAddChannel(object sender, EventArgs e)
        {
            using (WndAddChannel dlg = new WndAddChannel())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                // Read only after OK, and the new user channel is appended last with no tuning
                // info set.
                List<Config.BridgeChannel> channels = GetChannelList();
                Config.BridgeChannel channel = new Config.BridgeChannel();
                channel.Type = Config.eBridgeChannelType.BridgeChannelTypeUser;
                channel.MediaCenterName = dlg.EbCallSign.Text;
                channel.SetTopBoxChannelNumber = dlg.SetTopBoxNumber;
                channel.SetTopBoxChannelSubNumber = dlg.SetTopBoxSubNumber;
                channels.Add(channel);
                ReportIfNotSaved(Config.WriteChannelList(m_settingsFile, channels));
            }
        }

        private void OnBtnActivation(object sender, EventArgs e)
        {
            // The same product id goes to Activation and to the dialog; the dialog's result is not
            // used.
            string productId = BridgeConfig.Configuration.GetLicenseProductId2();
            Activation activation = new Activation(Config.GetDataPath() + LICENSE_FILE_NAME, productId, LICENSE_PUBLIC_KEY);
            using (WndActivation dlg = new WndActivation(BridgeConfig.Configuration.GetProductName(), productId, activation, false))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Lays out the four buttons in one column, 29 pixels apart, with the tab order running top
        /// to bottom, and hooks each Click to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            BtnChannels = new System.Windows.Forms.Button();
            BtnPassthroughChannel = new System.Windows.Forms.Button();
            BtnAddChannel = new System.Windows.Forms.Button();
            BtnActivation = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // BtnChannels
            // 
            BtnChannels.Location = new System.Drawing.Point(12, 12);
            BtnChannels.Name = "BtnChannels";
            BtnChannels.Size = new System.Drawing.Size(200, 23);
            BtnChannels.TabIndex = 0;
            BtnChannels.Text = "Channels...";
            BtnChannels.UseVisualStyleBackColor = true;
            BtnChannels.Click += new System.EventHandler(OnBtnChannels);
            // 
            // BtnPassthroughChannel
            // 
            BtnPassthroughChannel.Location = new System.Drawing.Point(12, 41);
            BtnPassthroughChannel.Name = "BtnPassthroughChannel";
            BtnPassthroughChannel.Size = new System.Drawing.Size(200, 23);
            BtnPassthroughChannel.TabIndex = 1;
            BtnPassthroughChannel.Text = "Pass-through channel...";
            BtnPassthroughChannel.UseVisualStyleBackColor = true;
            BtnPassthroughChannel.Click += new System.EventHandler(OnBtnPassthroughChannel);
            // 
            // BtnAddChannel
            // 
            BtnAddChannel.Location = new System.Drawing.Point(12, 70);
            BtnAddChannel.Name = "BtnAddChannel";
            BtnAddChannel.Size = new System.Drawing.Size(200, 23);
            BtnAddChannel.TabIndex = 2;
            BtnAddChannel.Text = "Add user channel...";
            BtnAddChannel.UseVisualStyleBackColor = true;
            BtnAddChannel.Click += new System.EventHandler(OnBtnAddChannel);
            // 
            // BtnActivation
            // 
            BtnActivation.Location = new System.Drawing.Point(12, 99);
            BtnActivation.Name = "BtnActivation";
            BtnActivation.Size = new System.Drawing.Size(200, 23);
            BtnActivation.TabIndex = 3;
            BtnActivation.Text = "Activation...";
            BtnActivation.UseVisualStyleBackColor = true;
            BtnActivation.Click += new System.EventHandler(OnBtnActivation);
            // 
            // WndMain
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(224, 134);
            Controls.Add(BtnActivation);
            Controls.Add(BtnAddChannel);
            Controls.Add(BtnPassthroughChannel);
            Controls.Add(BtnChannels);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "WndMain";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
