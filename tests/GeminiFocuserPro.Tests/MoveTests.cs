/*
 * Tests moves made from the focuser form: setting the position from the text box, halting, going
 * to presets and jogging. Pause keeps the UI message loop running while time passes, so form
 * timers and port handlers can update the form during a move. Moves are started either by writing
 * to serialPort1 or by calling click handlers through Call. Positions are then checked both in
 * PositionTxtBx and by asking the controller.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class MoveTests
    {
        /// <summary>
        /// Unlike Thread.Sleep alone, pumps queued window messages every 10 ms until the deadline
        /// passes.
        /// </summary>
        static void Pause(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void SetPositionSendsTheTypedPositionAndAnEmptyOrInvalidBoxSendsNothing()
        {
            SaveSettings("ConfirmDialogSetPosSetMaxPos", false);
            Exchange(":31100#");
            WithForm(form =>
            {
                Connect(form);
                TextBox position = Field<TextBox>(form, "PositionTxtBx");
                position.Text = "4321";
                Call(form, "SetPosition_Click");
                Assert.Equal("4321", Ask(form, ":00#"));

                // From here on nothing may be sent, which the log length at the end confirms.
                // Empty text, non-numeric text and 10001, just past the default 10000 maximum,
                // must each put the box back to VelviFen.Focuser.focuserpos.
                long sent = new FileInfo(CommandLog).Length;
                position.Text = "";
                Call(form, "SetPosition_Click");
                Assert.Equal(VelviFen.Focuser.focuserpos.ToString(), position.Text);
                Assert.Equal("Error: Focuser position value in textbox was null", Status(form));
                foreach (string typed in new[] { "abc", "10001" })
                {
                    position.Text = typed;
                    Call(form, "SetPosition_Click");
                    Assert.Equal(VelviFen.Focuser.focuserpos.ToString(), position.Text);
                }
                Assert.Equal(sent, new FileInfo(CommandLog).Length);
            });
        }

        [Fact]
        public void HaltStopsAMoveShortOfItsTargetAndShowsThePosition()
        {
            SaveSettings();
            Exchange(":310#");
            WithForm(form =>
            {
                Connect(form);
                form.serialPort1.Write(":059000#");
                // Halting after 200 ms must leave the position strictly between 0 and the 9000
                // target. The box must show the same value the controller reports, and the
                // controller must report that it has stopped.
                Pause(200);
                Call(form, "haltbtn_Click");
                string position = Ask(form, ":00#");
                Assert.InRange(long.Parse(position), 1, 8999);
                Assert.Equal(position, Field<TextBox>(form, "PositionTxtBx").Text);
                Assert.Equal("0", Ask(form, ":01#"));
            });
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        public void GoToPresetEndsAtThePreset(int preset)
        {
            // Each preset target is 300 steps per preset number, so preset 5 goes to 1500.
            string target = (preset * 300).ToString();
            SaveSettings("PresetPosition" + preset, target, "TempCEnabled", false);
            Exchange(":310#");
            WithForm(form =>
            {
                Connect(form);
                Call(form, "gotoPreset" + preset + "MenuItem_Click");
                Assert.Equal(target, Field<TextBox>(form, "PositionTxtBx").Text);
                Assert.Equal(target, Ask(form, ":00#"));
            });
        }

        [Fact]
        public void APresetBeyondMaxStepsEndsAtMaxSteps()
        {
            SaveSettings("PresetPosition2", "20000");
            // MaxStep is lowered to 1500, so the 20000 preset must be clamped to it. The finally
            // block puts 10000 back for the other tests.
            Exchange(":311000#");
            Exchange(":071500#");
            try
            {
                WithForm(form =>
                {
                    Connect(form);
                    Call(form, "gotoPreset2MenuItem_Click");
                    Assert.Equal("1500", Ask(form, ":00#"));
                });
            }
            finally
            {
                Exchange(":0710000#");
            }
        }

        [Fact]
        public void APresetIsRefusedWhileTheFocuserMoves()
        {
            SaveSettings("PresetPosition4", "100");
            Exchange(":310#");
            WithForm(form =>
            {
                Connect(form);
                // The move is started on the port, so the preset click finds the focuser moving.
                // The later check that the position is not the preset's 100 shows the refused
                // click queued no move there.
                form.serialPort1.Write(":059000#");
                Call(form, "gotoPreset4MenuItem_Click");
                Assert.Equal("Please wait till the focuser has stopped moving", Status(form));
                form.serialPort1.Write(":27#");
                Assert.NotEqual("100", Ask(form, ":00#"));
            });
        }

        [Fact]
        public void JogOutThenCentreEndsFurtherOut()
        {
            SaveSettings();
            Exchange(":312000#");
            WithForm(form =>
            {
                Connect(form);
                TrackBar jog = Field<TrackBar>(form, "jogBar");
                // Moving the jog bar off centre starts an outward jog that runs through the 300 ms
                // pause. Setting it back to 0 centres it, and the dialog that raises is answered
                // with OK.
                jog.Value = 1;
                Pause(300);
                // A host that reaches its discard late: the position reply is already in by then.
                Environment.SetEnvironmentVariable("PTYSHIM_FLUSH_DELAY_MS", "100");
                // The variable is cleared in finally, so later tests get the normal flush timing
                // even if centring throws.
                using (Answer(DialogResult.OK))
                    try { jog.Value = 0; }
                    finally { Environment.SetEnvironmentVariable("PTYSHIM_FLUSH_DELAY_MS", null); }
                // After centring, the form must still be connected and stopped. The box must show
                // a position beyond the starting 2000, matching the controller.
                Assert.True(form.ConnectedState, "still connected");
                Assert.Equal("0", Ask(form, ":01#"));
                long position = long.Parse(Field<TextBox>(form, "PositionTxtBx").Text);
                Assert.True(position > 2000, "jogged out to " + position);
                Assert.Equal(position.ToString(), Ask(form, ":00#"));
            });
        }
    }
}
