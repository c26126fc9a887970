/*
 * The main window's shared state and the routines its handlers lean on. These cover logging under
 * a mutex, a message-pumping pause, timed status messages and enabling controls by connection
 * state. SendCommand is the single path to the controller: it takes sermutex, writes, reads up to
 * '#', strips the framing, and on a serial error closes the port and runs the disconnect handler.
 * ConnectBtn_Click opens a new port and reads the firmware, position and maximum in that order.
 * Each later handler sends only while the port is open and ConnectedState is set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using VelviFen.Properties;

namespace VelviFen
{
    /// <summary>
    /// The program's own state and the helpers, connect and list handlers the other pieces call.
    /// </summary>
    public partial class Focuser : Form
    {
        public CultureInfo thisCulture;
        public CultureInfo thisICCulture;
        public CultureInfo newCulture;
        public CultureInfo newICCulture;
        /// <summary>
        /// Errorlogfilename is the file LogMessageToFile appends to, and settingsfilename is the
        /// one LogSettingToFile appends to.
        /// </summary>
        public string Errorlogfilename;
        public string templogfilename;
        public string positionlogfilename;
        public string settingsfilename;
        public string myFocuserVer;
        public int stepmode;
        public int oldstepmode;
        public long maxIncrements;
        public int MotorSpeed;
        public float TempOffsetVal;
        public int ComPortBaudRate;
        public Color ConnectColor;
        public Color DisConnectColor;
        public ErrorLogPathName elogpathfrm;
        public bool myfp2m;
        public bool normalmode;
        public bool templogentries;
        public bool positionlogentries;
        public bool TempCompContinue;
        public DateTime TimeLastTempReading;
        public long updatedisplayintervalNotMoving;

        /// <summary>
        /// Appends a time-stamped line to the error log while logging is enabled.
        /// </summary>
        private void LogMessageToFile(string msg)
        {
            if (!LoggingEnabled)
                return;
            // logmutex makes concurrent callers write whole lines one after another. It is
            // released in finally, so a failed write does not leave it held.
            logmutex.WaitOne();
            try
            {
                // Each line starts with day/month/year and the time to the millisecond.
                // AppendAllText creates the file if it does not exist yet.
                File.AppendAllText(Errorlogfilename, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
            finally
            {
                logmutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Appends one line to the settings file that the save handler writes.
        /// </summary>
        private void LogSettingToFile(string setting)
        {
            // Unlike LogMessageToFile, this ignores LoggingEnabled and takes no mutex, so every
            // call writes a line.
            File.AppendAllText(settingsfilename, setting + Environment.NewLine);
        }

        /// <summary>
        /// Waits while the window keeps handling its messages, so a Halt click still gets through.
        /// </summary>
        private void PauseForTime(int seconds, int milliseconds)
        {
            // The seconds and milliseconds add up, so (2, 0) waits about two seconds. Each pass
            // sleeps 5 ms, giving roughly 400 passes.
            DateTime end = DateTime.Now.Add(new TimeSpan(0, 0, 0, seconds, milliseconds));
            while (DateTime.Now < end)
            {
                // DoEvents lets queued clicks and timer ticks run inside this loop, so other
                // handlers can execute before the pause ends.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Shows a status message that ClearStatusMsgTimer clears after StatusMsgClearDelay seconds.
        /// </summary>
        private void statusmsg(string text)
        {
            StatusMsgBar.Text = text;
            StatusMsgBar.Update();
            // Stopping before starting restarts the countdown, so the latest message gets the full
            // delay even if an earlier one was still showing.
            ClearStatusMsgTimer.Stop();
            ClearStatusMsgTimer.Start();
        }

        private void ClearStatusMsgTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the bar is cleared once per message rather than on
            // every later tick.
            ClearStatusMsgTimer.Stop();
            StatusMsgBar.Clear();
        }

        private void setmytooltips()
        {
            // Passing components ties the ToolTip to the form's container, so Dispose releases it
            // with the form.
            ToolTip tips = new ToolTip(components);
            tips.SetToolTip(comboBoxComPort, "Select the controller's serial port");
            tips.SetToolTip(comportspeed, "Select the serial port speed");
            tips.SetToolTip(ConnectBtn, "Connect to the controller");
            tips.SetToolTip(DisconnectBtn, "Disconnect from the controller");
            tips.SetToolTip(haltbtn, "Stop the focuser");
            tips.SetToolTip(SetPosition, "Set the controller's position to the value in the box, without moving");
            tips.SetToolTip(jogBar, "Move left to jog IN, right to jog OUT, centre to stop");
            tips.SetToolTip(stepmodeListBox, "Step mode");
        }

        /// <summary>
        /// Enables the controls for the connected or the disconnected state.
        /// </summary>
        private void SetConnectedControls(bool connected)
        {
            // When connected is true, these controls and the five menus are enabled, while
            // Connect, the port list and the speed list are disabled; false reverses all of them.
            // The Logging menu is not in the list, so its state is not touched here.
            foreach (Control c in new Control[] { DisconnectBtn, haltbtn, SetPosition, jogBar })
                c.Enabled = connected;
            foreach (ToolStripItem item in new ToolStripItem[] { fileMenuItem, presetsMenuItem, backlashMenuItem, temperatureMenuItem, displayMenuItem })
                item.Enabled = connected;
            ConnectBtn.Enabled = !connected;
            comboBoxComPort.Enabled = !connected;
            comportspeed.Enabled = !connected;
            ConnectBtn.BackColor = connected ? ConnectColor : Color.LightGreen;
            DisconnectBtn.BackColor = connected ? Color.LightGreen : DisConnectColor;
        }

        /// <summary>
        /// Puts the controls in their disconnected state.
        /// </summary>
        private void disableall()
        {
            SetConnectedControls(false);
        }

        /// <summary>
        /// One exchange with the controller, held under sermutex as every handler does. Returns the
        /// reply without its first character ("" for a set command or a bare '#'), or null after a
        /// serial error, which closes the port and runs the disconnect handler.
        /// </summary>
        private string SendCommand(string eventname, string command, bool reply)
        {
            RecString = "";
            try
            {
                // sermutex is held from here until ReleaseMutex, so a command and its reply are
                // never interleaved with another exchange.
                sermutex.WaitOne();
                // Discarding stale input first keeps a leftover reply from being read as the
                // answer to this command.
                serialPort1.DiscardInBuffer();
                if (Settings.Default.ControllerIsAMicro)
                {
                    // With a micro controller, DTR and RTS are raised before the write, and RTS is
                    // dropped again after the exchange.
                    serialPort1.DtrEnable = true;
                    serialPort1.RtsEnable = true;
                }
                serialPort1.Write(command);
                if (reply)
                    RecString = serialPort1.ReadTo("#");
                serialPort1.DiscardInBuffer();
                if (Settings.Default.ControllerIsAMicro)
                    serialPort1.RtsEnable = false;
                sermutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                sermutex.ReleaseMutex();
                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogMessageToFile(eventname + " Exception for command :" + command);
                LogMessageToFile(eventname + " Error message: " + ex);
                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                StatusMsgBar.Update();
                serialPort1.Close();
                // Invoke runs the disconnect handler on the window's thread. The null return tells
                // the caller to stop, since the port is now closed.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
                return null;
            }
            if (RecString == "")
                return "";
            // Worked example: a reply of "P5000" becomes "P5000#", and Substring(1, 4) then
            // returns "5000". Appending '#' first makes the length arithmetic drop the first
            // character only.
            RecString += "#";
            LogMessageToFile(eventname + " response = " + RecString);
            return RecString.Substring(1, RecString.Length - 2);
        }

        /// <summary>
        /// Opens the chosen port, then reads the firmware revision, the position and the max steps.
        /// DisconnectBtn_Click disposes the port, so every connect opens a new SerialPort.
        /// </summary>
        private void ConnectBtn_Click(object sender, EventArgs e)
        {
            const string eventname = "Connect:";
            LogMessageToFile(eventname + " =START=========================================================");
            // With no port selected, the method returns before touching settings or the port.
            if (comboBoxComPort.SelectedItem == null)
            {
                statusmsg("Error - No Serial port selected");
                return;
            }
            ComPortName = comboBoxComPort.SelectedItem.ToString();
            Settings.Default.ComPortString = ComPortName;
            Settings.Default.Save();
            // A new SerialPort is built on each connect with the current baud rate from the speed
            // list.
            serialPort1 = new SerialPort(ComPortName, ComPortBaudRate);
            // ReadTimeOutWait is in seconds and ReadTimeout is in milliseconds, so a setting of 5
            // gives a 5000 ms wait for each reply.
            serialPort1.ReadTimeout = Convert.ToInt32(Settings.Default.ReadTimeOutWait) * 1000;
            try
            {
                // If Open fails, the method returns before ConnectedState is set, so the controls
                // stay in their disconnected state.
                serialPort1.Open();
            }
            catch (Exception ex)
            {
                LogMessageToFile(eventname + " Cannot open " + ComPortName + ": " + ex);
                statusmsg("Error: Cannot open " + ComPortName);
                return;
            }
            StatusMsgBar.Text = "Connecting to " + ComPortName;
            StatusMsgBar.Update();
            // The pause pumps messages, so the window stays responsive for the DelayOnConnect
            // seconds before the first command is sent.
            PauseForTime(Convert.ToInt32(Settings.Default.DelayOnConnect), 0);
            // Both flags are set before the first exchange, because the handlers gate their sends
            // on ConnectedState.
            ConnectedState = true;
            Disconnected = false;

            getControllerFirmwareRev();
            // A serial error during the firmware read closes the port or clears the state.
            // Checking both flags stops the connect there without enabling any controls.
            if (!serialPort1.IsOpen || !ConnectedState)
                return;
            ArduinoFirmwareRev = ControllerFirmwareRev;
            // The position is read with ":00#" and the maximum with ":08#". A null from either
            // means SendCommand has already disconnected.
            string position = SendCommand(eventname, ":00#", true);
            if (position == null)
                return;
            string maxsteps = SendCommand(eventname, ":08#", true);
            if (maxsteps == null)
                return;
            try
            {
                focuserpos = Convert.ToInt64(position);
                maxSteps = Convert.ToInt64(maxsteps);
            }
            catch (FormatException)
            {
                // On a bad number, the fields keep their previous values, which are still shown
                // and the controls still enabled.
                LogMessageToFile(eventname + " Error converting position or max steps: " + position + " " + maxsteps);
            }
            PositionTxtBx.Text = focuserpos.ToString();
            MaxPosTxBox.Text = maxSteps.ToString();
            SetConnectedControls(true);
            StatusMsgBar.Text = "Connected to " + ComPortName + ": Controller version " + ControllerFirmwareRev;
            StatusMsgBar.Update();
            LogMessageToFile(eventname + " =END===========================================================");
        }

        private void comportspeed_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list holds rate strings, so "115200" gives 115200. With nothing selected,
            // SelectedItem is null and Convert.ToInt32 yields 0.
            ComPortBaudRate = Convert.ToInt32(comportspeed.SelectedItem);
            Settings.Default.ComPortSpeed = ComPortBaudRate;
            Settings.Default.Save();
        }

        /// <summary>
        /// Skipped while updatingstepmodelistbox is set, as the save handler shows the controller's
        /// mode in the list without sending it back.
        /// </summary>
        private void stepmodeListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingstepmodelistbox)
                return;
            // The list holds the strings "1" to "256". Choosing "16", for example, stores 16 and
            // sends ":3016#" with no reply expected.
            stepmode = Convert.ToInt32(stepmodeListBox.SelectedItem);
            Settings.Default.SteppingMode = stepmode;
            Settings.Default.Save();
            if (serialPort1.IsOpen && ConnectedState)
                SendCommand("stepmode:", ":30" + stepmode + "#", false);
        }

        private void ReverseDirectionChkBox_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is saved even when disconnected, and ":141#" or ":140#" is sent only
            // while connected.
            Settings.Default.ReverseDirSetting = ReverseDirectionChkBox.Checked;
            Settings.Default.Save();
            if (serialPort1.IsOpen && ConnectedState)
                SendCommand("ReverseDirection:", ReverseDirectionChkBox.Checked ? ":141#" : ":140#", false);
        }

        private void CoilPwrChkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Like reverse direction, this saves first and then sends ":121#" or ":120#" only
            // while connected.
            Settings.Default.CoilPower = CoilPwrChkBox.Checked;
            Settings.Default.Save();
            if (serialPort1.IsOpen && ConnectedState)
                SendCommand("CoilPower:", CoilPwrChkBox.Checked ? ":121#" : ":120#", false);
        }

        private void Exitbtn_Click(object sender, EventArgs e)
        {
            if (serialPort1.IsOpen)
                serialPort1.Close();
            // The window position is saved before Close, so the next start can place the form
            // where it was.
            Settings.Default.FormLocation = Location;
            Settings.Default.Save();
            Close();
        }
    }
}
