/*
 * Checks that the form's controller-settings menu items and check boxes send their values over the
 * serial link and copy them into the application Settings. Each test connects, then calls handlers
 * by name through Call. It reads the controller's value back with Ask, or inspects Settings and
 * Status. Commands written straight to serialPort1 put the controller in a known state between
 * clicks, so the next Get handler has a definite value to read.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class ControllerSettingsTests
    {
        [Fact]
        public void OutBacklashOnAndOffAndTheStatusReadsOnlyOneAsOn()
        {
            // BacklashEnabledIn starts true, so the final IN status read, which must give false,
            // shows that Settings are overwritten from the controller rather than kept.
            SaveSettings("BacklashEnabledIn", true);
            WithForm(form =>
            {
                Connect(form);
                Call(form, "outEnabledMenuItem_Click");
                Assert.Equal("1", Ask(form, ":76#"));
                Call(form, "getStatusOutMenuItem_Click");
                Assert.Equal(true, Settings["BacklashEnabledOut"]);
                Assert.Equal("Backlash OUT status = 1", Status(form));

                // A raw value of 2 is neither 0 nor 1, and the status handler must still store
                // false, so only 1 counts as on.
                form.serialPort1.Write(":752#");
                Call(form, "getStatusOutMenuItem_Click");
                Assert.Equal(false, Settings["BacklashEnabledOut"]);

                Call(form, "outDisabledMenuItem_Click");
                Assert.Equal("0", Ask(form, ":76#"));
                Call(form, "getStatusINMenuItem_Click");
                Assert.Equal(false, Settings["BacklashEnabledIn"]);
            });
        }

        [Fact]
        public void BacklashStepsAreSentFromTheSettings()
        {
            SaveSettings("BacklashStepsIn", "25", "BacklashStepsOut", "40");
            WithForm(form =>
            {
                Connect(form);
                Call(form, "setStepsINMenuItem_Click");
                Call(form, "setStepsOUTMenuItem_Click");
                // Asking appends one more line to the command log. The two backlash commands are
                // therefore the third- and second-last lines, and with 25 and 40 in Settings they
                // log as :7725# and :7940#.
                Ask(form, ":01#");
                string[] log = File.ReadAllLines(CommandLog);
                Assert.Equal(new[] { ":7725#", ":7940#" }, new[] { log[log.Length - 3], log[log.Length - 2] });
            });
        }

        /// <summary>
        /// Each resolution item must leave its own code in the controller, read back with :21#. For
        /// example, the 0.125-degree item must leave 11.
        /// </summary>
        [Theory]
        [InlineData("set05DegreesResolutionMenuItem", "9")]
        [InlineData("set025DegreesResolutionMenuItem", "10")]
        [InlineData("set0125DegreesResolutionMenuItem", "11")]
        [InlineData("set00625DegreesResolutionMenuItem", "12")]
        public void SetTemperaturePrecision(string item, string code)
        {
            SaveSettings();
            WithForm(form =>
            {
                Connect(form);
                Call(form, item + "_Click");
                Assert.Equal(code, Ask(form, ":21#"));
                Assert.True(Field<ToolStripMenuItem>(form, item).Checked);
            });
        }

        [Fact]
        public void GetTemperaturePrecisionChecksItsItemAndAnUnlistedCodeFallsBackToHalfADegree()
        {
            SaveSettings();
            WithForm(form =>
            {
                Connect(form);
                // Code 11 matches the 0.125-degree item. Code 7 matches no item, so the handler
                // must fall back to the 0.5-degree item and uncheck the item checked before.
                form.serialPort1.Write(":2011#");
                Call(form, "getTemperaturePrecisionMenuItem_Click");
                Assert.True(Field<ToolStripMenuItem>(form, "set0125DegreesResolutionMenuItem").Checked);
                Assert.False(Field<ToolStripMenuItem>(form, "set05DegreesResolutionMenuItem").Checked);

                form.serialPort1.Write(":207#");
                Call(form, "getTemperaturePrecisionMenuItem_Click");
                Assert.True(Field<ToolStripMenuItem>(form, "set05DegreesResolutionMenuItem").Checked);
                Assert.False(Field<ToolStripMenuItem>(form, "set0125DegreesResolutionMenuItem").Checked);
            });
        }

        [Fact]
        public void DisplayStatusIsShown()
        {
            SaveSettings();
            WithForm(form =>
            {
                Connect(form);
                Call(form, "getStatusOfDisplayMenuItem_Click");
                Assert.Equal("Status of Controller Display = ON", Status(form));
            });
        }

        [Fact]
        public void ReverseDirectionAndCoilPowerGoToTheControllerAndTheSettings()
        {
            SaveSettings("ReverseDirSetting", false, "CoilPower", false);
            WithForm(form =>
            {
                Connect(form);
                // Setting Checked raises the check boxes' change handlers, which must both send to
                // the controller and write Settings.
                Field<CheckBox>(form, "ReverseDirectionChkBox").Checked = true;
                Field<CheckBox>(form, "CoilPwrChkBox").Checked = true;
                Assert.Equal("1", Ask(form, ":13#"));
                Assert.Equal("1", Ask(form, ":11#"));
                Assert.Equal(true, Settings["ReverseDirSetting"]);
                Assert.Equal(true, Settings["CoilPower"]);
                Field<CheckBox>(form, "ReverseDirectionChkBox").Checked = false;
                Assert.Equal("0", Ask(form, ":13#"));
            });
        }

        [Fact]
        public void NothingIsSentWhileNotConnected()
        {
            SaveSettings("CoilPower", false);
            WithForm(form =>
            {
                // Comparing the command log's byte length before and after proves nothing was
                // written while the link was closed. The CoilPower setting still changes to true.
                long sent = new FileInfo(CommandLog).Length;
                Field<CheckBox>(form, "CoilPwrChkBox").Checked = true;
                Call(form, "outEnabledMenuItem_Click");
                Call(form, "set025DegreesResolutionMenuItem_Click");
                Call(form, "setStepsINMenuItem_Click");
                Assert.Equal(sent, new FileInfo(CommandLog).Length);
                Assert.Equal(true, Settings["CoilPower"]);
            });
        }
    }
}
