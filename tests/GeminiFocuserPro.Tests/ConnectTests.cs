/*
 * Drives the focuser form through connecting and disconnecting, and reads the results from its
 * status text and text boxes. Each test saves settings and primes the controller with Exchange
 * before the form is built, so the values shown on Connect come from that primed state.
 */
using System.Windows.Forms;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class ConnectTests
    {
        [Fact]
        public void ConnectShowsTheFirmwareRevisionPositionAndMaxSteps()
        {
            SaveSettings();
            Exchange(":311234#");
            WithForm(form =>
            {
                Connect(form);
                Assert.Contains("Controller version 291", Status(form));
                Assert.Equal("1234", Field<TextBox>(form, "PositionTxtBx").Text);
                Assert.Equal("10000", Field<TextBox>(form, "MaxPosTxBox").Text);
            });
        }

        [Fact]
        public void DisconnectIsRefusedWhileMovingThenClosesTheConnectionAndConnectWorksAgain()
        {
            SaveSettings();
            Exchange(":310#");
            WithForm(form =>
            {
                Connect(form);
                // The move is started on the port directly, so the Disconnect handler finds the
                // focuser still moving and must refuse.
                form.serialPort1.Write(":05600#");
                Call(form, "DisconnectBtn_Click");
                Assert.StartsWith("Cannot disconnect", Status(form));
                Assert.True(form.serialPort1.IsOpen);

                WaitUntilStopped(form);
                Call(form, "DisconnectBtn_Click");
                Assert.False(form.serialPort1.IsOpen);
                Assert.True(Field<Button>(form, "ConnectBtn").Enabled);

                // Reconnecting shows 600, so the controller kept the finished 600-step move across
                // the closed link.
                Connect(form);
                Assert.Equal("600", Field<TextBox>(form, "PositionTxtBx").Text);
            });
        }
    }
}
