/*
 * Presents a one-step Windows Forms wizard in which the user picks a channel line-up from a
 * dictionary the caller supplies. The chosen key comes back through LineupId, together with
 * DialogResult.OK. Before showing the form, the caller sets Lineups, and may set LineupId to
 * preselect an entry. The constructor registers the title label, tab page and Back/Next buttons
 * with a CommandManager under names that match the OnUpdate methods. Those methods derive text,
 * visibility and enabled state from m_wizardStep, which the click handlers move.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static GuideToolAddin.Proxy.TvSetupBase;

namespace ConfigTool
{
  public class SetupWizardForm : Form
  {
    #region Dependency Properties

    public Dictionary<string, WmisLineup> Lineups
    {
      get { return m_lineups; }
      set { m_lineups = value; }
    }

    public string LineupId
    {
      get { return m_selectedLineupId; }
      set { m_selectedLineupId = value; }
    }

    #endregion

    public SetupWizardForm()
    {
      InitializeComponent();

      m_commandManager = new CommandManager();
      m_commandManager.AddCommand("WizardPage", this, new Component[] { WizardStep1 }, CommandManager.CallbackType.OnUpdate);
      m_commandManager.AddCommand("PreviousButton", this, new Component[] { PreviousButton }, CommandManager.CallbackType.OnUpdate);
      m_commandManager.AddCommand("NextButton", this, new Component[] { NextButton }, CommandManager.CallbackType.OnUpdate);
      m_commandManager.AddCommand("WizardTitle", this, new Component[] { WizardStepTitle }, CommandManager.CallbackType.OnUpdate);

      // we must dock tabcontrol to Fill at run-time:
      WizardStepsTabControl.Dock = DockStyle.Fill;
    }

    #region Commands

    public void OnUpdateWizardTitle(Command cmd)
    {
      switch (m_wizardStep)
      {
        case eWizardStep.ChannelLineupSelection:
          // The step number shown is the enum value plus one, so ChannelLineupSelection (0) gives
          // "Step 1: Choosing a line-up".
          cmd.Text = "Step " + ((int)m_wizardStep + 1) + ": Choosing a line-up";
          break;
      }
    }

    public void OnUpdateWizardPage(Command cmd)
    {
      // Each tab index is compared with the numeric step value, so tab pages must be added in the
      // same order as the eWizardStep values.
      for (int ndx = 0; ndx < WizardStepsTabControl.TabPages.Count; ++ndx)
      {
        if (ndx == (int)m_wizardStep)
        {
          WizardStepsTabControl.TabPages[ndx].Show();
          WizardStepsTabControl.SelectedTab = WizardStepsTabControl.TabPages[ndx];
        }
        else
        {
          WizardStepsTabControl.TabPages[ndx].Hide();
        }
      }
    }

    public void OnUpdatePreviousButton(Command cmd)
    {
      cmd.Enabled = (m_wizardStep > 0);
    }

    public void OnUpdateNextButton(Command cmd)
    {
      switch (m_wizardStep)
      {
        default:
          break;

        case eWizardStep.ChannelLineupSelection:
          cmd.Text = "Finish";
          // Finish is enabled only when a dictionary was supplied and an entry is selected; an
          // empty dictionary leaves nothing to select, so Finish stays disabled.
          cmd.Enabled = ((Lineups != null) && (LineupChoicesComboBox.SelectedItem != null));
          break;
      }
    }

    #endregion

    #region Event Handlers

    private void NextButton_Click(object sender, EventArgs e)
    {
      // Finish button:
      switch (m_wizardStep)
      {
        case eWizardStep.ChannelLineupSelection:
          // The cast holds because Load adds only LineupChoice items to this combo box, each
          // carrying its dictionary key as Id.
          m_selectedLineupId = ((MCEAddin.LineupChoice)LineupChoicesComboBox.SelectedItem).Id.ToString();

          DialogResult = DialogResult.OK;
          Close();
          break;
      }
      m_wizardStep = m_wizardStep + 1;
    }

    private void PreviousButton_Click(object sender, EventArgs e)
    {
      // Back decrements the step and puts it back at the first step if it drops below zero.
      if ((--m_wizardStep) < 0)
        m_wizardStep = eWizardStep.ChannelLineupSelection;
    }

    private void SetupWizardForm_Load(object sender, EventArgs e)
    {
      // adjust WizardTitlePanel spacer:
      WizardTitlePanel.Location = new Point(WizardTitlePanel.Location.X, WizardTitlePanel.Location.Y + 20);

      // Load restarts at the first step each time the form loads.
      m_wizardStep = eWizardStep.ChannelLineupSelection;

      MCEAddin.LineupChoice lineupChoice;
      // With no dictionary set, the list stays empty and Finish cannot be enabled.
      if (m_lineups != null)
      {
        foreach (KeyValuePair<string, WmisLineup> lineupEntry in m_lineups)
        {
          lineupChoice = new MCEAddin.LineupChoice();
          lineupChoice.Description = lineupEntry.Value.Name;
          lineupChoice.Id = lineupEntry.Key;

          LineupChoicesComboBox.Items.Add(lineupChoice);
          // Preselects the entry whose key equals the incoming LineupId; if no key matches,
          // nothing is selected.
          if (lineupEntry.Key == m_selectedLineupId)
          {
            LineupChoicesComboBox.SelectedItem = lineupChoice;
          }
        }
      }

      // on-demand since driven from Show() path:
      WizardStepsTabControl_SelectedIndexChanged(sender, e);
    }

    private void WizardStepsTabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      switch (m_wizardStep)
      {
      }
    }

    #endregion

    #region Miscellaneous Overrides

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // Releases the designer components first, then lets the base form dispose its own resources.
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      WizardTitlePanel = new Panel();
      panel2 = new Panel();
      WizardStepTitle = new Label();
      PreviousButton = new Button();
      CancelWizardButton = new Button();
      NextButton = new Button();
      WizardStepsTabControl = new TabControl();
      WizardStep1 = new TabPage();
      LineupChoicesComboBox = new ComboBox();
      Mc2xmlBrowseDlg = new OpenFileDialog();
      pictureBox1 = new PictureBox();
      panel1 = new Panel();
      Label label9 = new Label();
      WizardTitlePanel.SuspendLayout();
      WizardStepsTabControl.SuspendLayout();
      WizardStep1.SuspendLayout();
      ((ISupportInitialize)pictureBox1).BeginInit();
      panel1.SuspendLayout();
      SuspendLayout();
      //
      // label9
      //
      label9.AutoSize = true;
      label9.Location = new Point(9, 32);
      label9.Name = "label9";
      label9.Size = new Size(158, 13);
      label9.TabIndex = 1;
      label9.Text = "Select a line-up in the list below:";
      //
      // WizardTitlePanel
      //
      WizardTitlePanel.Controls.Add(panel2);
      WizardTitlePanel.Controls.Add(WizardStepTitle);
      WizardTitlePanel.Dock = DockStyle.Top;
      WizardTitlePanel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      WizardTitlePanel.Location = new Point(0, 0);
      WizardTitlePanel.Name = "WizardTitlePanel";
      WizardTitlePanel.Size = new Size(423, 42);
      WizardTitlePanel.TabIndex = 4;
      //
      // panel2
      //
      panel2.BorderStyle = BorderStyle.FixedSingle;
      panel2.Dock = DockStyle.Bottom;
      panel2.Location = new Point(0, 41);
      panel2.Name = "panel2";
      panel2.Size = new Size(423, 1);
      panel2.TabIndex = 1;
      //
      // WizardStepTitle
      //
      WizardStepTitle.AutoSize = true;
      WizardStepTitle.Location = new Point(12, 14);
      WizardStepTitle.Name = "WizardStepTitle";
      WizardStepTitle.Size = new Size(62, 13);
      WizardStepTitle.TabIndex = 0;
      WizardStepTitle.Text = "Step Title";
      //
      // PreviousButton
      //
      PreviousButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
      PreviousButton.Location = new Point(173, 14);
      PreviousButton.Name = "PreviousButton";
      PreviousButton.Size = new Size(75, 23);
      PreviousButton.TabIndex = 0;
      PreviousButton.Text = "< Back";
      PreviousButton.UseVisualStyleBackColor = true;
      PreviousButton.Click += new EventHandler(PreviousButton_Click);
      //
      // CancelWizardButton
      //
      CancelWizardButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
      CancelWizardButton.DialogResult = DialogResult.Cancel;
      CancelWizardButton.Location = new Point(334, 14);
      CancelWizardButton.Name = "CancelWizardButton";
      CancelWizardButton.Size = new Size(75, 23);
      CancelWizardButton.TabIndex = 1;
      CancelWizardButton.Text = "Cancel";
      CancelWizardButton.UseVisualStyleBackColor = true;
      //
      // NextButton
      //
      NextButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
      NextButton.Location = new Point(248, 14);
      NextButton.Name = "NextButton";
      NextButton.Size = new Size(75, 23);
      NextButton.TabIndex = 2;
      NextButton.Text = "Next >";
      NextButton.UseVisualStyleBackColor = true;
      NextButton.Click += new EventHandler(NextButton_Click);
      //
      // WizardStepsTabControl
      //
      WizardStepsTabControl.Appearance = TabAppearance.FlatButtons;
      WizardStepsTabControl.Controls.Add(WizardStep1);
      WizardStepsTabControl.ItemSize = new Size(78, 0);
      WizardStepsTabControl.Location = new Point(31, 67);
      WizardStepsTabControl.Name = "WizardStepsTabControl";
      WizardStepsTabControl.SelectedIndex = 0;
      WizardStepsTabControl.Size = new Size(319, 215);
      WizardStepsTabControl.TabIndex = 3;
      WizardStepsTabControl.SelectedIndexChanged += new EventHandler(WizardStepsTabControl_SelectedIndexChanged);
      //
      // WizardStep1
      //
      WizardStep1.Controls.Add(LineupChoicesComboBox);
      WizardStep1.Controls.Add(label9);
      WizardStep1.Location = new Point(4, 25);
      WizardStep1.Name = "WizardStep1";
      WizardStep1.Padding = new Padding(3);
      WizardStep1.Size = new Size(311, 186);
      WizardStep1.TabIndex = 1;
      WizardStep1.Text = " ";
      WizardStep1.UseVisualStyleBackColor = true;
      //
      // LineupChoicesComboBox
      //
      LineupChoicesComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      LineupChoicesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      LineupChoicesComboBox.FormattingEnabled = true;
      LineupChoicesComboBox.Location = new Point(12, 52);
      LineupChoicesComboBox.Name = "LineupChoicesComboBox";
      LineupChoicesComboBox.Size = new Size(276, 21);
      LineupChoicesComboBox.Sorted = true;
      LineupChoicesComboBox.TabIndex = 1;
      //
      // Mc2xmlBrowseDlg
      //
      Mc2xmlBrowseDlg.FileName = "mc2xml.exe";
      Mc2xmlBrowseDlg.Filter = "Programs (*.exe)|*.exe";
      Mc2xmlBrowseDlg.RestoreDirectory = true;
      //
      // pictureBox1
      //
      pictureBox1.BorderStyle = BorderStyle.FixedSingle;
      pictureBox1.Dock = DockStyle.Top;
      pictureBox1.Location = new Point(0, 0);
      pictureBox1.Name = "pictureBox1";
      pictureBox1.Size = new Size(423, 1);
      pictureBox1.TabIndex = 5;
      pictureBox1.TabStop = false;
      //
      // panel1
      //
      panel1.BackColor = SystemColors.Control;
      panel1.Controls.Add(PreviousButton);
      panel1.Controls.Add(pictureBox1);
      panel1.Controls.Add(CancelWizardButton);
      panel1.Controls.Add(NextButton);
      panel1.Dock = DockStyle.Bottom;
      panel1.Location = new Point(0, 299);
      panel1.Name = "panel1";
      panel1.Size = new Size(423, 48);
      panel1.TabIndex = 6;
      //
      // SetupWizardForm
      //
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = Color.White;
      CancelButton = CancelWizardButton;
      ClientSize = new Size(423, 347);
      Controls.Add(WizardTitlePanel);
      Controls.Add(WizardStepsTabControl);
      Controls.Add(panel1);
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SetupWizardForm";
      ShowIcon = false;
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Setup Wizard";
      Load += new EventHandler(SetupWizardForm_Load);
      WizardTitlePanel.ResumeLayout(false);
      WizardTitlePanel.PerformLayout();
      WizardStepsTabControl.ResumeLayout(false);
      WizardStep1.ResumeLayout(false);
      WizardStep1.PerformLayout();
      ((ISupportInitialize)pictureBox1).EndInit();
      panel1.ResumeLayout(false);
      ResumeLayout(false);
    }

    #endregion

    #region Wizard step enum

    /// <summary>
    /// The numeric value of each member serves both as the tab page index and as the basis of the
    /// displayed step number.
    /// </summary>
    private enum eWizardStep
    {
      ChannelLineupSelection,
    }

    #endregion

    #region Member Variables

    private IContainer components;
    private Button PreviousButton;
    private Button CancelWizardButton;
    private Button NextButton;
    private TabControl WizardStepsTabControl;
    private TabPage WizardStep1;
    private OpenFileDialog Mc2xmlBrowseDlg;
    private Label WizardStepTitle;
    private Panel WizardTitlePanel;
    private ComboBox LineupChoicesComboBox;
    private PictureBox pictureBox1;
    private Panel panel1;
    private Panel panel2;

    // Wizard system.Commands
    private CommandManager m_commandManager;

    /// <summary>
    /// Keys are the line-up ids that LineupId receives on Finish, and values supply the display
    /// name for each choice.
    /// </summary>
    private Dictionary<string, WmisLineup> m_lineups;
    /// <summary>
    /// Read in Load to preselect an entry and overwritten on Finish with the selected key.
    /// </summary>
    private string m_selectedLineupId;
    
    // Wizard step tracking
    private eWizardStep m_wizardStep;

    #endregion
  }
}
