using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeminiFocuserPro.Tests
{
    /// <summary>Every test class is in this collection; its end stops the stand-in.</summary>
    [CollectionDefinition("Forms")]
    public class Forms : ICollectionFixture<Forms.StandIn>
    {
        /// <summary>
        /// xUnit creates this once for the "Forms" collection and disposes it after the
        /// collection's last test.
        /// </summary>
        public class StandIn : IDisposable
        {
            public void Dispose()
            {
                Harness.Script("stop", Harness.Port);
                Directory.Delete(Harness.Temp, true);
            }
        }
    }

    /// <summary>
    /// Runs every form of the test run on one STA thread, with the controller stand-in on a pty.
    /// </summary>
    public static class Harness
    {
        public const string Port = "/dev/ttyUSB37";
        public static readonly string Root = FindRoot();
        /// <summary>
        /// Holds the process id, so two test runs at once get separate folders; StandIn.Dispose
        /// deletes the whole tree.
        /// </summary>
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "gfp-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string LogFolder = Path.Combine(Temp, "logs");
        public static readonly string CommandLog = Path.Combine(Temp, "commands.log");
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static Harness()
        {
            Directory.CreateDirectory(LogFolder);
            File.WriteAllText(CommandLog, "");
            // Points XDG_DATA_HOME into Temp, so files placed by way of that variable land in the
            // tree that is deleted at the end.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Temp, "data"));
            // At 2000 steps a second, a full move over the default 10000-step range takes 5
            // seconds, well inside WaitUntilStopped's 20.
            Script("start", Port, "--log", CommandLog, "--rate", "2000");
            // Queued actions run one at a time in the order added. STA is needed by Windows Forms
            // dialogs. A background thread does not keep the process alive.
            Thread ui = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "controller.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static void Script(params string[] args)
        {
            // Script("stop", Port) runs bash "<Root>/stubs/controller.sh" stop /dev/ttyUSB37 and
            // waits for it to exit.
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs", "controller.sh") + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
                p.WaitForExit();
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void OnUi(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // Catches the error so the UI thread keeps running, and sets done in finally so
                // the caller never waits forever on a throwing action. OnUi must not be called
                // from the UI thread itself, since the wait would then block the only thread that
                // can run the action.
                queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                throw new Exception("On the UI thread: " + error.Message, error);
        }

        public static ApplicationSettingsBase Settings
        {
            // Reaches the program's Settings.Default by reflection, through the assembly that
            // holds VelviFen.Focuser.
            get { return (ApplicationSettingsBase)typeof(VelviFen.Focuser).Assembly.GetType("VelviFen.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        /// <summary>Saved settings for a start: logs in LogFolder, no wait on connect.</summary>
        public static void SaveSettings(params object[] nameValues)
        {
            ApplicationSettingsBase s = Settings;
            s["errorlogpath"] = LogFolder;
            s["DelayOnConnect"] = "0";
            // Pairs are name then value: SaveSettings("a", 1, "b", "x") sets a to 1 and b to "x",
            // after the two defaults above, so a pair can override them.
            for (int i = 0; i < nameValues.Length; i += 2)
                s[(string)nameValues[i]] = nameValues[i + 1];
            s.Save();
        }

        /// <summary>Talks to the stand-in on a port of the test's own while no form holds it.</summary>
        public static string Exchange(string command, bool reply = false)
        {
            using (SerialPort port = new SerialPort(Port, 9600))
            {
                port.ReadTimeout = 2000;
                port.Open();
                // Drops stale bytes so that ReadTo reads only the reply to this command.
                port.DiscardInBuffer();
                port.Write(command);
                return reply ? port.ReadTo("#").Substring(1) : null;
            }
        }

        /// <summary>Starts the form as Program does and runs body with it on the UI thread.</summary>
        public static void WithForm(Action<VelviFen.Focuser> body)
        {
            OnUi(() =>
            {
                VelviFen.Focuser form = new VelviFen.Focuser();
                try
                {
                    form.Show();
                    // Handles the messages queued by showing the window before body runs.
                    Application.DoEvents();
                    body(form);
                }
                finally
                {
                    // Closes the port before the next form or Exchange opens it again.
                    if (form.serialPort1.IsOpen)
                        form.serialPort1.Close();
                    form.Dispose();
                }
            });
        }

        public static void Connect(VelviFen.Focuser form)
        {
            ComboBox ports = Field<ComboBox>(form, "comboBoxComPort");
            // Added when missing so that setting SelectedItem can select it.
            if (!ports.Items.Contains(Port))
                ports.Items.Add(Port);
            ports.SelectedItem = Port;
            Call(form, "ConnectBtn_Click");
            Assert.True(form.ConnectedState && form.serialPort1.IsOpen, "connected");
        }

        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Call(object form, string handler)
        {
            // Passes the form as sender and EventArgs.Empty, matching the (object, EventArgs)
            // signature of an event handler.
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(form, new object[] { form, EventArgs.Empty });
        }

        public static string Status(VelviFen.Focuser form)
        {
            return Field<TextBox>(form, "StatusMsgBar").Text;
        }

        /// <summary>Sends a command on the form's open port and reads the value of a reply.</summary>
        public static string Ask(VelviFen.Focuser form, string command)
        {
            // Same reply format as Exchange: the leading "R" is dropped and '#' is consumed.
            form.serialPort1.DiscardInBuffer();
            form.serialPort1.Write(command);
            return form.serialPort1.ReadTo("#").Substring(1);
        }

        /// <summary>
        /// Answers the dialogs that open next, in order, as a user would: a DialogResult closes a
        /// message box, a path is typed into the file dialog and opened. Disposing the returned
        /// timer drops the answers that no dialog took.
        /// </summary>
        public static IDisposable Answer(params object[] answers)
        {
            Queue<object> pending = new Queue<object>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            // A Windows Forms timer ticks on the thread that created it, so Answer must run on the
            // UI thread. Its ticks still come while a modal dialog runs its own message loop
            // there. Each tick answers at most one dialog, and the set keeps a dialog still
            // closing from taking a second answer.
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !answered.Contains(f));
                if (dialog == null)
                    return;
                answered.Add(dialog);
                object answer = pending.Dequeue();
                if (answer is string path)
                {
                    // The path is typed into the second ComboBox found in the dialog's controls,
                    // taken depth-first.
                    Controls(dialog).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;
                    Controls(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
                else
                    dialog.DialogResult = (DialogResult)answer;
                // Stops ticking once every answer is used; disposing the returned timer again has
                // no further effect.
                if (pending.Count == 0)
                    timer.Dispose();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Yields each control before its children, depth-first, at every depth.
        /// </summary>
        static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in Controls(c))
                    yield return inner;
            }
        }

        /// <summary>Keeps the window's messages flowing until the stand-in stops moving.</summary>
        public static void WaitUntilStopped(VelviFen.Focuser form)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (Ask(form, ":01#") != "0" && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
