/*
 * Checks what the form does on load: it selects the saved port speed and step mode, writes a log
 * file into LogFolder when logging is on, and reads TempOffset from Settings.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class StartTests
    {
        [Fact]
        public void LoadSelectsTheSavedRateAndStepModeAndWritesTheLogInTheChosenFolder()
        {
            SaveSettings("ComPortSpeed", 19200, "SteppingMode", 8, "loggingerrors", true);
            WithForm(form =>
            {
                Assert.Equal("Gemini Focuser Pro", form.Text);
                Assert.Equal("19200", Field<ListBox>(form, "comportspeed").SelectedItem);
                Assert.Equal("8", Field<ListBox>(form, "stepmodeListBox").SelectedItem);
                string log = Directory.GetFiles(LogFolder, "GeminFocuseProLog-*.txt").Single();
                Assert.Contains("App version: Gemini Focuser Pro", File.ReadAllText(log));
            });
        }

        [Fact]
        public void LoadTakesACommaAsTheDecimalPointAndClampsTheTemperatureOffset()
        {
            // 4,5 must be read as 4.5 with a comma decimal point and then clamped to 3 on load.
            SaveSettings("TempOffset", "4,5");
            WithForm(form => Assert.Equal("3", Settings["TempOffset"]));
        }
    }
}
