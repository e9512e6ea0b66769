namespace ConfigTool
{
    partial class WndScan
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LblMarket = new System.Windows.Forms.Label();
            this.CbMarket = new System.Windows.Forms.ComboBox();
            this.LvChannels = new System.Windows.Forms.ListView();
            this.LvChannelsColChannelPhysicalNumber = new System.Windows.Forms.ColumnHeader();
            this.LvChannelsColChannelVirtualNumber = new System.Windows.Forms.ColumnHeader();
            this.LvChannelsColChannelName = new System.Windows.Forms.ColumnHeader();
            this.LvChannelsColModulationType = new System.Windows.Forms.ColumnHeader();
            this.PnlChannels = new System.Windows.Forms.Panel();
            this.TbChannels = new System.Windows.Forms.ToolStrip();
            this.BtnAdd = new System.Windows.Forms.ToolStripButton();
            this.BtnDelete = new System.Windows.Forms.ToolStripButton();
            this.LblSignalType = new System.Windows.Forms.Label();
            this.CbSignalType = new System.Windows.Forms.ComboBox();
            this.GbScanParameters = new System.Windows.Forms.GroupBox();
            this.BtnScan = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.CbSingleChannel = new System.Windows.Forms.ComboBox();
            this.PnlSingleChannel = new System.Windows.Forms.Panel();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.BtnOk = new System.Windows.Forms.Button();
            this.PnlChannels.SuspendLayout();
            this.TbChannels.SuspendLayout();
            this.GbScanParameters.SuspendLayout();
            this.PnlSingleChannel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LblMarket
            // 
            this.LblMarket.AutoSize = true;
            this.LblMarket.Location = new System.Drawing.Point(20, 25);
            this.LblMarket.Name = "LblMarket";
            this.LblMarket.Size = new System.Drawing.Size(65, 13);
            this.LblMarket.TabIndex = 10;
            this.LblMarket.Text = "Frequencies";
            // 
            // CbMarket
            // 
            this.CbMarket.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CbMarket.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbMarket.FormattingEnabled = true;
            this.CbMarket.Location = new System.Drawing.Point(95, 22);
            this.CbMarket.Name = "CbMarket";
            this.CbMarket.Size = new System.Drawing.Size(381, 21);
            this.CbMarket.TabIndex = 11;
            // 
            // LvChannels
            // 
            this.LvChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.LvChannelsColChannelPhysicalNumber,
            this.LvChannelsColChannelVirtualNumber,
            this.LvChannelsColChannelName,
            this.LvChannelsColModulationType});
            this.LvChannels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LvChannels.FullRowSelect = true;
            this.LvChannels.Location = new System.Drawing.Point(0, 25);
            this.LvChannels.Name = "LvChannels";
            this.LvChannels.Size = new System.Drawing.Size(479, 234);
            this.LvChannels.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.LvChannels.TabIndex = 12;
            this.LvChannels.UseCompatibleStateImageBehavior = false;
            this.LvChannels.View = System.Windows.Forms.View.Details;
            // 
            // LvChannelsColChannelPhysicalNumber
            // 
            this.LvChannelsColChannelPhysicalNumber.Text = "Physical Number";
            this.LvChannelsColChannelPhysicalNumber.Width = 95;
            // 
            // LvChannelsColChannelVirtualNumber
            // 
            this.LvChannelsColChannelVirtualNumber.Text = "Virtual Number";
            this.LvChannelsColChannelVirtualNumber.Width = 89;
            // 
            // LvChannelsColChannelName
            // 
            this.LvChannelsColChannelName.Text = "Name";
            this.LvChannelsColChannelName.Width = 207;
            // 
            // LvChannelsColModulationType
            // 
            this.LvChannelsColModulationType.Text = "Modulation";
            this.LvChannelsColModulationType.Width = 82;
            // 
            // PnlChannels
            // 
            this.PnlChannels.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.PnlChannels.Controls.Add(this.LvChannels);
            this.PnlChannels.Controls.Add(this.TbChannels);
            this.PnlChannels.Location = new System.Drawing.Point(19, 183);
            this.PnlChannels.Name = "PnlChannels";
            this.PnlChannels.Size = new System.Drawing.Size(479, 259);
            this.PnlChannels.TabIndex = 14;
            // 
            // TbChannels
            // 
            this.TbChannels.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TbChannels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnAdd,
            this.BtnDelete});
            this.TbChannels.Location = new System.Drawing.Point(0, 0);
            this.TbChannels.Name = "TbChannels";
            this.TbChannels.Size = new System.Drawing.Size(479, 25);
            this.TbChannels.TabIndex = 0;
            this.TbChannels.Text = "TbChannels";
            // 
            // BtnAdd
            // 
            this.BtnAdd.Image = global::ConfigTool.Properties.Resources.AddChannel;
            this.BtnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.Size = new System.Drawing.Size(49, 22);
            this.BtnAdd.Text = "Add";
            this.BtnAdd.Click += new System.EventHandler(this.OnBtnScan);
            // 
            // BtnDelete
            // 
            this.BtnDelete.Image = global::ConfigTool.Properties.Resources.DeleteChannel;
            this.BtnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnDelete.Name = "BtnDelete";
            this.BtnDelete.Size = new System.Drawing.Size(60, 22);
            this.BtnDelete.Text = "Delete";
            this.BtnDelete.Click += new System.EventHandler(this.OnBtnDelete);
            // 
            // LblSignalType
            // 
            this.LblSignalType.AutoSize = true;
            this.LblSignalType.Location = new System.Drawing.Point(20, 52);
            this.LblSignalType.Name = "LblSignalType";
            this.LblSignalType.Size = new System.Drawing.Size(36, 13);
            this.LblSignalType.TabIndex = 10;
            this.LblSignalType.Text = "Signal";
            // 
            // CbSignalType
            // 
            this.CbSignalType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbSignalType.FormattingEnabled = true;
            this.CbSignalType.Location = new System.Drawing.Point(95, 50);
            this.CbSignalType.Name = "CbSignalType";
            this.CbSignalType.Size = new System.Drawing.Size(106, 21);
            this.CbSignalType.TabIndex = 11;
            // 
            // GbScanParameters
            // 
            this.GbScanParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GbScanParameters.Controls.Add(this.LblMarket);
            this.GbScanParameters.Controls.Add(this.LblSignalType);
            this.GbScanParameters.Controls.Add(this.CbMarket);
            this.GbScanParameters.Controls.Add(this.CbSignalType);
            this.GbScanParameters.Location = new System.Drawing.Point(12, 12);
            this.GbScanParameters.Name = "GbScanParameters";
            this.GbScanParameters.Size = new System.Drawing.Size(486, 84);
            this.GbScanParameters.TabIndex = 16;
            this.GbScanParameters.TabStop = false;
            this.GbScanParameters.Text = "Scan parameters";
            // 
            // BtnScan
            // 
            this.BtnScan.Location = new System.Drawing.Point(16, 103);
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.Size = new System.Drawing.Size(115, 23);
            this.BtnScan.TabIndex = 17;
            this.BtnScan.Text = "Detect channels...";
            this.BtnScan.UseVisualStyleBackColor = true;
            this.BtnScan.Click += new System.EventHandler(this.OnBtnScan);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "Channel";
            // 
            // CbSingleChannel
            // 
            this.CbSingleChannel.DisplayMember = "DisplayName";
            this.CbSingleChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbSingleChannel.FormattingEnabled = true;
            this.CbSingleChannel.Location = new System.Drawing.Point(58, 9);
            this.CbSingleChannel.Name = "CbSingleChannel";
            this.CbSingleChannel.Size = new System.Drawing.Size(411, 21);
            this.CbSingleChannel.Sorted = true;
            this.CbSingleChannel.TabIndex = 11;
            // 
            // PnlSingleChannel
            // 
            this.PnlSingleChannel.Controls.Add(this.label1);
            this.PnlSingleChannel.Controls.Add(this.CbSingleChannel);
            this.PnlSingleChannel.Location = new System.Drawing.Point(19, 132);
            this.PnlSingleChannel.Name = "PnlSingleChannel";
            this.PnlSingleChannel.Size = new System.Drawing.Size(480, 45);
            this.PnlSingleChannel.TabIndex = 19;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(423, 451);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(75, 23);
            this.BtnCancel.TabIndex = 21;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            // 
            // BtnOk
            // 
            this.BtnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnOk.Location = new System.Drawing.Point(342, 451);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(75, 23);
            this.BtnOk.TabIndex = 20;
            this.BtnOk.Text = "Ok";
            this.BtnOk.UseVisualStyleBackColor = true;
            // 
            // WndScan
            // 
            this.AcceptButton = this.BtnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(511, 486);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.BtnOk);
            this.Controls.Add(this.PnlSingleChannel);
            this.Controls.Add(this.BtnScan);
            this.Controls.Add(this.GbScanParameters);
            this.Controls.Add(this.PnlChannels);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WndScan";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ATSC/QAM Channels";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Shown += new System.EventHandler(this.OnShown);
            this.PnlChannels.ResumeLayout(false);
            this.PnlChannels.PerformLayout();
            this.TbChannels.ResumeLayout(false);
            this.TbChannels.PerformLayout();
            this.GbScanParameters.ResumeLayout(false);
            this.GbScanParameters.PerformLayout();
            this.PnlSingleChannel.ResumeLayout(false);
            this.PnlSingleChannel.PerformLayout();
            this.ResumeLayout(false);

        }

        private void InitCommandManager()
        {
            m_commandManager = new CommandManager();
            m_commandManager.AddCommand("BtnDelete", this, new System.ComponentModel.Component[] { this.BtnDelete }, CommandManager.CallbackType.OnUpdate);
            m_commandManager.AddCommand("BtnOk", this, new System.ComponentModel.Component[] { this.BtnOk }, CommandManager.CallbackType.OnUpdate);
        }

        public void OnUpdateBtnDelete(Command cmd)
        {
            cmd.Enabled = LvChannels.SelectedItems.Count > 0;
        }

        public void OnUpdateBtnOk(Command cmd)
        {
            cmd.Enabled = m_dialogType == eDialogType.SelectChannel && CbSingleChannel.SelectedItem != null ||
                          m_dialogType == eDialogType.ShowChannelList;
        }
        #endregion

        private System.Windows.Forms.Label LblMarket;
        private System.Windows.Forms.ComboBox CbMarket;
        private System.Windows.Forms.ListView LvChannels;
        private System.Windows.Forms.ColumnHeader LvChannelsColChannelPhysicalNumber;
        private System.Windows.Forms.ColumnHeader LvChannelsColChannelName;
        private System.Windows.Forms.ColumnHeader LvChannelsColChannelVirtualNumber;
        private System.Windows.Forms.Panel PnlChannels;
        private System.Windows.Forms.ToolStrip TbChannels;
        private System.Windows.Forms.Label LblSignalType;
        private System.Windows.Forms.ComboBox CbSignalType;
        private System.Windows.Forms.ColumnHeader LvChannelsColModulationType;
        private System.Windows.Forms.ToolStripButton BtnDelete;
        private System.Windows.Forms.GroupBox GbScanParameters;
        private System.Windows.Forms.Button BtnScan;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox CbSingleChannel;
        private System.Windows.Forms.Panel PnlSingleChannel;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Button BtnOk;
        private System.Windows.Forms.ToolStripButton BtnAdd;
    }
}
