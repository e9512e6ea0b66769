/*
 * A wizard dialog that gets a trial or activation license through the given Activation object and
 * reports the outcome. It shows one of three stacked panels (trial, email entry, result), and
 * m_wizardStep records which one is visible. Next (or Return) moves forward from the current step,
 * and RequestLicense runs Activate inside a WndWait dialog before switching to the result step. On
 * the result step the Next button becomes a Finish button that closes the form with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ConfigTool
{
    internal class WndActivation : Form
    {
        /// <summary>
        /// Supplies Activate and GetActivationState; the form only calls them and never creates it.
        /// </summary>
        Activation m_activation;
        /// <summary>
        /// Chooses the request type: Trial sends an empty license id, Activation sends the typed
        /// email. It starts as Activation when the constructor's activation-only flag is set, or
        /// when the checkbox is ticked on the trial step.
        /// </summary>
        eLicenseType m_licenseType;
        /// <summary>
        /// Read by OnBtnNextClick to decide what Next does; it is only changed by ShowWizardStep.
        /// </summary>
        eWizardStep m_wizardStep = eWizardStep.Trial;
        string m_productId;
        string m_productName;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTrialPanelTitle;
        private System.Windows.Forms.Label lblTrialPanelInstructions;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.CheckBox cbActivate;
        private System.Windows.Forms.Panel pnlTrial;
        private System.Windows.Forms.Panel pnlActivation;
        private System.Windows.Forms.Label lblActivationPanelTitle;
        private System.Windows.Forms.Label lblActivationPanelInstructions;
        private System.Windows.Forms.TextBox ebEmail;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel pnlResult;
        private System.Windows.Forms.Label lblResultPanelTitle;
        private System.Windows.Forms.Label lblActivationResult;

        public WndActivation(string productName, string productId, Activation activation, bool bActivationOnly)
        {
            m_activation = activation;
            m_productName = productName;
            m_productId = productId;

            InitializeComponent();
            // The PRODUCT_NAME token exists only after InitializeComponent has set the designer
            // texts, so the replacements must come after that call.
            this.Text = this.Text.Replace("PRODUCT_NAME", productName);
            lblTrialPanelTitle.Text = lblTrialPanelTitle.Text.Replace("PRODUCT_NAME", productName);
            lblTrialPanelInstructions.Text = lblTrialPanelInstructions.Text.Replace("PRODUCT_NAME", productName);
            lblActivationPanelTitle.Text = lblActivationPanelTitle.Text.Replace("PRODUCT_NAME", productName);
            lblResultPanelTitle.Text = lblResultPanelTitle.Text.Replace("PRODUCT_NAME", productName);

            this.ebEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            m_licenseType = bActivationOnly ? eLicenseType.Activation : eLicenseType.Trial;
        }

        private void ShowWizardStep(eWizardStep step)
        {
            // All three panels sit at the same place, so only visibility decides which step is
            // shown.
            this.pnlTrial.Visible = step == eWizardStep.Trial;
            this.pnlActivation.Visible = step == eWizardStep.Activation;
            this.pnlResult.Visible = step == eWizardStep.Result;

            if (step == eWizardStep.Activation)
                this.ebEmail.Focus();
            else if (step == eWizardStep.Result)
            {
                // Swapping Next into Cancel's slot and giving it DialogResult.OK lets one click
                // close the modal form with OK. As AcceptButton, it also answers Enter.
                this.btnCancel.Visible = false;
                this.btnNext.Text = "Finish";
                this.btnNext.Location = this.btnCancel.Location;
                this.btnNext.DialogResult = DialogResult.OK;
                this.AcceptButton = this.btnNext;
            }

            this.m_wizardStep = step;
        }

        private void OnBtnNextClick(object sender, EventArgs e)
        {
            // The result step has no branch here; there the button closes the form through its
            // DialogResult.
            if (m_wizardStep == eWizardStep.Trial)
            {
                if (this.cbActivate.Checked)
                {
                    m_licenseType = eLicenseType.Activation;
                    this.ShowWizardStep(eWizardStep.Activation);
                }
                else
                    this.RequestLicense();
            }
            else if (m_wizardStep == eWizardStep.Activation)
            {
                // A rough check only: "a@" (length 2) is rejected, while "a@b" passes.
                if (this.ebEmail.Text.Length < 3 || !this.ebEmail.Text.Contains("@"))
                {
                    MessageBox.Show("Invalid email address", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    this.RequestLicense();
            }
        }

        private void RequestLicense()
        {
            string licenseId;

            // Show wait popup during registration
            string message;
            if (m_licenseType == eLicenseType.Activation)
            {
                message = "Getting activation key ...";
                licenseId = this.ebEmail.Text;
            }
            else
            {
                message = "Getting trial key ...";
                licenseId = string.Empty;
            }

            bool bSuccess = false;
            string errorMsg = string.Empty;
            WndWait wnd = new WndWait();
            // Activate runs in the callback. Any exception is turned into errorMsg, so a failure
            // always ends on the result panel and never escapes this method. bSuccess and errorMsg
            // are captured by the lambda and read after ShowDialog returns.
            wnd.ShowDialog(message, false, (w, p) =>
                {
                    try
                    {
                        bSuccess = m_activation.Activate(
                            licenseId,
                            out errorMsg);
                    }
                    catch (Exception e)
                    {
                        errorMsg = e.ToString();
                        bSuccess = false;
                    }
                }, null);

            if (!bSuccess)
            {
                if (m_licenseType == eLicenseType.Activation)
                    this.lblActivationResult.Text = "Unable to get activation key: ";
                else
                    this.lblActivationResult.Text = "Unable to get trial key: ";

                this.lblActivationResult.Text += errorMsg;
            }
            else
            {
                DateTime expiration;
                Activation.eLicenseType type;
                // Only the state is used: the out values, including the overwritten licenseId, are
                // discarded. An expired time trial takes precedence over the success texts.
                Activation.eActivationState state = this.m_activation.GetActivationState(out licenseId, out expiration, out type);
                if (state == Activation.eActivationState.TimeTrialExpired)
                    this.lblActivationResult.Text = "Time trial expired";
                else if (m_licenseType == eLicenseType.Activation)
                    this.lblActivationResult.Text = m_productName + " has been successfully activated. Thanks!";
                else
                    this.lblActivationResult.Text = m_productName + " has been successfully activated for trial usage. Thanks!";
            }

            this.ShowWizardStep(eWizardStep.Result);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // This is shared by the email box and the form. It passes null event args, which
            // OnBtnNextClick ignores.
            if (e.KeyCode == Keys.Return)
                this.OnBtnNextClick(sender, null);
        }

        private void OnShown(object sender, EventArgs e)
        {
            // The first panel is picked here, not in the constructor, so that the focus call for
            // the email step happens once the form is displayed.
            if (m_licenseType == eLicenseType.Activation)
                this.ShowWizardStep(eWizardStep.Activation);
            else
                this.ShowWizardStep(eWizardStep.Trial);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTrialPanelTitle = new System.Windows.Forms.Label();
            this.lblTrialPanelInstructions = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.cbActivate = new System.Windows.Forms.CheckBox();
            this.pnlTrial = new System.Windows.Forms.Panel();
            this.pnlActivation = new System.Windows.Forms.Panel();
            this.ebEmail = new System.Windows.Forms.TextBox();
            this.lblActivationPanelTitle = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblActivationPanelInstructions = new System.Windows.Forms.Label();
            this.pnlResult = new System.Windows.Forms.Panel();
            this.lblResultPanelTitle = new System.Windows.Forms.Label();
            this.lblActivationResult = new System.Windows.Forms.Label();
            this.pnlTrial.SuspendLayout();
            this.pnlActivation.SuspendLayout();
            this.pnlResult.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTrialPanelTitle
            // 
            this.lblTrialPanelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTrialPanelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTrialPanelTitle.Location = new System.Drawing.Point(14, 12);
            this.lblTrialPanelTitle.Name = "lblTrialPanelTitle";
            this.lblTrialPanelTitle.Size = new System.Drawing.Size(555, 23);
            this.lblTrialPanelTitle.TabIndex = 3;
            this.lblTrialPanelTitle.Text = "Welcome to PRODUCT_NAME";
            // 
            // lblTrialPanelInstructions
            // 
            this.lblTrialPanelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTrialPanelInstructions.Location = new System.Drawing.Point(14, 46);
            this.lblTrialPanelInstructions.Name = "lblTrialPanelInstructions";
            this.lblTrialPanelInstructions.Size = new System.Drawing.Size(555, 50);
            this.lblTrialPanelInstructions.TabIndex = 3;
            this.lblTrialPanelInstructions.Text = "PRODUCT_NAME must now create a trial license to run on your computer.\r\n\r\nPress the Next button to connect to the zallenix server and generate a trial license.";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(473, 138);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(373, 138);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(94, 23);
            this.btnNext.TabIndex = 4;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.OnBtnNextClick);
            // 
            // cbActivate
            // 
            this.cbActivate.AutoSize = true;
            this.cbActivate.Location = new System.Drawing.Point(18, 99);
            this.cbActivate.Name = "cbActivate";
            this.cbActivate.Size = new System.Drawing.Size(280, 17);
            this.cbActivate.TabIndex = 5;
            this.cbActivate.Text = "Never mind the trial license, I'm ready to activate now!";
            this.cbActivate.UseVisualStyleBackColor = true;
            // 
            // pnlTrial
            // 
            this.pnlTrial.Controls.Add(this.lblTrialPanelTitle);
            this.pnlTrial.Controls.Add(this.cbActivate);
            this.pnlTrial.Controls.Add(this.lblTrialPanelInstructions);
            this.pnlTrial.Location = new System.Drawing.Point(0, 0);
            this.pnlTrial.Name = "pnlTrial";
            this.pnlTrial.Size = new System.Drawing.Size(578, 134);
            this.pnlTrial.TabIndex = 6;
            // 
            // pnlActivation
            // 
            this.pnlActivation.Controls.Add(this.ebEmail);
            this.pnlActivation.Controls.Add(this.lblActivationPanelTitle);
            this.pnlActivation.Controls.Add(this.label2);
            this.pnlActivation.Controls.Add(this.lblActivationPanelInstructions);
            this.pnlActivation.Location = new System.Drawing.Point(0, 0);
            this.pnlActivation.Name = "pnlActivation";
            this.pnlActivation.Size = new System.Drawing.Size(578, 133);
            this.pnlActivation.TabIndex = 7;
            // 
            // ebEmail
            // 
            this.ebEmail.Location = new System.Drawing.Point(18, 73);
            this.ebEmail.Name = "ebEmail";
            this.ebEmail.Size = new System.Drawing.Size(333, 20);
            this.ebEmail.TabIndex = 4;
            // 
            // lblActivationPanelTitle
            // 
            this.lblActivationPanelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblActivationPanelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblActivationPanelTitle.Location = new System.Drawing.Point(14, 12);
            this.lblActivationPanelTitle.Name = "lblActivationPanelTitle";
            this.lblActivationPanelTitle.Size = new System.Drawing.Size(555, 23);
            this.lblActivationPanelTitle.TabIndex = 0;
            this.lblActivationPanelTitle.Text = "PRODUCT_NAME Activation";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(15, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(555, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Press the Next button to connect to the zallenix server and generate a trial license.";
            // 
            // lblActivationPanelInstructions
            // 
            this.lblActivationPanelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblActivationPanelInstructions.Location = new System.Drawing.Point(14, 46);
            this.lblActivationPanelInstructions.Name = "lblActivationPanelInstructions";
            this.lblActivationPanelInstructions.Size = new System.Drawing.Size(555, 27);
            this.lblActivationPanelInstructions.TabIndex = 3;
            this.lblActivationPanelInstructions.Text = "Enter below the email address used when you bought the software on paypal";
            // 
            // pnlResult
            // 
            this.pnlResult.Controls.Add(this.lblResultPanelTitle);
            this.pnlResult.Controls.Add(this.lblActivationResult);
            this.pnlResult.Location = new System.Drawing.Point(0, 0);
            this.pnlResult.Name = "pnlResult";
            this.pnlResult.Size = new System.Drawing.Size(578, 133);
            this.pnlResult.TabIndex = 7;
            // 
            // lblResultPanelTitle
            // 
            this.lblResultPanelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblResultPanelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblResultPanelTitle.Location = new System.Drawing.Point(14, 12);
            this.lblResultPanelTitle.Name = "lblResultPanelTitle";
            this.lblResultPanelTitle.Size = new System.Drawing.Size(555, 23);
            this.lblResultPanelTitle.TabIndex = 0;
            this.lblResultPanelTitle.Text = "PRODUCT_NAME Activation";
            // 
            // lblActivationResult
            // 
            this.lblActivationResult.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblActivationResult.Location = new System.Drawing.Point(14, 46);
            this.lblActivationResult.Name = "lblActivationResult";
            this.lblActivationResult.Size = new System.Drawing.Size(555, 27);
            this.lblActivationResult.TabIndex = 3;
            this.lblActivationResult.Text = "This string is set by the software...";
            // 
            // WndActivation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(576, 173);
            this.Controls.Add(this.pnlResult);
            this.Controls.Add(this.pnlActivation);
            this.Controls.Add(this.pnlTrial);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WndActivation";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PRODUCT_NAME";
            this.Shown += new System.EventHandler(this.OnShown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.pnlTrial.ResumeLayout(false);
            this.pnlTrial.PerformLayout();
            this.pnlActivation.ResumeLayout(false);
            this.pnlActivation.PerformLayout();
            this.pnlResult.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A nested type, separate from Activation.eLicenseType, which GetActivationState returns.
        /// </summary>
        enum eLicenseType
        {
            Trial,
            Activation
        }

        enum eWizardStep
        {
            Trial,
            Activation,
            Result
        }
    }
}
