/*
 * Declares the main window's controls and builds them in code. InitializeComponent creates the
 * menus through MenuItem, places each control at fixed pixel coordinates through Place, and wires
 * the click and change handlers. It registers the serial port and timers in the components
 * container, so Dispose releases them with the form. The constructor does nothing beyond
 * InitializeComponent; later setup waits for the Load handler it wires.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace VelviFen
{
    /// <summary>
    /// The main window: its controls, menus and timers, and the handlers joined to them.
    /// </summary>
    public partial class Focuser : Form
    {
        private System.ComponentModel.IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem saveToFileMenuItem;
        private ToolStripMenuItem restoreFromFileMenuItem;
        private ToolStripMenuItem presetsMenuItem;
        private ToolStripMenuItem gotoPreset1MenuItem;
        private ToolStripMenuItem gotoPreset2MenuItem;
        private ToolStripMenuItem gotoPreset4MenuItem;
        private ToolStripMenuItem gotoPreset5MenuItem;
        private ToolStripMenuItem gotoPreset6MenuItem;
        private ToolStripMenuItem backlashMenuItem;
        private ToolStripMenuItem outEnabledMenuItem;
        private ToolStripMenuItem outDisabledMenuItem;
        private ToolStripMenuItem getStatusINMenuItem;
        private ToolStripMenuItem getStatusOutMenuItem;
        private ToolStripMenuItem setStepsINMenuItem;
        private ToolStripMenuItem setStepsOUTMenuItem;
        private ToolStripMenuItem temperatureMenuItem;
        private ToolStripMenuItem getTemperaturePrecisionMenuItem;
        private ToolStripMenuItem set05DegreesResolutionMenuItem;
        private ToolStripMenuItem set025DegreesResolutionMenuItem;
        private ToolStripMenuItem set0125DegreesResolutionMenuItem;
        private ToolStripMenuItem set00625DegreesResolutionMenuItem;
        private ToolStripMenuItem displayMenuItem;
        private ToolStripMenuItem getStatusOfDisplayMenuItem;
        private ToolStripMenuItem SetLCDPage2000MenuItem;
        private ToolStripMenuItem SetLCDPage3000MenuItem;
        private ToolStripMenuItem SetLCDPage4000MenuItem;
        private ToolStripMenuItem enablelcdupdateonmoveMenuItem;
        private ToolStripMenuItem disablelcdupdateonmoveMenuItem;
        private ToolStripMenuItem loggingMenuItem;
        private ToolStripMenuItem enabledLoggingMenuItem;
        private ToolStripMenuItem disabledLoggingMenuItem;
        private ToolStripMenuItem enableTempLoggingMenuItem;
        private ToolStripMenuItem disableTempLoggingMenuItem;
        private ToolStripMenuItem enablePositionLoggingMenuItem;
        private ToolStripMenuItem disablePositionLoggingMenuItem;
        private ComboBox comboBoxComPort;
        private ListBox comportspeed;
        private Button ConnectBtn;
        private Button DisconnectBtn;
        private Button Exitbtn;
        private Button SetPosition;
        private TextBox MaxPosTxBox;
        private ListBox stepmodeListBox;
        private CheckBox ReverseDirectionChkBox;
        private CheckBox CoilPwrChkBox;
        private CheckBox CFChkBox;
        private TrackBar jogBar;
        private GroupBox mSpeedgb;
        private RadioButton msSlowrb;
        private RadioButton msMedrb;
        private RadioButton msFastrb;
        private CheckBox updatemotorspeedonconnectChkBox;
        private TextBox TempOffsetTxtBox;
        private System.Windows.Forms.Timer joggingTimer;
        private System.Windows.Forms.Timer ClearStatusMsgTimer;

        public Focuser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null handler leaves the item clickable but with no action. The LCD and logging items
        /// are built that way here, so clicking them does nothing through this code.
        /// </summary>
        private static ToolStripMenuItem MenuItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            if (click != null)
                item.Click += click;
            return item;
        }

        /// <summary>
        /// Returns the same control it was given, typed as T, so it can be created, labelled,
        /// positioned and assigned in one expression.
        /// </summary>
        private static T Place<T>(T control, string text, int x, int y, int width, int height) where T : Control
        {
            control.Text = text;
            control.Location = new Point(x, y);
            control.Size = new Size(width, height);
            return control;
        }

        /// <summary>
        /// The check boxes take their Checked values from settings before their CheckedChanged
        /// handlers are attached, so startup sends no command. The jog bar spans -1 to 1, with 0 as
        /// its centre value. The offset box's Text binding pushes each change into the TempOffset
        /// setting as it is typed. The menu strip is added last in the control list and set as
        /// MainMenuStrip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.serialPort1 = new SerialPort(this.components);

            this.saveToFileMenuItem = MenuItem("Save settings to file", this.saveToFileMenuItem_Click);
            this.restoreFromFileMenuItem = MenuItem("Restore settings from file", this.restoreFromFileMenuItem_Click);
            this.fileMenuItem = new ToolStripMenuItem("File", null, this.saveToFileMenuItem, this.restoreFromFileMenuItem);

            this.gotoPreset1MenuItem = MenuItem("Go to preset 1", this.gotoPreset1MenuItem_Click);
            this.gotoPreset2MenuItem = MenuItem("Go to preset 2", this.gotoPreset2MenuItem_Click);
            this.gotoPreset4MenuItem = MenuItem("Go to preset 4", this.gotoPreset4MenuItem_Click);
            this.gotoPreset5MenuItem = MenuItem("Go to preset 5", this.gotoPreset5MenuItem_Click);
            this.gotoPreset6MenuItem = MenuItem("Go to preset 6", this.gotoPreset6MenuItem_Click);
            this.presetsMenuItem = new ToolStripMenuItem("Presets", null, this.gotoPreset1MenuItem, this.gotoPreset2MenuItem,
                this.gotoPreset4MenuItem, this.gotoPreset5MenuItem, this.gotoPreset6MenuItem);

            this.outEnabledMenuItem = MenuItem("OUT backlash enabled", this.outEnabledMenuItem_Click);
            this.outDisabledMenuItem = MenuItem("OUT backlash disabled", this.outDisabledMenuItem_Click);
            this.getStatusINMenuItem = MenuItem("Get IN backlash status", this.getStatusINMenuItem_Click);
            this.getStatusOutMenuItem = MenuItem("Get OUT backlash status", this.getStatusOutMenuItem_Click);
            this.setStepsINMenuItem = MenuItem("Set IN backlash steps", this.setStepsINMenuItem_Click);
            this.setStepsOUTMenuItem = MenuItem("Set OUT backlash steps", this.setStepsOUTMenuItem_Click);
            this.backlashMenuItem = new ToolStripMenuItem("Backlash", null, this.outEnabledMenuItem, this.outDisabledMenuItem,
                this.getStatusINMenuItem, this.getStatusOutMenuItem, this.setStepsINMenuItem, this.setStepsOUTMenuItem);

            this.getTemperaturePrecisionMenuItem = MenuItem("Get temperature precision", this.getTemperaturePrecisionMenuItem_Click);
            this.set05DegreesResolutionMenuItem = MenuItem("0.5 degrees", this.set05DegreesResolutionMenuItem_Click);
            this.set025DegreesResolutionMenuItem = MenuItem("0.25 degrees", this.set025DegreesResolutionMenuItem_Click);
            this.set0125DegreesResolutionMenuItem = MenuItem("0.125 degrees", this.set0125DegreesResolutionMenuItem_Click);
            this.set00625DegreesResolutionMenuItem = MenuItem("0.0625 degrees", this.set00625DegreesResolutionMenuItem_Click);
            this.temperatureMenuItem = new ToolStripMenuItem("Temperature", null, this.getTemperaturePrecisionMenuItem,
                this.set05DegreesResolutionMenuItem, this.set025DegreesResolutionMenuItem, this.set0125DegreesResolutionMenuItem,
                this.set00625DegreesResolutionMenuItem);

            this.getStatusOfDisplayMenuItem = MenuItem("Get display status", this.getStatusOfDisplayMenuItem_Click);
            this.enableLCDMenuItem = MenuItem("LCD enabled", null);
            this.disableLCDMenuItem = MenuItem("LCD disabled", null);
            this.SetLCDPage2000MenuItem = MenuItem("LCD page time 2s", null);
            this.SetLCDPage3000MenuItem = MenuItem("LCD page time 3s", null);
            this.SetLCDPage4000MenuItem = MenuItem("LCD page time 4s", null);
            this.enablelcdupdateonmoveMenuItem = MenuItem("Update LCD when moving", null);
            this.disablelcdupdateonmoveMenuItem = MenuItem("No LCD update when moving", null);
            this.displayMenuItem = new ToolStripMenuItem("Display", null, this.getStatusOfDisplayMenuItem, this.enableLCDMenuItem,
                this.disableLCDMenuItem, this.SetLCDPage2000MenuItem, this.SetLCDPage3000MenuItem, this.SetLCDPage4000MenuItem,
                this.enablelcdupdateonmoveMenuItem, this.disablelcdupdateonmoveMenuItem);

            this.enabledLoggingMenuItem = MenuItem("Error logging on", null);
            this.disabledLoggingMenuItem = MenuItem("Error logging off", null);
            this.enableTempLoggingMenuItem = MenuItem("Temperature logging on", null);
            this.disableTempLoggingMenuItem = MenuItem("Temperature logging off", null);
            this.enablePositionLoggingMenuItem = MenuItem("Position logging on", null);
            this.disablePositionLoggingMenuItem = MenuItem("Position logging off", null);
            this.loggingMenuItem = new ToolStripMenuItem("Logging", null, this.enabledLoggingMenuItem, this.disabledLoggingMenuItem,
                this.enableTempLoggingMenuItem, this.disableTempLoggingMenuItem, this.enablePositionLoggingMenuItem,
                this.disablePositionLoggingMenuItem);

            this.menuStrip1 = new MenuStrip();
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.fileMenuItem, this.presetsMenuItem, this.backlashMenuItem,
                this.temperatureMenuItem, this.displayMenuItem, this.loggingMenuItem });

            this.comboBoxComPort = Place(new ComboBox(), "", 10, 35, 160, 24);
            this.comboBoxComPort.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comportspeed = Place(new ListBox(), "", 180, 35, 90, 60);
            this.comportspeed.Items.AddRange(new object[] { "9600", "14400", "19200", "28800", "38400", "57600", "115200" });
            this.ConnectBtn = Place(new Button(), "Connect", 280, 35, 90, 26);
            this.ConnectBtn.Click += new EventHandler(this.ConnectBtn_Click);
            this.DisconnectBtn = Place(new Button(), "Disconnect", 280, 65, 90, 26);
            this.DisconnectBtn.Click += new EventHandler(this.DisconnectBtn_Click);
            this.Exitbtn = Place(new Button(), "Exit", 380, 35, 90, 26);
            this.Exitbtn.Click += new EventHandler(this.Exitbtn_Click);

            this.PositionTxtBx = Place(new TextBox(), "", 10, 110, 100, 24);
            this.SetPosition = Place(new Button(), "Set Position", 115, 108, 90, 26);
            this.SetPosition.Click += new EventHandler(this.SetPosition_Click);
            this.haltbtn = Place(new Button(), "Halt", 210, 108, 60, 26);
            this.haltbtn.Click += new EventHandler(this.haltbtn_Click);
            this.MaxPosTxBox = Place(new TextBox(), "", 280, 110, 100, 24);
            this.MaxPosTxBox.ReadOnly = true;
            this.jogBar = Place(new TrackBar(), "", 10, 145, 200, 45);
            this.jogBar.Minimum = -1;
            this.jogBar.Maximum = 1;
            this.jogBar.ValueChanged += new EventHandler(this.jogBar_ValueChanged);

            this.stepmodeListBox = Place(new ListBox(), "", 220, 145, 70, 60);
            this.stepmodeListBox.Items.AddRange(new object[] { "1", "2", "4", "8", "16", "32", "64", "128", "256" });
            this.ReverseDirectionChkBox = Place(new CheckBox(), "Reverse direction", 300, 145, 150, 22);
            this.ReverseDirectionChkBox.Checked = Properties.Settings.Default.ReverseDirSetting;
            this.ReverseDirectionChkBox.CheckedChanged += new EventHandler(this.ReverseDirectionChkBox_CheckedChanged);
            this.CoilPwrChkBox = Place(new CheckBox(), "Coil power", 300, 170, 150, 22);
            this.CoilPwrChkBox.Checked = Properties.Settings.Default.CoilPower;
            this.CoilPwrChkBox.CheckedChanged += new EventHandler(this.CoilPwrChkBox_CheckedChanged);
            this.CFChkBox = Place(new CheckBox(), "Celsius", 300, 195, 150, 22);
            this.CFChkBox.Checked = true;

            this.msSlowrb = Place(new RadioButton(), "Slow", 10, 20, 60, 22);
            this.msMedrb = Place(new RadioButton(), "Medium", 70, 20, 70, 22);
            this.msFastrb = Place(new RadioButton(), "Fast", 140, 20, 60, 22);
            this.updatemotorspeedonconnectChkBox = Place(new CheckBox(), "Send on connect", 10, 45, 150, 22);
            this.mSpeedgb = Place(new GroupBox(), "Motor speed", 10, 215, 210, 75);
            this.mSpeedgb.Controls.AddRange(new Control[] { this.msSlowrb, this.msMedrb, this.msFastrb, this.updatemotorspeedonconnectChkBox });
            this.TempOffsetTxtBox = Place(new TextBox(), "", 230, 225, 60, 24);
            this.TempOffsetTxtBox.Text = Properties.Settings.Default.TempOffset;
            this.TempOffsetTxtBox.DataBindings.Add(new Binding("Text", Properties.Settings.Default, "TempOffset", true, DataSourceUpdateMode.OnPropertyChanged));
            this.RefreshTempTimerChkBox = Place(new CheckBox(), "Refresh temperature", 300, 220, 170, 22);
            this.RefreshPositionTimerChkBox = Place(new CheckBox(), "Refresh position", 300, 245, 170, 22);

            this.StatusMsgBar = Place(new TextBox(), "", 10, 300, 460, 40);
            this.StatusMsgBar.Multiline = true;
            this.StatusMsgBar.ReadOnly = true;

            this.joggingTimer = new System.Windows.Forms.Timer(this.components);
            this.ClearStatusMsgTimer = new System.Windows.Forms.Timer(this.components);
            this.ClearStatusMsgTimer.Tick += new EventHandler(this.ClearStatusMsgTimer_Tick);
            this.PositionRefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.TempRefreshTimer = new System.Windows.Forms.Timer(this.components);

            this.ClientSize = new Size(480, 350);
            this.Controls.AddRange(new Control[] { this.comboBoxComPort, this.comportspeed, this.ConnectBtn, this.DisconnectBtn, this.Exitbtn,
                this.PositionTxtBx, this.SetPosition, this.haltbtn, this.MaxPosTxBox, this.jogBar, this.stepmodeListBox,
                this.ReverseDirectionChkBox, this.CoilPwrChkBox, this.CFChkBox, this.mSpeedgb, this.TempOffsetTxtBox,
                this.RefreshTempTimerChkBox, this.RefreshPositionTimerChkBox, this.StatusMsgBar, this.menuStrip1 });
            this.MainMenuStrip = this.menuStrip1;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Focuser";
            this.Text = "Gemini Focuser Pro";
            this.Load += new EventHandler(this.Focuser_Load);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the serial port and timers created with it, and
            // the tooltip added in setmytooltips.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
