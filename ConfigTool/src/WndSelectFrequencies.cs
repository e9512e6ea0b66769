/*
 * Lists TuningInfo objects in a checked list that shows their DisplayName. Callers fill it with
 * AddTuningInfo, may adjust checks by frequency, and after OK read the checked items back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConfigTool
{
    /// <summary>
    /// Dialog that lists frequencies to scan, each with a check box. The checked ones are read
    /// after the dialog returns OK.
    /// </summary>
    public class WndSelectFrequencies : Form
    {
        private System.Windows.Forms.CheckedListBox LbFrequencies;
        private System.Windows.Forms.Button BtnOk;
        private System.Windows.Forms.Button BtnCancel;

        public WndSelectFrequencies()
        {
            InitializeComponent();
        }

        public void AddTuningInfo(WndScan.TuningInfo tuningInfo, bool check)
        {
            // The object itself is stored, so GetCheckedTuningInfo returns the same instances that
            // were added.
            LbFrequencies.Items.Add(tuningInfo, check);
        }

        public void SetTuningInfoCheck(UInt32 frequency, bool check)
        {
            // Every item with that frequency is set, not just the first; a frequency not in the
            // list changes nothing.
            for (int i = 0; i < LbFrequencies.Items.Count; i++)
            {
                if (((WndScan.TuningInfo)LbFrequencies.Items[i]).Frequency == frequency)
                {
                    LbFrequencies.SetItemChecked(i, check);
                }
            }
        }

        /// <summary>
        /// The checked frequencies, in list order.
        /// </summary>
        public List<WndScan.TuningInfo> GetCheckedTuningInfo()
        {
            // Empty when nothing is checked.
            List<WndScan.TuningInfo> tuningInfos = new List<WndScan.TuningInfo>();
            for (int i = 0; i < LbFrequencies.Items.Count; i++)
            {
                if (LbFrequencies.GetItemChecked(i))
                {
                    tuningInfos.Add((WndScan.TuningInfo)LbFrequencies.Items[i]);
                }
            }
            return tuningInfos;
        }

        private void InitializeComponent()
        {
            LbFrequencies = new System.Windows.Forms.CheckedListBox();
            BtnOk = new System.Windows.Forms.Button();
            BtnCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // LbFrequencies
            // 
            LbFrequencies.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            LbFrequencies.CheckOnClick = true;
            LbFrequencies.DisplayMember = "DisplayName";
            LbFrequencies.FormattingEnabled = true;
            LbFrequencies.Location = new System.Drawing.Point(12, 12);
            LbFrequencies.Name = "LbFrequencies";
            LbFrequencies.Size = new System.Drawing.Size(226, 304);
            LbFrequencies.TabIndex = 0;
            // 
            // BtnOk
            // 
            BtnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            BtnOk.Location = new System.Drawing.Point(82, 327);
            BtnOk.Name = "BtnOk";
            BtnOk.Size = new System.Drawing.Size(75, 23);
            BtnOk.TabIndex = 1;
            BtnOk.Text = "Ok";
            BtnOk.UseVisualStyleBackColor = true;
            // 
            // BtnCancel
            // 
            BtnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            BtnCancel.Location = new System.Drawing.Point(163, 327);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new System.Drawing.Size(75, 23);
            BtnCancel.TabIndex = 2;
            BtnCancel.Text = "Cancel";
            BtnCancel.UseVisualStyleBackColor = true;
            // 
            // WndSelectFrequencies
            // 
            AcceptButton = BtnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = BtnCancel;
            ClientSize = new System.Drawing.Size(250, 362);
            Controls.Add(BtnCancel);
            Controls.Add(BtnOk);
            Controls.Add(LbFrequencies);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WndSelectFrequencies";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Frequencies to scan";
            ResumeLayout(false);
        }
    }
}
