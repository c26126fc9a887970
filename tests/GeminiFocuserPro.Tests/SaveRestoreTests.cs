/*
 * Round-trips controller and application settings through the form's save and restore menu items.
 * Controller, Changed and Queries are parallel arrays. The first primes the controller before a
 * save, the second overwrites the same values, and each query reads one value back, so after a
 * restore the Queries answers must match the Controller values again. Restore connects, queues
 * answers for the restore dialogs, including the file name, and reports whether the form closed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static GeminiFocuserPro.Tests.Harness;

namespace GeminiFocuserPro.Tests
{
    [Collection("Forms")]
    public class SaveRestoreTests
    {
        static readonly string[] Controller = { ":311234#", ":308#", ":141#", ":121#", ":2011#", ":353#", ":181#", ":195#", ":2233#", ":610#" };
        static readonly string[] Changed = { ":3199#", ":301#", ":140#", ":120#", ":209#", ":352#", ":180#", ":190#", ":2220#", ":611#" };
        static readonly string[] Queries = { ":00#", ":29#", ":13#", ":11#", ":21#", ":34#", ":32#", ":33#", ":26#", ":62#" };

        static string Restore(string file)
        {
            string status = null;
            WithForm(form =>
            {
                Connect(form);
                // Five answers in order: two OKs, the file name, then two more OKs.
                Answer(DialogResult.OK, DialogResult.OK, file, DialogResult.OK, DialogResult.OK);
                Call(form, "restoreFromFileMenuItem_Click");
                status = form.IsDisposed ? "closed" : "open";
            });
            return status;
        }

        [Fact]
        public void SaveWritesTheControllersValuesAndRestoringThemBringsThemBack()
        {
            SaveSettings("PresetPosition1", "1111", "MaxFLimit", 123456L, "SteppingMode", 1);
            string file = null;
            WithForm(form =>
            {
                Connect(form);
                foreach (string command in Controller)
                    form.serialPort1.Write(command);
                Answer(DialogResult.OK);
                Call(form, "saveToFileMenuItem_Click");
                // The save handler leaves the chosen path in the private settingsfilename field,
                // which is read here by reflection.
                file = Field<string>(form, "settingsfilename");
            });
            string[] lines = File.ReadAllLines(file);
            foreach (string line in new[] { "Position=1234", "StepMode=8", "ReverseDirection=True", "CoilPower=True", "DisplayMode=C",
                "LCDPageDisplayTime=3", "StepSizeEnabled=True", "StepSize=5", "TempResolution=11", "UpdateLCDWhenMoving=False",
                "TempCompValue=33", "PresetPosition1=1111", "MaxFLimit=123456" })
                Assert.Contains(line, lines);

            // Both the controller and Settings are changed after saving, so the values checked
            // after the restore can only come from the file.
            foreach (string command in Changed.Concat(new[] { ":17#" }))
                Exchange(command);
            SaveSettings("PresetPosition1", "2", "MaxFLimit", 1L);
            long sent = new FileInfo(CommandLog).Length;

            Assert.Equal("closed", Restore(file));
            // Exchange with true returns the reply, which is compared pairwise with the saved
            // values; for example, :00# must read 1234 again.
            Assert.Equal(new[] { "1234", "8", "1", "1", "11", "3", "1", "5", "33", "0" }, Queries.Select(q => Exchange(q, true)).ToArray());
            Assert.Contains(":16#", File.ReadAllText(CommandLog).Substring((int)sent).Split('\n').Select(l => l.Trim()));
            Settings.Reload();
            Assert.Equal("1111", Settings["PresetPosition1"]);
            Assert.Equal(123456L, Settings["MaxFLimit"]);
        }

        [Fact]
        public void CancellingTheFileChoiceRestoresNothingAndKeepsTheProgramOpen()
        {
            SaveSettings();
            long sent = new FileInfo(CommandLog).Length;
            WithForm(form =>
            {
                Connect(form);
                using (Answer(DialogResult.OK, DialogResult.OK, DialogResult.Cancel, DialogResult.OK, DialogResult.OK))
                    Call(form, "restoreFromFileMenuItem_Click");
                Assert.False(form.IsDisposed, "closed");
            });
            // With the file choice cancelled, no :48# may appear among the commands logged after
            // sent.
            Assert.DoesNotContain(":48#", File.ReadAllText(CommandLog).Substring((int)sent));
        }

        [Fact]
        public void AnUnknownApplicationKeyIsOnlyLoggedAndTheLinesAfterItApply()
        {
            SaveSettings("PresetPosition2", "1", "loggingerrors", true);
            // The file has a controller section setting Position to 777 and an application section
            // whose NoSuchSetting key is unknown. The PresetPosition2 line after it must still
            // apply. Because loggingerrors is on, the unknown key must be written to the log.
            string file = Path.Combine(Temp, "restore.txt");
            File.WriteAllLines(file, new[] { "--myFocuserPro2=1", "--myFocuserPro2 Controller Settings", "Position=777",
                "--Windows Application Settings", "NoSuchSetting=1", "PresetPosition2=2468" });

            Assert.Equal("closed", Restore(file));
            Settings.Reload();
            Assert.Equal("2468", Settings["PresetPosition2"]);
            Assert.Equal("777", Exchange(":00#", true));
            string log = Directory.GetFiles(LogFolder, "GeminFocuseProLog-*.txt").Single();
            Assert.Contains("UNKNOWN SETTING IN FILE: NoSuchSetting, Value=1", File.ReadAllText(log));
        }
    }
}
