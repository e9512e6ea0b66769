/*
 * Runs a callback on a background thread behind a modal window with no close box, so the window
 * goes away only when the callback returns. The ShowDialog overload stores the message, callback
 * and parameter before opening the window. The Shown handler then starts the worker, which reaches
 * the UI only through BeginInvoke.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ConfigTool
{
    /// <summary>
    /// Modal window that shows a message while a callback runs on a worker thread, and closes
    /// itself when the callback returns. Cancel only raises a request that the callback polls with
    /// IsCancelRequested.
    /// </summary>
    public class WndWait : Form
    {
        public delegate void WorkCallback(WndWait wnd, object param);

        private System.Windows.Forms.Label LblMessage;
        private System.Windows.Forms.Button BtnCancel;

        private WorkCallback m_callback;
        private object m_param;
        /// <summary>
        /// Volatile because the UI thread writes it and the worker reads it.
        /// </summary>
        private volatile bool m_cancelRequested = false;

        public WndWait()
        {
            InitializeComponent();
        }

        public DialogResult ShowDialog(string message, bool cancelable, WorkCallback callback, object param)
        {
            LblMessage.Text = message;
            BtnCancel.Visible = cancelable;
            m_callback = callback;
            m_param = param;
            return ShowDialog();
        }

        /// <summary>
        /// Called from the worker thread.
        /// </summary>
        public void SetMessage(string message)
        {
            // Queued to the UI thread, since only that thread may touch the label; the call
            // returns without waiting.
            BeginInvoke((MethodInvoker)delegate()
            {
                LblMessage.Text = message;
            });
        }

        public bool IsCancelRequested()
        {
            return m_cancelRequested;
        }

        private void OnShown(object sender, EventArgs e)
        {
            Thread worker = new Thread(delegate()
            {
                try
                {
                    m_callback(this, m_param);
                }
                finally
                {
                    BeginInvoke((MethodInvoker)delegate()
                    {
                        Close();
                    });
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        private void OnBtnCancel(object sender, EventArgs e)
        {
            m_cancelRequested = true;
            // Disabled after one click; the window stays open until the callback sees the request
            // and returns.
            BtnCancel.Enabled = false;
        }

        private void InitializeComponent()
        {
            LblMessage = new System.Windows.Forms.Label();
            BtnCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // LblMessage
            // 
            LblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            LblMessage.Location = new System.Drawing.Point(12, 15);
            LblMessage.Name = "LblMessage";
            LblMessage.Size = new System.Drawing.Size(376, 32);
            LblMessage.TabIndex = 0;
            // 
            // BtnCancel
            // 
            BtnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnCancel.Location = new System.Drawing.Point(313, 55);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new System.Drawing.Size(75, 23);
            BtnCancel.TabIndex = 1;
            BtnCancel.Text = "Cancel";
            BtnCancel.UseVisualStyleBackColor = true;
            BtnCancel.Click += new System.EventHandler(OnBtnCancel);
            // 
            // WndWait
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(400, 90);
            ControlBox = false;
            Controls.Add(BtnCancel);
            Controls.Add(LblMessage);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "WndWait";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Please wait";
            Shown += new System.EventHandler(OnShown);
            ResumeLayout(false);
        }
    }
}
