/*
 * Exercises the ASCOM Focuser driver and its SetupDialogForm directly, without the main form.
 * DriverSettings reaches the driver's Properties.Settings.Default by reflection, points it at the
 * test port, turns off the connect-time extras, applies name/value pairs and saves. Each Focuser
 * created afterwards starts from those values. The tests then compare the command log, positions
 * and thrown exceptions against the saved values.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ASCOM;
using ASCOM.GeminiFocuserPro;
using ASCOM.Utilities;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class DriverTests
    {
        /// <summary>
        /// nameValues holds name/value pairs in that order. A pair overrides the defaults set
        /// above, as the first test does with UpdateOnConnectMSPos.
        /// </summary>
        static ApplicationSettingsBase DriverSettings(params object[] nameValues)
        {
            ApplicationSettingsBase s = (ApplicationSettingsBase)typeof(global::Focuser).Assembly
                .GetType("ASCOM.GeminiFocuserPro.Properties.Settings").GetProperty("Default").GetValue(null);
            s["MyComPort"] = Port;
            s["DelayOnConnect"] = 0;
            s["UpdateOnConnectMSPos"] = false;
            s["UpdateMotorSpeedOnConnect"] = false;
            s["BacklashSendOnConnect"] = false;
            for (int i = 0; i < nameValues.Length; i += 2)
                s[(string)nameValues[i]] = nameValues[i + 1];
            s.Save();
            return s;
        }

        /// <summary>
        /// Polls IsMoving every 50 ms for at most 200 rounds, about ten seconds. It returns without
        /// failing if the focuser is still moving, and callers assert afterwards.
        /// </summary>
        static void WaitForStop(global::Focuser focuser)
        {
            for (int i = 0; i < 200 && focuser.IsMoving; i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void ConnectingSendsWhatTheUpdateOnConnectBoxesAskForAndNoMore()
        {
            DriverSettings("UpdateOnConnectMSPos", true, "FocuserPosition", 4000, "MaxStep", 9000, "BacklashSendOnConnect", true,
                "BacklashEnabledOut", true, "BacklashStepsIn", 12, "BacklashStepsOut", 34, "Reversed", true);
            long sent = new FileInfo(CommandLog).Length;
            try
            {
                using (global::Focuser focuser = new global::Focuser())
                {
                    focuser.Connected = true;
                    Assert.Equal(9000, focuser.MaxStep);
                }
                // Only the text logged after sent is split into commands, so the assertion sees
                // exactly what this connect produced. The expected list follows the saved values:
                // FocuserPosition 4000 gives :314000# and MaxStep 9000 gives :079000#.
                string[] commands = File.ReadAllText(CommandLog).Substring((int)sent).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { ":314000#", ":079000#", ":751#", ":7712#", ":7934#", ":08#" }, commands);
            }
            finally
            {
                // MaxStep 9000 was sent to the shared controller. It is put back to 10000 even if
                // an assertion fails, because other tests expect that maximum.
                Exchange(":0710000#");
            }
        }

        [Fact]
        public void AMoveEndsAtItsTargetAndAHaltStopsTheNextShort()
        {
            DriverSettings();
            Exchange(":310#");
            using (global::Focuser focuser = new global::Focuser())
            {
                focuser.Connected = true;
                focuser.Move(1500);
                WaitForStop(focuser);
                Assert.False(focuser.IsMoving);
                Assert.Equal(1500, focuser.Position);

                focuser.Move(9000);
                // Waiting 200 ms before Halt lets the 9000-step move get under way, so the
                // position must end strictly between the earlier target 1500 and 9000.
                Thread.Sleep(200);
                focuser.Halt();
                WaitForStop(focuser);
                Assert.InRange(focuser.Position, 1501, 8999);
            }
        }

        [Fact]
        public void CallsThatNeedTheLinkThrowWhileItIsDown()
        {
            DriverSettings();
            using (global::Focuser focuser = new global::Focuser())
            {
                Assert.Throws<NotConnectedException>(() => focuser.Position);
                Assert.Throws<NotConnectedException>(() => focuser.Move(100));
                // Connecting and then disconnecting checks that calls throw after a disconnect,
                // not only before the first connect.
                focuser.Connected = true;
                focuser.Connected = false;
                Assert.Throws<NotConnectedException>(() => focuser.IsMoving);
            }
        }

        [Fact]
        public void TheSetupDialogKeepsItsFieldRulesWhenAFieldIsLeft()
        {
            ApplicationSettingsBase settings = DriverSettings("MaxStep", 10000, "FocuserPosition", 5000);
            OnUi(() =>
            {
                using (SetupDialogForm form = new SetupDialogForm(new TraceLogger("", "GeminiFocuserProTests")))
                {
                    form.Show();
                    // Each value is out of range, and the field's Leave handler must correct it.
                    // Position 12000 above MaxStep 10000 is stored as 9900. A maximum of 3000
                    // below that position is raised to 9910. And 300 backlash steps become 255.
                    Field<TextBox>(form, "CurrentPositionTxtBox").Text = "12000";
                    Call(form, "CurrentPositionTxtBox_Leave");
                    Assert.Equal(9900, settings["FocuserPosition"]);

                    Field<TextBox>(form, "MaxPosTxtBox").Text = "3000";
                    Call(form, "MaxPosTxtBox_Leave");
                    Assert.Equal("9910", Field<TextBox>(form, "MaxPosTxtBox").Text);

                    Field<TextBox>(form, "inStepsTxtBox").Text = "300";
                    Call(form, "inStepsTxtBox_Leave");
                    Assert.Equal(255, settings["BacklashStepsIn"]);

                    ComboBox ports = Field<ComboBox>(form, "comboBoxComPort");
                    // The port name carries a NUL and trailing text, and OK must store only the
                    // part before the NUL.
                    ports.SelectedIndex = ports.Items.Add("/dev/ttyUSB5\0junk");
                    Call(form, "cmdOK_Click");
                    Assert.Equal("/dev/ttyUSB5", settings["MyComPort"]);
                }
            });
        }
    }
}
