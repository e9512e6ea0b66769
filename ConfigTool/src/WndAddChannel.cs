/*
 * Form for entering a user channel's call sign, guide number and set-top-box number, with Ok
 * returning DialogResult.OK and Cancel returning DialogResult.Cancel. The constructor builds the
 * controls and then registers BtnOk with a CommandManager under the OnUpdate callback type.
 * OnUpdateBtnOk checks the three text boxes, parses both numbers into the public int fields and
 * sets the command's Enabled flag, so those fields hold the parsed values from its latest run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ConfigTool
{
    public class WndAddChannel : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label LblName;
        private System.Windows.Forms.Label LblSetTopBoxNumber;
        private System.Windows.Forms.Label LblNumber;
        private System.Windows.Forms.Button BtnOk;
        private System.Windows.Forms.Button BtnCancel;
        public System.Windows.Forms.TextBox EbNumber;
        public System.Windows.Forms.TextBox EbCallSign;
        public System.Windows.Forms.TextBox EbSetTopBoxNumber;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            LblName = new System.Windows.Forms.Label();
            EbCallSign = new System.Windows.Forms.TextBox();
            LblSetTopBoxNumber = new System.Windows.Forms.Label();
            EbSetTopBoxNumber = new System.Windows.Forms.TextBox();
            LblNumber = new System.Windows.Forms.Label();
            EbNumber = new System.Windows.Forms.TextBox();
            BtnOk = new System.Windows.Forms.Button();
            BtnCancel = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // LblName
            // 
            LblName.AutoSize = true;
            LblName.Location = new System.Drawing.Point(10, 22);
            LblName.Name = "LblName";
            LblName.Size = new System.Drawing.Size(46, 13);
            LblName.TabIndex = 0;
            LblName.Text = "Call sign";
            // 
            // EbCallSign
            // 
            EbCallSign.Location = new System.Drawing.Point(117, 19);
            EbCallSign.Name = "EbCallSign";
            EbCallSign.Size = new System.Drawing.Size(202, 20);
            EbCallSign.TabIndex = 1;
            // 
            // LblSetTopBoxNumber
            // 
            LblSetTopBoxNumber.AutoSize = true;
            LblSetTopBoxNumber.Location = new System.Drawing.Point(10, 74);
            LblSetTopBoxNumber.Name = "LblSetTopBoxNumber";
            LblSetTopBoxNumber.Size = new System.Drawing.Size(99, 13);
            LblSetTopBoxNumber.TabIndex = 4;
            LblSetTopBoxNumber.Text = "Set-top-box number";
            // 
            // EbSetTopBoxNumber
            // 
            EbSetTopBoxNumber.Location = new System.Drawing.Point(117, 71);
            EbSetTopBoxNumber.Name = "EbSetTopBoxNumber";
            EbSetTopBoxNumber.Size = new System.Drawing.Size(57, 20);
            EbSetTopBoxNumber.TabIndex = 5;
            // 
            // LblNumber
            // 
            LblNumber.AutoSize = true;
            LblNumber.Location = new System.Drawing.Point(10, 48);
            LblNumber.Name = "LblNumber";
            LblNumber.Size = new System.Drawing.Size(73, 13);
            LblNumber.TabIndex = 2;
            LblNumber.Text = "Guide number";
            // 
            // EbNumber
            // 
            EbNumber.Location = new System.Drawing.Point(117, 45);
            EbNumber.Name = "EbNumber";
            EbNumber.Size = new System.Drawing.Size(57, 20);
            EbNumber.TabIndex = 3;
            // 
            // BtnOk
            // 
            BtnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            BtnOk.Location = new System.Drawing.Point(163, 112);
            BtnOk.Name = "BtnOk";
            BtnOk.Size = new System.Drawing.Size(75, 23);
            BtnOk.TabIndex = 6;
            BtnOk.Text = "Ok";
            BtnOk.UseVisualStyleBackColor = true;
            // 
            // BtnCancel
            // 
            BtnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            BtnCancel.Location = new System.Drawing.Point(244, 112);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new System.Drawing.Size(75, 23);
            BtnCancel.TabIndex = 7;
            BtnCancel.Text = "Cancel";
            BtnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(180, 48);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(61, 13);
            label1.TabIndex = 8;
            label1.Text = "Ex: 5 or 5.1";
            // 
            // WndAddChannel
            // 
            AcceptButton = BtnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = BtnCancel;
            ClientSize = new System.Drawing.Size(331, 147);
            ControlBox = false;
            Controls.Add(label1);
            Controls.Add(BtnCancel);
            Controls.Add(BtnOk);
            Controls.Add(EbNumber);
            Controls.Add(EbSetTopBoxNumber);
            Controls.Add(LblNumber);
            Controls.Add(LblSetTopBoxNumber);
            Controls.Add(EbCallSign);
            Controls.Add(LblName);
            Name = "WndAddChannel";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Add user channel";
            ResumeLayout(false);
            PerformLayout();

        }

        #region CommandManager

        private void InitCommandManager()
        {
            this.m_commandManager = new CommandManager();

            // Registers BtnOk under the name "BtnOk", matching the handler name OnUpdateBtnOk,
            // with this form as the owner.
            m_commandManager.AddCommand("BtnOk", this, new Component[] { this.BtnOk }, CommandManager.CallbackType.OnUpdate);
        }

        private CommandManager m_commandManager;

        #endregion

        /// <summary>
        /// OnUpdateBtnOk writes these fields as a side effect of validation; a sub number is 0 when
        /// its text has no dot.
        /// </summary>
        public int ChannelNumber;
        public int ChannelSubNumber;
        public int SetTopBoxNumber;
        public int SetTopBoxSubNumber;

        public void OnUpdateBtnOk(Command cmd)
        {
            int pos;
            bool result = true;

            // Reset first, because the branches without a dot never assign the sub numbers, which
            // would otherwise keep values from an earlier pass.
            ChannelSubNumber = 0;
            SetTopBoxSubNumber = 0;

            if (EbCallSign.Text.Length == 0)
                result = false;
            else if (EbNumber.Text.Length == 0)
                result = false;
            else
            {
                // For "5.1", pos is 1, so "5" goes to ChannelNumber and "1" to ChannelSubNumber;
                // "5." or ".1" leaves an empty side that TryParse rejects.
                pos = EbNumber.Text.IndexOf('.');
                if (pos >= 0)
                {
                    result = int.TryParse(EbNumber.Text.Substring(0, pos), out this.ChannelNumber);
                    if (result)
                        result = int.TryParse(EbNumber.Text.Substring(pos + 1, EbNumber.Text.Length - pos - 1), out this.ChannelSubNumber);
                }
                else
                    result = int.TryParse(EbNumber.Text, out this.ChannelNumber);

                if (result)
                {
                    // The set-top-box number is required, and it is only checked once the call
                    // sign and guide number have passed.
                    if (EbSetTopBoxNumber.Text.Length == 0)
                        result = false;
                    else
                    {
                        pos = EbSetTopBoxNumber.Text.IndexOf('.');
                        if (pos >= 0)
                        {
                            result = int.TryParse(EbSetTopBoxNumber.Text.Substring(0, pos), out this.SetTopBoxNumber);
                            if (result)
                                result = int.TryParse(EbSetTopBoxNumber.Text.Substring(pos + 1, EbSetTopBoxNumber.Text.Length - pos - 1), out this.SetTopBoxSubNumber);
                        }
                        else
                            result = int.TryParse(EbSetTopBoxNumber.Text, out this.SetTopBoxNumber);
                    }
                }
            }
      
            // False whenever any field is empty or fails to parse.
            cmd.Enabled = result;
        }
        
        public WndAddChannel()
        {
            // Must come first, because InitCommandManager passes BtnOk, which only exists after
            // this call.
            InitializeComponent();
            InitCommandManager();
        }
    }
}
