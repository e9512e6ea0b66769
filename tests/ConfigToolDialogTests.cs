/*
 * Drives the real WndAddChannel and SetupWizardForm dialogs through FormDriver.Run. Run is handed
 * the call that shows the dialog and lambdas that read and set its controls while it is open. Each
 * test ends the dialog itself, by Close or by clicking Finish, and then checks what it recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ConfigTool;
using GuideToolAddin.Proxy;
using Xunit;

namespace Tests
{
    public class ConfigToolDialogTests
    {
        /// <summary>
        /// Plain and dotted numbers are accepted. A number with nothing before or after its dot is
        /// refused, and so is an empty call sign.
        /// </summary>
        [Theory]
        [InlineData("KABC", "5", "12", true)]
        [InlineData("KABC", "5.1", "12.3", true)]
        [InlineData("KABC", "5.", "12", false)]
        [InlineData("KABC", "5", ".1", false)]
        [InlineData("", "5", "12", false)]
        public void AddChannelOkFollowsTheNumbers(string callSign, string number, string setTopBoxNumber, bool accepted)
        {
            WndAddChannel dlg = new WndAddChannel();
            bool? enabled = null;
            FormDriver.Run(() => dlg.ShowDialog(),
                () =>
                {
                    dlg.EbCallSign.Text = callSign;
                    dlg.EbNumber.Text = number;
                    dlg.EbSetTopBoxNumber.Text = setTopBoxNumber;
                    return true;
                },
                () => true,
                () =>
                {
                    enabled = FormDriver.Control<Button>(dlg, "BtnOk").Enabled;
                    dlg.Close();
                    return true;
                });

            Assert.Equal(accepted, enabled);
            // ChannelNumber holds the part before the dot, so "5.1" as well as "5" gives 5.
            if (accepted)
                Assert.Equal(5, dlg.ChannelNumber);
        }

        /// <summary>
        /// Keys and names are both out of order, so sorting by name gives a different order than
        /// sorting by id.
        /// </summary>
        private static Dictionary<string, TvSetupBase.WmisLineup> Lineups()
        {
            Dictionary<string, TvSetupBase.WmisLineup> lineups = new Dictionary<string, TvSetupBase.WmisLineup>();
            lineups.Add("30", new TvSetupBase.WmisLineup { Name = "Zulu Cable" });
            lineups.Add("10", new TvSetupBase.WmisLineup { Name = "Alpha Antenna" });
            lineups.Add("20", new TvSetupBase.WmisLineup { Name = "Mike Satellite" });
            return lineups;
        }

        [Fact]
        public void SetupWizardListsSortedLineupsAndReturnsTheChoice()
        {
            SetupWizardForm wizard = new SetupWizardForm();
            wizard.Lineups = Lineups();
            // A preset id that the test then overrides: choosing index 0, "Alpha Antenna", must
            // make LineupId "10", not "20".
            wizard.LineupId = "20";
            ComboBox combo = FormDriver.Control<ComboBox>(wizard, "LineupChoicesComboBox");
            Button finish = FormDriver.Control<Button>(wizard, "NextButton");
            DialogResult result = DialogResult.None;
            string[] listed = null;

            FormDriver.Run(() => result = wizard.ShowDialog(),
                () => finish.Text == "Finish" && finish.Enabled,
                () =>
                {
                    listed = combo.Items.Cast<object>().Select(item => item.ToString()).ToArray();
                    combo.SelectedIndex = 0;
                    finish.PerformClick();
                    return true;
                });

            Assert.Equal(new[] { "Alpha Antenna", "Mike Satellite", "Zulu Cable" }, listed);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("10", wizard.LineupId);
        }

        [Fact]
        public void SetupWizardFinishNeedsAChoice()
        {
            // Unlike the test above, no LineupId is preset; the test expects Finish to show
            // disabled and LineupId to stay null after Close.
            SetupWizardForm wizard = new SetupWizardForm();
            wizard.Lineups = Lineups();
            Button finish = FormDriver.Control<Button>(wizard, "NextButton");
            bool? enabled = null;

            FormDriver.Run(() => wizard.ShowDialog(),
                () => finish.Text == "Finish",
                () =>
                {
                    enabled = finish.Enabled;
                    wizard.Close();
                    return true;
                });

            Assert.False(enabled);
            Assert.Null(wizard.LineupId);
        }
    }
}
