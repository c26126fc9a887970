/*
 * Edits the driver's stored settings in a WinForms dialog: the COM port, the initial focuser
 * position and maximum travel, motor direction, coil power and speed, backlash enabling and step
 * counts, and which groups the focuser sends to the controller on connect. Load reloads
 * Settings.Default, fills the port list and the text boxes, and selects the saved speed. Numeric
 * boxes accept only digits while typing, and each is parsed, clamped and saved when focus leaves
 * it. Checkboxes write through data bindings and radio buttons through their CheckedChanged
 * handlers, while OK and Cancel store the port and baud rate that the focuser's Connected setter
 * later reads.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ASCOM.GeminiFocuserPro.Properties;

namespace ASCOM.GeminiFocuserPro
{
    /// <summary>
    /// Setup dialog for the driver. Most edits are written to Settings.Default as soon as a field
    /// loses focus or a radio button is checked, so they stay saved even if the dialog is then
    /// cancelled.
    /// </summary>
    [ComVisible(false)]
    public class SetupDialogForm : Form
    {
        /// <summary>
        /// The logger is handed in by the driver, which disposes it. The form only keeps the
        /// reference.
        /// </summary>
        private ASCOM.Utilities.TraceLogger tl;
        public static int StepMode;
        /// <summary>
        /// Holds the saved port name from Load until OK or Cancel replaces it with the current
        /// selection.
        /// </summary>
        public string ComPortName;
        /// <summary>
        /// OK and Cancel set this to 9600 before saving it as ComPortSpeed.
        /// </summary>
        public int ComPortBaudRate;
        public double tempoffset;
        public int delayonconnect;
        public int serialreadtimeout;
        public int delayaftermove;
        public int backlashinsteps;
        public int backlashoutsteps;
        /// <summary>
        /// maxsteps and focusposition are checked against each other in the Leave handlers. Each
        /// reads the other's value from Load or from its last edit.
        /// </summary>
        public int maxsteps;
        public int focusposition;
        /// <summary>
        /// tempcompsteps and stepsize are copied from the settings in Load but are not shown in any
        /// box on this form.
        /// </summary>
        public int tempcompsteps;
        public double stepsize;
        public CultureInfo thisCulture;
        public CultureInfo thisICCulture;
        /// <summary>
        /// Static and reassigned by every constructor call and Load, so all dialog instances share
        /// the last value, which is en-US.
        /// </summary>
        public static CultureInfo newCulture;
        /// <summary>
        /// This one, not newCulture, is the format provider that the position and max-step Leave
        /// handlers pass to int.Parse.
        /// </summary>
        public static CultureInfo newICCulture;

        private System.ComponentModel.IContainer components;
        private Button cmdOK;
        private Button cmdCancel;
        private CheckBox ReverseDirectionChkBox;
        private ListBox stepmodeListBox;
        private Label StepModeLbl;
        private CheckBox TFTDisplayChkBox;
        private Label ComPortSpeedlbl;
        private CheckBox ResetControllerChkBox;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem aboutMenuItem;
        private GroupBox mSpeedgb;
        private ToolStripMenuItem languageMenuItem;
        private ToolStripMenuItem chineseSimplifiedToolStripMenuItem;
        private ToolStripMenuItem englishToolStripMenuItem;
        private ToolStripMenuItem germanToolStripMenuItem;
        private ToolStripMenuItem czechToolStripMenuItem;
        private ToolStripMenuItem greekToolStripMenuItem;
        private ToolStripMenuItem italianToolStripMenuItem;
        private ToolStripMenuItem polishToolStripMenuItem;
        private ToolStripMenuItem russianToolStripMenuItem;
        private ToolStripMenuItem spanishToolStripMenuItem;
        private ToolStripMenuItem defaultRestoreMenuItem;
        private ToolStripMenuItem onLoadMenuItem;
        private ToolStripMenuItem enableMenuItem;
        private ToolStripMenuItem disableMenuItem;
        private ToolStripMenuItem frenchToolStripMenuItem;
        private CheckBox EnableTCOnConnectChkBox;
        private TabControl maintabcontrol;
        private TabPage connectiontab;
        private TabPage motorsettingstab1;
        private GroupBox coilpowergrpbox;
        private CheckBox cpupdateonconnectchkbox;
        private GroupBox reversedirectiongrp;
        private CheckBox rdupdateonconnectchkbox;
        private GroupBox stepmodegrpbox;
        private CheckBox smupdateonconnectchkbox;
        private TabPage stepsizetab;
        private TabPage displaytab;
        private GroupBox stepsizesettingslbl;
        private Label stepsizevaluelbl;
        private TabPage temperaturetab;
        private CheckBox CFChkBox;
        private GroupBox lcdpagetimegrp;
        private RadioButton displaypgtime40rb;
        private RadioButton displaypgtime35rb;
        private RadioButton displaypgtime30rb;
        private RadioButton displaypgtime25rb;
        private RadioButton displaypgtime20rb;
        private GroupBox temperaturesettingslbl;
        private CheckBox tempcompdirectionchkbox;
        private Label tempcoefficientlbl;
        private TextBox TempCompValuetxtBox;
        private CheckBox UpdateTempOnConnectChkBox;
        private ListBox TemperaturePrecisionListBox;
        private TextBox TempOffsetTxtBox;
        private Label tempoffsetlbl;
        private TabPage backlashtab;
        private TabPage delaytab;
        private GroupBox delayslbl;
        private Label delayaftermovelbl;
        private Label delayserialtimeoutlbl;
        private Label delayonconnectlbl;
        private CheckBox updatedisplaytimechkbox;
        private CheckBox UpdateLCDWhenMovingChkBox;
        private TextBox oledpageoptiontxtbox;
        private Label titlelbl;
        private CheckBox DelayedDisplayUpdatechkbox;
        private CheckBox EnableDisplayChkBox;
        private GroupBox displayoptionsgrpbx;
        private PictureBox picASCOM;
        private Label ComPortlbl;
        private ComboBox comboBoxComPort;
        private TextBox CurrentPositionTxtBox;
        private Label initfocusposlbl;
        private Label label4;
        private Label label5;
        private Label maxstepslbl;
        private TextBox MaxPosTxtBox;
        private Label label7;
        private LinkLabel NeedHelpLink;
        private CheckBox upDateMaxStepPositionOnConnectchkbox;
        private GroupBox focusersettingslbl;
        private CheckBox CoilPwrChkBox;
        private GroupBox MotorgroupBox;
        private CheckBox updatemsonconnectchkbox;
        private RadioButton MotoSlow;
        private RadioButton MotoMed;
        private RadioButton MotoFast;
        private CheckBox ReverseMotor;
        private GroupBox BacklashgroupBox;
        private CheckBox SendBLOnConnect;
        private Label outStepslbl;
        private Label inStepslbl;
        private TextBox outStepsTxtBox;
        private TextBox inStepsTxtBox;
        private CheckBox outChkBox;
        private CheckBox inChkBox;

        /// <summary>
        /// These label and tooltip texts are public static, so any code can replace them before a
        /// dialog is built. InitializeComponent sets its own literal texts rather than these
        /// fields, and the ranges quoted in them are display text only.
        /// </summary>
        public static string BTNCLOSE = "Close";
        public static string LBLLCDPAGETIME = "LCD Page Time";
        public static string LBLTEMPERATURESETTINGS = "Temperature settings";
        public static string LBLMOTORSPEEDCHANGESETTINGS = "MotorSpeedChange settings";
        public static string LBLDELAYS = "Delays";
        public static string LBLSTEPSIZESETTINGS = "Stepsize settings";
        public static string LBLBACKLASHCOMPENSATION = "Backlash compensation";
        public static string LBLFOCUSERSETTINGS = "Focuser settings";
        public static string LBLDELAYONCONNECT = "Delay on connect (2s-10s)";
        public static string LBLDELAYSERIALTIMEOUT = "Delay Serial Timeout Read (5-30)";
        public static string LBLDELAYAFTERMOVE = "DelayAfterMove (0-255ms)";
        public static string LBLBACKLASHINENABLE = "IN Backlash Compensation Enabled";
        public static string LBLBACKLASHOUTENABLE = "OUT Backlash Compensation Enabled";
        public static string LBLBACKLASHINSTEPS = "IN Steps";
        public static string LBLBACKLASHOUTSTEPS = "OUT Steps";
        public static string LBLUPDATEONCONNECT = "Update on Connect";
        public static string LBLTEMPOFFSET = "Temp offset";
        public static string LBLTEMPCOEFFICIENT = "Temp Coefficient 0-400";
        public static string LBLTEMPCOMPDIRECTION = "Temp Comp Direction";
        public static string LBLMSCENABLE = "Enable";
        public static string LBLSTEPSIZE = "StepSize (0-50)";
        public static string LBLENABLESTEPSIZE = "Enable";
        public static string LBLINITFOCUSPOSITION = "Initial Focuser Position";
        public static string LBLMAXSTEPS = "Maxsteps";
        public static string MSGTIPCELSIUS = "Celsius=Checked, Fahrenheit=Unchecked";
        public static string MSGTIPSTEPMODE = "Current step mode - updates when connected";
        public static string MSGTIPLOGTRACING = "Check to enable trace logging";
        public static string MSGTIPREVERSEDIRECTION = "Check to reverse direction of IN/OUT";
        public static string MSGTIPCOILPOWER = "Check to keep coil power ON after a move";
        public static string MSGTIPTFTDISPLAY = "Check this box if using a TFT display";
        public static string MSGTIPCOMPORT = "Select controller com port";
        public static string MSGTIPREFRESHCOMPORT = "Click to refresh list of available com ports";
        public static string MSGTIPCOMPORTSPEED = "Select the comport speed that matches the setting in the Arduino Firmware";
        public static string MSGTIPUPDATEPOSWHENMOVING = "Check to update LCD when moving";
        public static string MSGTIPDELAYONCONNECT = "Enter value 2 - 10 and press ENTER";
        public static string MSGTIPLCDUPDATE = "Choose how often the page on the controller LCD is refreshed";
        public static string MSGTIPMAXPOS = "The Maximum Position for the focuser";
        public static string MSGTIPUPDATE = "Check to send this form values Position and MaxSteps to controller when connecting";
        public static string MSGTIPTEMPOFFSET = "Enter a value to calibrate temperature probe";
        public static string MSGTIPTEMPPRECISION = "Select the temperature precision for the ds18b20 probe (9-12)";
        public static string MSGTIPSTEPSIZE = "Enter the step size in microns";
        public static string MSGTIPSERIALREADTIMEOUT = "Enter a value from 5-10 seconds";
        public static string MSGTIPSTEPSIZEENABLE = "Check to enable stepsize setting in controller";
        public static string MSGTIPSTEPSIZESEND = "Check to send stepsize settings to controller";
        public static string MSGTIPMOTORSPEEDCHANGETHRESHOLD = "Enter MotorSpeedChange Threshold (0-255)";
        public static string MSGTIPMOTORSPEEDCHANGEENABLE = "Enable MotorSpeedChange in controller";
        public static string MSGTIPMOTORSPEEDCHANGESEND = "Send MotorSpeedChange settings to controller";
        public static string MSGTIPDELAYAFTERMOVE = "Delay in ms for IsMoving when move is finished";

        /// <summary>
        /// thisCulture and thisICCulture keep the user's cultures. The first assignment to the
        /// static cultures is overwritten two lines later.
        /// </summary>
        public SetupDialogForm(ASCOM.Utilities.TraceLogger tlDriver)
        {
            InitializeComponent();
            // This replaces the FixedDialog border style that InitializeComponent set.
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            newCulture = thisCulture = CultureInfo.CurrentCulture;
            newICCulture = thisICCulture = CultureInfo.CurrentUICulture;
            // The position and max-step boxes are parsed with en-US, whatever the user's locale.
            newCulture = CultureInfo.CreateSpecificCulture("en-US");
            newICCulture = CultureInfo.CreateSpecificCulture("en-US");
            tl = tlDriver;
        }

        /// <summary>
        /// Runs before the dialog closes with DialogResult.OK. Only the port and the fixed baud
        /// rate are written here; other values were saved as they were edited.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            // When nothing is picked, the else branch stores "(None)". A later Connected = true
            // then fails when opening that name and raises DriverException.
            if (comboBoxComPort.SelectedItem != null)
            {
                // GetItemText returns the item as it appears in the list, which for these items is
                // the string from SerialPort.GetPortNames.
                ComPortName = comboBoxComPort.GetItemText(comboBoxComPort.SelectedItem);
                // Names longer than five characters are cut at the first NUL character, so
                // "COM12\0" becomes "COM12". A name with no NUL is kept whole.
                if (ComPortName.Length > 5)
                {
                    string trimmedName = "";
                    for (int i = 0; i < ComPortName.Length && ComPortName[i] != '\0'; i++)
                    {
                        trimmedName += ComPortName[i];
                    }
                    ComPortName = trimmedName;
                }
                // The name is saved here and saved again below together with the baud rate.
                Settings.Default.MyComPort = ComPortName;
                Settings.Default.Save();
            }
            else
            {
                // "(None)" marks that no port is selected. It is persisted by the Save below.
                Settings.Default.MyComPort = "(None)";
            }
            // The baud rate is always 9600; no control on this form changes it.
            ComPortBaudRate = 9600;
            Settings.Default.ComPortSpeed = ComPortBaudRate;
            Settings.Default.Save();
        }

        /// <summary>
        /// Cancel still stores the selected port and 9600 baud, like OK but without the NUL
        /// trimming, and then closes.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Settings.Default.MyComPort = comboBoxComPort.SelectedItem == null ? "(None)" : comboBoxComPort.GetItemText(comboBoxComPort.SelectedItem);
            ComPortBaudRate = 9600;
            Settings.Default.ComPortSpeed = ComPortBaudRate;
            Settings.Default.Save();
            // The button's DialogResult is Cancel, so ShowDialog returns Cancel after this Close.
            Close();
        }

        /// <summary>
        /// Opens the standards site in the default browser when the logo is clicked. Only a
        /// Win32Exception with this error code is shown; other Win32Exceptions are dropped
        /// silently.
        /// </summary>
        private void BrowseToAscom(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://ascom-standards.org/");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                {
                    MessageBox.Show(noBrowser.Message);
                }
            }
            catch (Exception other)
            {
                // Any exception that is not a Win32Exception is shown with its message.
                MessageBox.Show(other.Message);
            }
        }

        /// <summary>
        /// Reload discards in-memory settings changes that were never saved, so the form starts
        /// from the persisted values.
        /// </summary>
        private void SetupDialogForm_Load(object sender, EventArgs e)
        {
            Settings.Default.Reload();
            Location = Settings.Default.FormLocation;
            this.Update();
            newCulture = thisCulture = CultureInfo.CurrentCulture;
            newICCulture = thisICCulture = CultureInfo.CurrentUICulture;
            // This is the same culture reset as in the constructor, so a reopened dialog parses
            // with en-US again.
            newCulture = CultureInfo.CreateSpecificCulture("en-US");
            newICCulture = CultureInfo.CreateSpecificCulture("en-US");

            // Ports are appended to the list on each Load. FindStringExact matches the whole name,
            // so a saved "COM1" never selects "COM10". If the saved port is absent, nothing is
            // selected and OK stores "(None)".
            object[] portNames = SerialPort.GetPortNames();
            comboBoxComPort.Items.AddRange(portNames);
            ComPortName = Settings.Default.MyComPort;
            int portIndex = comboBoxComPort.FindStringExact(ComPortName);
            if (portIndex >= 0)
            {
                // Setting the index also sets SelectedItem, which OK and Cancel read.
                comboBoxComPort.SelectedIndex = portIndex;
            }

            maxsteps = Settings.Default.MaxStep;
            // Leaving a box without editing it still runs its Leave rules on the stored value. For
            // example, a stored max of 800 with position 500 is saved back as 1024.
            MaxPosTxtBox.Text = maxsteps.ToString();
            focusposition = Settings.Default.FocuserPosition;
            CurrentPositionTxtBox.Text = focusposition.ToString();
            // These three delays are kept in fields only; no box on this form shows them.
            delayonconnect = Settings.Default.DelayOnConnect;
            serialreadtimeout = Settings.Default.SerialPortReadTimeout;
            delayaftermove = Settings.Default.DelayAfterMove;
            backlashinsteps = Settings.Default.BacklashStepsIn;
            inStepsTxtBox.Text = backlashinsteps.ToString();
            backlashoutsteps = Settings.Default.BacklashStepsOut;
            outStepsTxtBox.Text = backlashoutsteps.ToString();
            tempcompsteps = Settings.Default.TempCompSteps;
            stepsize = Settings.Default.StepSize;

            // Checking a radio button here raises its CheckedChanged, which saves the speed back.
            // So any stored value outside 0-2 is rewritten as 2 (Fast). The buttons being
            // unchecked also raise their handlers, which return early.
            switch (Settings.Default.MotorSpeedSetting)
            {
                case 0:
                    MotoSlow.Checked = true;
                    break;
                case 1:
                    MotoMed.Checked = true;
                    break;
                case 2:
                    MotoFast.Checked = true;
                    break;
                default:
                    MotoFast.Checked = true;
                    break;
            }
        }

        private void NeedHelpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenNeedHelpForm();
        }

        /// <summary>
        /// Keeps a single help window. The lookup is by form Name, and an existing window is
        /// brought forward and restored from minimized instead of opening a second one.
        /// </summary>
        private void OpenNeedHelpForm()
        {
            // The lookup finds the window again only if its Name is "NeedHelp".
            Form helpForm = Application.OpenForms["NeedHelp"];
            if (helpForm == null || helpForm.IsDisposed)
            {
                NeedHelp newHelpForm = new NeedHelp();
                newHelpForm.Show();
                return;
            }
            helpForm.Activate();
            helpForm.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Does nothing. The OUT checkbox's setting is written by its data binding instead.
        /// </summary>
        private void outChkBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shared filter for the numeric boxes: only digits and Backspace get through, so a minus
        /// sign or decimal point can't be typed. Enter is swallowed rather than inserted; the value
        /// is checked on Leave instead.
        /// </summary>
        private void CurrentPositionTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            // char.IsDigit also accepts non-ASCII decimal digits. int.Parse and Convert.ToInt32
            // reject those, so such input ends up in the Leave handler's FormatException fallback.
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same filter as CurrentPositionTxtBox_KeyPress, applied to the max-steps box.
        /// </summary>
        private void MaxPosTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// CheckedChanged fires for the button losing the check as well as the one gaining it. Only
        /// the newly checked one saves: 0 Slow, 1 Med, 2 Fast.
        /// </summary>
        private void MotoSlow_CheckedChanged(object sender, EventArgs e)
        {
            if (!MotoSlow.Checked)
            {
                return;
            }
            Settings.Default.MotorSpeedSetting = 0;
            Settings.Default.Save();
        }

        private void MotoMed_CheckedChanged(object sender, EventArgs e)
        {
            if (!MotoMed.Checked)
            {
                return;
            }
            Settings.Default.MotorSpeedSetting = 1;
            Settings.Default.Save();
        }

        private void MotoFast_CheckedChanged(object sender, EventArgs e)
        {
            if (!MotoFast.Checked)
            {
                return;
            }
            Settings.Default.MotorSpeedSetting = 2;
            Settings.Default.Save();
        }

        /// <summary>
        /// Same filter for the IN backlash steps box.
        /// </summary>
        private void inStepsTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same filter for the OUT backlash steps box.
        /// </summary>
        private void outStepsTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Max travel rules, applied in this order: a value below the current position becomes
        /// position + 10; otherwise the value is raised to at least 1024. With position 5000,
        /// typing 3000 gives 5010. With position 500, typing 800 gives 1024, and typing 400 gives
        /// 510, because the 1024 floor is skipped. Empty, non-numeric or too long text resets to 10000.
        /// </summary>
        private void MaxPosTxtBox_Leave(object sender, EventArgs e)
        {
            try
            {
                int newMax = int.Parse(MaxPosTxtBox.Text, newICCulture);
                // The comparison uses the focusposition field, not the position box, so an edited
                // position counts only after that box's own Leave has run.
                if (newMax < focusposition)
                {
                    newMax = focusposition + 10;
                }
                else if (newMax < 1024)
                {
                    newMax = 1024;
                }
                maxsteps = newMax;
                Settings.Default.MaxStep = maxsteps;
                Settings.Default.Save();
                // Writing the adjusted number back lets the box show the value that was saved.
                MaxPosTxtBox.Text = maxsteps.ToString();
                // Update repaints the box at once instead of waiting for the next paint message.
                MaxPosTxtBox.Update();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // This fallback is not compared with focusposition, so a stored position above
                // 10000 stays above the new maximum.
                maxsteps = 10000;
                Settings.Default.MaxStep = maxsteps;
                Settings.Default.Save();
                MaxPosTxtBox.Text = maxsteps.ToString();
                MaxPosTxtBox.Update();
            }
        }

        /// <summary>
        /// Position is clamped to 0 at the bottom. Above maxsteps it becomes maxsteps - 100, so
        /// with maxsteps 10000, typing 12000 gives 9900. Empty or non-numeric text falls back to
        /// 5000, which is not checked against maxsteps.
        /// </summary>
        private void CurrentPositionTxtBox_Leave(object sender, EventArgs e)
        {
            try
            {
                // Typing can't produce a minus sign, so the negative branch applies only to text
                // that reached the box without key presses.
                int newPosition = int.Parse(CurrentPositionTxtBox.Text, newICCulture);
                if (newPosition < 0)
                {
                    newPosition = 0;
                }
                else if (newPosition > maxsteps)
                {
                    newPosition = maxsteps - 100;
                }
                // The field changes along with the setting, so the next max-steps Leave compares
                // against this value.
                focusposition = newPosition;
                Settings.Default.FocuserPosition = focusposition;
                Settings.Default.Save();
                CurrentPositionTxtBox.Text = focusposition.ToString();
            }
            catch (OverflowException)
            {
                // An overflow means more digits than an int can hold, which is far above maxsteps,
                // so it gets the same maxsteps - 100 as an oversized number.
                focusposition = maxsteps - 100;
                Settings.Default.FocuserPosition = focusposition;
                Settings.Default.Save();
                CurrentPositionTxtBox.Text = focusposition.ToString();
            }
            catch (FormatException)
            {
                focusposition = 5000;
                Settings.Default.FocuserPosition = focusposition;
                Settings.Default.Save();
                CurrentPositionTxtBox.Text = focusposition.ToString();
            }
        }

        /// <summary>
        /// IN backlash steps are clamped to 0-255, so 300 becomes 255. Empty or non-numeric text
        /// gives 0. Convert.ToInt32 parses with the current culture, unlike the en-US parse used
        /// for position and max steps.
        /// </summary>
        private void inStepsTxtBox_Leave(object sender, EventArgs e)
        {
            try
            {
                backlashinsteps = Convert.ToInt32(inStepsTxtBox.Text);
                if (backlashinsteps < 0)
                {
                    backlashinsteps = 0;
                }
                if (backlashinsteps > 255)
                {
                    backlashinsteps = 255;
                }
                // The clamped value, not the typed text, goes to the setting and back into the
                // box.
                Settings.Default.BacklashStepsIn = backlashinsteps;
                inStepsTxtBox.Text = backlashinsteps.ToString();
                Settings.Default.Save();
            }
            catch (OverflowException)
            {
                // An overflow means a number far above 255, so the upper clamp value is used.
                backlashinsteps = 255;
                Settings.Default.BacklashStepsIn = backlashinsteps;
                inStepsTxtBox.Text = backlashinsteps.ToString();
                Settings.Default.Save();
            }
            catch (FormatException)
            {
                backlashinsteps = 0;
                Settings.Default.BacklashStepsIn = backlashinsteps;
                inStepsTxtBox.Text = backlashinsteps.ToString();
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Same rules as the IN steps, applied to the OUT direction.
        /// </summary>
        private void outStepsTxtBox_Leave(object sender, EventArgs e)
        {
            try
            {
                backlashoutsteps = Convert.ToInt32(outStepsTxtBox.Text);
                if (backlashoutsteps < 0)
                {
                    backlashoutsteps = 0;
                }
                if (backlashoutsteps > 255)
                {
                    backlashoutsteps = 255;
                }
                // Saved the same way as the IN count, under BacklashStepsOut.
                Settings.Default.BacklashStepsOut = backlashoutsteps;
                outStepsTxtBox.Text = backlashoutsteps.ToString();
                Settings.Default.Save();
            }
            catch (OverflowException)
            {
                backlashoutsteps = 255;
                Settings.Default.BacklashStepsOut = backlashoutsteps;
                outStepsTxtBox.Text = backlashoutsteps.ToString();
                Settings.Default.Save();
            }
            catch (FormatException)
            {
                backlashoutsteps = 0;
                Settings.Default.BacklashStepsOut = backlashoutsteps;
                outStepsTxtBox.Text = backlashoutsteps.ToString();
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Same digit-only filter as the position box.
        /// </summary>
        private void DelayOnConnectTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same digit-only filter, for the serial read timeout value.
        /// </summary>
        private void DelaySerialTimeouttxBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same digit-only filter, for the delay-after-move value.
        /// </summary>
        private void DelayAfterMoveTxtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                return;
            }
            char key = e.KeyChar;
            if (char.IsDigit(key) || key == '\b')
            {
                return;
            }
            e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed with the form only when something has assigned it.
            // base.Dispose then releases the form and its child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checkboxes bound to Settings.Default with OnPropertyChanged write to the setting on
        /// every toggle. The change reaches disk only when a later Save runs. MotoSlow is checked
        /// before its handler is attached, so this default never saves a speed; Load then selects
        /// the stored one.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupDialogForm));
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.titlelbl = new Label();
            this.picASCOM = new PictureBox();
            this.ComPortlbl = new Label();
            this.comboBoxComPort = new ComboBox();
            this.CurrentPositionTxtBox = new TextBox();
            this.initfocusposlbl = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.maxstepslbl = new Label();
            this.MaxPosTxtBox = new TextBox();
            this.label7 = new Label();
            this.NeedHelpLink = new LinkLabel();
            this.CoilPwrChkBox = new CheckBox();
            this.focusersettingslbl = new GroupBox();
            this.upDateMaxStepPositionOnConnectchkbox = new CheckBox();
            this.MotorgroupBox = new GroupBox();
            this.ReverseMotor = new CheckBox();
            this.MotoFast = new RadioButton();
            this.MotoMed = new RadioButton();
            this.MotoSlow = new RadioButton();
            this.updatemsonconnectchkbox = new CheckBox();
            this.BacklashgroupBox = new GroupBox();
            this.inChkBox = new CheckBox();
            this.outChkBox = new CheckBox();
            this.inStepsTxtBox = new TextBox();
            this.outStepsTxtBox = new TextBox();
            this.inStepslbl = new Label();
            this.outStepslbl = new Label();
            this.SendBLOnConnect = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.picASCOM)).BeginInit();
            this.focusersettingslbl.SuspendLayout();
            this.MotorgroupBox.SuspendLayout();
            this.BacklashgroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.cmdOK.Location = new Point(344, 399);
            this.cmdOK.Margin = new Padding(4, 3, 4, 3);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(79, 28);
            this.cmdOK.TabIndex = 0;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.cmdCancel.Location = new Point(455, 398);
            this.cmdCancel.Margin = new Padding(4, 3, 4, 3);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(79, 29);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            // 
            // titlelbl
            // 
            this.titlelbl.Font = new Font("黑体", 15F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.titlelbl.Location = new Point(35, 28);
            this.titlelbl.Margin = new Padding(4, 0, 4, 0);
            this.titlelbl.Name = "titlelbl";
            this.titlelbl.Size = new Size(378, 46);
            this.titlelbl.TabIndex = 2;
            this.titlelbl.Text = "Gemini Automatic Focuser ";
            // 
            // picASCOM
            // 
            this.picASCOM.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.picASCOM.Cursor = Cursors.Hand;
            this.picASCOM.Image = Resources.ASCOM;
            this.picASCOM.Location = new Point(465, 18);
            this.picASCOM.Margin = new Padding(4, 3, 4, 3);
            this.picASCOM.Name = "picASCOM";
            this.picASCOM.Size = new Size(66, 77);
            this.picASCOM.SizeMode = PictureBoxSizeMode.Zoom;
            this.picASCOM.TabIndex = 3;
            this.picASCOM.TabStop = false;
            this.picASCOM.Click += new EventHandler(this.BrowseToAscom);
            this.picASCOM.DoubleClick += new EventHandler(this.BrowseToAscom);
            // 
            // ComPortlbl
            // 
            this.ComPortlbl.AutoSize = true;
            this.ComPortlbl.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.ComPortlbl.Location = new Point(56, 74);
            this.ComPortlbl.Margin = new Padding(4, 0, 4, 0);
            this.ComPortlbl.Name = "ComPortlbl";
            this.ComPortlbl.Size = new Size(71, 15);
            this.ComPortlbl.TabIndex = 5;
            this.ComPortlbl.Text = "Com Port";
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.FormattingEnabled = true;
            this.comboBoxComPort.Location = new Point(129, 70);
            this.comboBoxComPort.Margin = new Padding(4, 3, 4, 3);
            this.comboBoxComPort.Name = "comboBoxComPort";
            this.comboBoxComPort.Size = new Size(119, 23);
            this.comboBoxComPort.TabIndex = 7;
            // 
            // CurrentPositionTxtBox
            // 
            this.CurrentPositionTxtBox.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.CurrentPositionTxtBox.Location = new Point(93, 25);
            this.CurrentPositionTxtBox.Name = "CurrentPositionTxtBox";
            this.CurrentPositionTxtBox.Size = new Size(119, 27);
            this.CurrentPositionTxtBox.TabIndex = 8;
            this.CurrentPositionTxtBox.Text = "5000";
            this.CurrentPositionTxtBox.KeyPress += new KeyPressEventHandler(this.CurrentPositionTxtBox_KeyPress);
            this.CurrentPositionTxtBox.Leave += new EventHandler(this.CurrentPositionTxtBox_Leave);
            // 
            // initfocusposlbl
            // 
            this.initfocusposlbl.AutoSize = true;
            this.initfocusposlbl.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.initfocusposlbl.Location = new Point(20, 31);
            this.initfocusposlbl.Name = "initfocusposlbl";
            this.initfocusposlbl.Size = new Size(63, 15);
            this.initfocusposlbl.TabIndex = 9;
            this.initfocusposlbl.Text = "Postion";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(37, 159);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0, 15);
            this.label4.TabIndex = 10;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(48, 186);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0, 15);
            this.label5.TabIndex = 13;
            // 
            // maxstepslbl
            // 
            this.maxstepslbl.AutoSize = true;
            this.maxstepslbl.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.maxstepslbl.Location = new Point(267, 31);
            this.maxstepslbl.Name = "maxstepslbl";
            this.maxstepslbl.Size = new Size(71, 15);
            this.maxstepslbl.TabIndex = 12;
            this.maxstepslbl.Text = "MaxSteps";
            // 
            // MaxPosTxtBox
            // 
            this.MaxPosTxtBox.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.MaxPosTxtBox.Location = new Point(340, 25);
            this.MaxPosTxtBox.Name = "MaxPosTxtBox";
            this.MaxPosTxtBox.Size = new Size(119, 27);
            this.MaxPosTxtBox.TabIndex = 11;
            this.MaxPosTxtBox.Text = "10000";
            this.MaxPosTxtBox.KeyPress += new KeyPressEventHandler(this.MaxPosTxtBox_KeyPress);
            this.MaxPosTxtBox.Leave += new EventHandler(this.MaxPosTxtBox_Leave);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new Point(28, 239);
            this.label7.Name = "label7";
            this.label7.Size = new Size(0, 15);
            this.label7.TabIndex = 18;
            // 
            // NeedHelpLink
            // 
            this.NeedHelpLink.AutoSize = true;
            this.NeedHelpLink.LinkColor = Color.Teal;
            this.NeedHelpLink.Location = new Point(299, 74);
            this.NeedHelpLink.Name = "NeedHelpLink";
            this.NeedHelpLink.Size = new Size(119, 15);
            this.NeedHelpLink.TabIndex = 21;
            this.NeedHelpLink.TabStop = true;
            this.NeedHelpLink.Text = "Click For Help";
            this.NeedHelpLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.NeedHelpLink_LinkClicked);
            // 
            // CoilPwrChkBox
            // 
            this.CoilPwrChkBox.AutoSize = true;
            this.CoilPwrChkBox.Checked = Settings.Default.CoilPower;
            this.CoilPwrChkBox.DataBindings.Add(new Binding("Checked", Settings.Default, "CoilPower", true, DataSourceUpdateMode.OnPropertyChanged));
            this.CoilPwrChkBox.Location = new Point(129, 33);
            this.CoilPwrChkBox.Name = "CoilPwrChkBox";
            this.CoilPwrChkBox.Size = new Size(85, 19);
            this.CoilPwrChkBox.TabIndex = 3;
            this.CoilPwrChkBox.Text = "Heating";
            this.CoilPwrChkBox.UseVisualStyleBackColor = true;
            // 
            // focusersettingslbl
            // 
            this.focusersettingslbl.Controls.Add(this.upDateMaxStepPositionOnConnectchkbox);
            this.focusersettingslbl.Controls.Add(this.initfocusposlbl);
            this.focusersettingslbl.Controls.Add(this.CurrentPositionTxtBox);
            this.focusersettingslbl.Controls.Add(this.MaxPosTxtBox);
            this.focusersettingslbl.Controls.Add(this.maxstepslbl);
            this.focusersettingslbl.Location = new Point(35, 109);
            this.focusersettingslbl.Name = "focusersettingslbl";
            this.focusersettingslbl.Size = new Size(499, 100);
            this.focusersettingslbl.TabIndex = 26;
            this.focusersettingslbl.TabStop = false;
            this.focusersettingslbl.Text = "Scope";
            // 
            // upDateMaxStepPositionOnConnectchkbox
            // 
            this.upDateMaxStepPositionOnConnectchkbox.AutoSize = true;
            this.upDateMaxStepPositionOnConnectchkbox.Checked = Settings.Default.UpdateOnConnectMSPos;
            this.upDateMaxStepPositionOnConnectchkbox.DataBindings.Add(new Binding("Checked", Settings.Default, "UpdateOnConnectMSPos", true, DataSourceUpdateMode.OnPropertyChanged));
            this.upDateMaxStepPositionOnConnectchkbox.Location = new Point(27, 67);
            this.upDateMaxStepPositionOnConnectchkbox.Name = "upDateMaxStepPositionOnConnectchkbox";
            this.upDateMaxStepPositionOnConnectchkbox.Size = new Size(165, 19);
            this.upDateMaxStepPositionOnConnectchkbox.TabIndex = 25;
            this.upDateMaxStepPositionOnConnectchkbox.Text = "Update On Connect";
            this.upDateMaxStepPositionOnConnectchkbox.UseVisualStyleBackColor = true;
            // 
            // MotorgroupBox
            // 
            this.MotorgroupBox.BackColor = Color.Transparent;
            this.MotorgroupBox.Controls.Add(this.updatemsonconnectchkbox);
            this.MotorgroupBox.Controls.Add(this.CoilPwrChkBox);
            this.MotorgroupBox.Controls.Add(this.MotoSlow);
            this.MotorgroupBox.Controls.Add(this.MotoMed);
            this.MotorgroupBox.Controls.Add(this.MotoFast);
            this.MotorgroupBox.Controls.Add(this.ReverseMotor);
            this.MotorgroupBox.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.MotorgroupBox.Location = new Point(35, 228);
            this.MotorgroupBox.Name = "MotorgroupBox";
            this.MotorgroupBox.Size = new Size(238, 132);
            this.MotorgroupBox.TabIndex = 16;
            this.MotorgroupBox.TabStop = false;
            this.MotorgroupBox.Text = "Motor";
            // 
            // ReverseMotor
            // 
            this.ReverseMotor.AutoSize = true;
            this.ReverseMotor.Checked = Settings.Default.Reversed;
            this.ReverseMotor.DataBindings.Add(new Binding("Checked", Settings.Default, "Reversed", true, DataSourceUpdateMode.OnPropertyChanged));
            this.ReverseMotor.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.ReverseMotor.Location = new Point(22, 33);
            this.ReverseMotor.Name = "ReverseMotor";
            this.ReverseMotor.Size = new Size(85, 19);
            this.ReverseMotor.TabIndex = 0;
            this.ReverseMotor.Text = "Reverse";
            this.ReverseMotor.UseVisualStyleBackColor = true;
            // 
            // MotoFast
            // 
            this.MotoFast.AutoSize = true;
            this.MotoFast.Location = new Point(150, 68);
            this.MotoFast.Name = "MotoFast";
            this.MotoFast.Size = new Size(60, 19);
            this.MotoFast.TabIndex = 1;
            this.MotoFast.Text = "Fast";
            this.MotoFast.UseVisualStyleBackColor = true;
            this.MotoFast.CheckedChanged += new EventHandler(this.MotoFast_CheckedChanged);
            // 
            // MotoMed
            // 
            this.MotoMed.AutoSize = true;
            this.MotoMed.Location = new Point(89, 68);
            this.MotoMed.Name = "MotoMed";
            this.MotoMed.Size = new Size(52, 19);
            this.MotoMed.TabIndex = 2;
            this.MotoMed.Text = "Med";
            this.MotoMed.UseVisualStyleBackColor = true;
            this.MotoMed.CheckedChanged += new EventHandler(this.MotoMed_CheckedChanged);
            // 
            // MotoSlow
            // 
            this.MotoSlow.AutoSize = true;
            this.MotoSlow.Checked = true;
            this.MotoSlow.Location = new Point(21, 68);
            this.MotoSlow.Name = "MotoSlow";
            this.MotoSlow.Size = new Size(60, 19);
            this.MotoSlow.TabIndex = 3;
            this.MotoSlow.TabStop = true;
            this.MotoSlow.Text = "Slow";
            this.MotoSlow.UseVisualStyleBackColor = true;
            this.MotoSlow.CheckedChanged += new EventHandler(this.MotoSlow_CheckedChanged);
            // 
            // updatemsonconnectchkbox
            // 
            this.updatemsonconnectchkbox.AutoSize = true;
            this.updatemsonconnectchkbox.Checked = Settings.Default.UpdateMotorSpeedOnConnect;
            this.updatemsonconnectchkbox.CheckState = CheckState.Checked;
            this.updatemsonconnectchkbox.DataBindings.Add(new Binding("Checked", Settings.Default, "UpdateMotorSpeedOnConnect", true, DataSourceUpdateMode.OnPropertyChanged));
            this.updatemsonconnectchkbox.Location = new Point(23, 104);
            this.updatemsonconnectchkbox.Name = "updatemsonconnectchkbox";
            this.updatemsonconnectchkbox.Size = new Size(165, 19);
            this.updatemsonconnectchkbox.TabIndex = 4;
            this.updatemsonconnectchkbox.Text = "Update On Connect";
            this.updatemsonconnectchkbox.UseVisualStyleBackColor = true;
            // 
            // BacklashgroupBox
            // 
            this.BacklashgroupBox.BackColor = Color.Transparent;
            this.BacklashgroupBox.Controls.Add(this.SendBLOnConnect);
            this.BacklashgroupBox.Controls.Add(this.outStepslbl);
            this.BacklashgroupBox.Controls.Add(this.inStepslbl);
            this.BacklashgroupBox.Controls.Add(this.outStepsTxtBox);
            this.BacklashgroupBox.Controls.Add(this.inStepsTxtBox);
            this.BacklashgroupBox.Controls.Add(this.outChkBox);
            this.BacklashgroupBox.Controls.Add(this.inChkBox);
            this.BacklashgroupBox.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.BacklashgroupBox.Location = new Point(301, 226);
            this.BacklashgroupBox.Name = "BacklashgroupBox";
            this.BacklashgroupBox.Size = new Size(232, 132);
            this.BacklashgroupBox.TabIndex = 15;
            this.BacklashgroupBox.TabStop = false;
            this.BacklashgroupBox.Text = "Backlash";
            // 
            // inChkBox
            // 
            this.inChkBox.AutoSize = true;
            this.inChkBox.Checked = Settings.Default.BacklashEnabledIn;
            this.inChkBox.DataBindings.Add(new Binding("Checked", Settings.Default, "BacklashEnabledIn", true, DataSourceUpdateMode.OnPropertyChanged));
            this.inChkBox.Location = new Point(22, 30);
            this.inChkBox.Name = "inChkBox";
            this.inChkBox.Size = new Size(45, 19);
            this.inChkBox.TabIndex = 0;
            this.inChkBox.Text = "IN";
            this.inChkBox.UseVisualStyleBackColor = true;
            // 
            // outChkBox
            // 
            this.outChkBox.AutoSize = true;
            this.outChkBox.Checked = Settings.Default.BacklashEnabledOut;
            this.outChkBox.DataBindings.Add(new Binding("Checked", Settings.Default, "BacklashEnabledOut", true, DataSourceUpdateMode.OnPropertyChanged));
            this.outChkBox.Location = new Point(22, 66);
            this.outChkBox.Name = "outChkBox";
            this.outChkBox.Size = new Size(53, 19);
            this.outChkBox.TabIndex = 1;
            this.outChkBox.Text = "OUT";
            this.outChkBox.UseVisualStyleBackColor = true;
            this.outChkBox.CheckedChanged += new EventHandler(this.outChkBox_CheckedChanged);
            // 
            // inStepsTxtBox
            // 
            this.inStepsTxtBox.Location = new Point(81, 25);
            this.inStepsTxtBox.Name = "inStepsTxtBox";
            this.inStepsTxtBox.Size = new Size(59, 25);
            this.inStepsTxtBox.TabIndex = 2;
            this.inStepsTxtBox.KeyPress += new KeyPressEventHandler(this.inStepsTxtBox_KeyPress);
            this.inStepsTxtBox.Leave += new EventHandler(this.inStepsTxtBox_Leave);
            // 
            // outStepsTxtBox
            // 
            this.outStepsTxtBox.Location = new Point(81, 64);
            this.outStepsTxtBox.Name = "outStepsTxtBox";
            this.outStepsTxtBox.Size = new Size(59, 25);
            this.outStepsTxtBox.TabIndex = 3;
            this.outStepsTxtBox.KeyPress += new KeyPressEventHandler(this.outStepsTxtBox_KeyPress);
            this.outStepsTxtBox.Leave += new EventHandler(this.outStepsTxtBox_Leave);
            // 
            // inStepslbl
            // 
            this.inStepslbl.AutoSize = true;
            this.inStepslbl.Location = new Point(143, 29);
            this.inStepslbl.Name = "inStepslbl";
            this.inStepslbl.Size = new Size(47, 15);
            this.inStepslbl.TabIndex = 4;
            this.inStepslbl.Text = "Steps";
            // 
            // outStepslbl
            // 
            this.outStepslbl.AutoSize = true;
            this.outStepslbl.Location = new Point(143, 67);
            this.outStepslbl.Name = "outStepslbl";
            this.outStepslbl.Size = new Size(47, 15);
            this.outStepslbl.TabIndex = 5;
            this.outStepslbl.Text = "Steps";
            // 
            // SendBLOnConnect
            // 
            this.SendBLOnConnect.AutoSize = true;
            this.SendBLOnConnect.Checked = Settings.Default.BacklashSendOnConnect;
            this.SendBLOnConnect.DataBindings.Add(new Binding("Checked", Settings.Default, "BacklashSendOnConnect", true, DataSourceUpdateMode.OnPropertyChanged));
            this.SendBLOnConnect.Location = new Point(22, 104);
            this.SendBLOnConnect.Name = "SendBLOnConnect";
            this.SendBLOnConnect.Size = new Size(165, 19);
            this.SendBLOnConnect.TabIndex = 6;
            this.SendBLOnConnect.Text = "Update On Connect";
            this.SendBLOnConnect.UseVisualStyleBackColor = true;
            // 
            // SetupDialogForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(566, 451);
            this.Controls.Add(this.BacklashgroupBox);
            this.Controls.Add(this.focusersettingslbl);
            this.Controls.Add(this.MotorgroupBox);
            this.Controls.Add(this.NeedHelpLink);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxComPort);
            this.Controls.Add(this.ComPortlbl);
            this.Controls.Add(this.picASCOM);
            this.Controls.Add(this.titlelbl);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Gemini Focuser ASCOM";
            this.Load += new EventHandler(this.SetupDialogForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picASCOM)).EndInit();
            this.focusersettingslbl.ResumeLayout(false);
            this.focusersettingslbl.PerformLayout();
            this.MotorgroupBox.ResumeLayout(false);
            this.MotorgroupBox.PerformLayout();
            this.BacklashgroupBox.ResumeLayout(false);
            this.BacklashgroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
