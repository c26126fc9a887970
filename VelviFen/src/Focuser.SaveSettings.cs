using System;
using System.Windows.Forms;

namespace VelviFen {
    partial class Focuser {
        /// <summary>
        /// Writes controller and application settings as "Key=value" lines through
        /// LogSettingToFile, with progress written to the log. It sends nothing unless the port is
        /// open and ConnectedState is true. It writes nothing unless the controller reports it is
        /// stopped and the user presses OK. Each controller value is read fresh, shown in its
        /// control, and then written. A port error at any step closes the port, runs the disconnect
        /// handler and stops with only the lines written so far.
        /// </summary>
        private void saveToFileMenuItem_Click(object sender, System.EventArgs e) {
            // Prefix for the error-log lines written by the catch blocks below.
            string retStr = "savesettings:";
            LogMessageToFile("====================================================");
            LogMessageToFile("SAVE SETTINGS TO FILENAME " + settingsfilename);
            LogMessageToFile("=START==============================================");
            if (serialPort1.IsOpen) { // is the Serial port open, if not don't execute 
                LogMessageToFile("savesettings: Serial Port is Open");
                // The port can be open while ConnectedState is false; both must hold before
                // anything is sent.
                if (ConnectedState) {
                    LogMessageToFile("savesettings: ConnectedState is true");

                    // need to check if the focuser is moving first
                    // if it is not then issue the command to get and write the settings to file

                    LogMessageToFile("savesettings: Check if moving");

                    // Asks whether the focuser is moving. The reply must be a number, with zero
                    // meaning stopped.
                    String command = ":01#";
                    // Every exchange keeps this order while holding sermutex: clear stale input,
                    // raise the control lines when ControllerIsAMicro is set, send, read up to
                    // '#', clear what follows, drop RTS, release. Each path out must release the
                    // mutex exactly once: the try releases it after the read, and each catch
                    // releases it on failure. A statement that can throw placed after the
                    // ReleaseMutex call would make the catch release a mutex this thread no longer
                    // owns, and that throws.
                    try {
                        // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                        // mutex section start

                        sermutex.WaitOne();
                        // Clearing the input first means ReadTo can return only bytes sent after
                        // this command, not a leftover reply from an earlier exchange.
                        serialPort1.DiscardInBuffer();
                        // When ControllerIsAMicro is set, DTR and RTS are raised before each
                        // command. Only RTS is dropped after the reply, so DTR stays asserted
                        // between exchanges.
                        if (Properties.Settings.Default.ControllerIsAMicro) {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);

                        // ReadTo blocks until '#' arrives. If the port's read timeout passes
                        // first, it throws the TimeoutException handled below. The returned text
                        // never contains the '#'.
                        RecString = serialPort1.ReadTo("#");
                        // Clearing again after the read drops anything the controller sent after
                        // the '#', so it cannot show up in the next exchange.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro) {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                        // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                        // mutex section end

                    } catch (TimeoutException t) {
                        // The catches go from specific to general; C# rejects a TimeoutException
                        // or IOException catch placed after catch (System.Exception). Each catch
                        // releases the mutex, because the try's own ReleaseMutex is skipped once
                        // an earlier statement throws.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                        LogMessageToFile(retStr + " Error message: " + t);
                        LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                        LogMessageToFile(retStr + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                        StatusMsgBar.Update();
                        // The port is closed before the disconnect handler runs, so that handler
                        // always finds it closed.
                        serialPort1.Close();
                        // Control.Invoke with an EventHandler calls DisconnectBtn_Click with this
                        // form as sender and EventArgs.Empty, like a button click.
                        this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                        // This check is outside the dialog switch, so return is what stops the
                        // method here. No settings line has been written yet.
                        return;
                    } catch (System.IO.IOException x) {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(retStr + " IO Exception for command :" + command);
                        LogMessageToFile(retStr + " Error message: " + x);
                        LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                        LogMessageToFile(retStr + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                        return;
                    } catch (System.Exception x) {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(retStr + " Exception for command :" + command);
                        LogMessageToFile(retStr + " Error message: " + x);
                        LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                        LogMessageToFile(retStr + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                        return;
                    }
                    // An empty reply means the controller sent only '#'. That case skips parsing
                    // and takes the else branch at the end, so no dialog appears.
                    if (RecString != "") {
                        // ReadTo drops the '#' terminator, so it is appended again and
                        // Substring(1, Length - 2) then removes the first character and that '#'.
                        // Example: the controller sends "X1234#", ReadTo returns "X1234", the
                        // padded "X1234#" has length 6, and Substring(1, 4) gives "1234". A
                        // one-character reply "X" becomes "X#" and gives an empty string, which
                        // Convert.ToInt32 rejects with a FormatException.
                        RecString = RecString + "#";
                        LogMessageToFile("savesettings: response = " + RecString);

                        //remove start and stop characters from return string
                        string response = RecString.Substring(1, (RecString.Length - 2));

                        try {
                            // Any nonzero value counts as moving. A non-numeric reply throws
                            // FormatException, which is caught at the end of this try.
                            ismoving = (Convert.ToInt32(response) != 0);

                            if (ismoving == false) {

                                DialogResult resultDiag;
                                // With OKCancel, closing the dialog with the window's close button
                                // also returns Cancel, so the two cases cover every result.
                                resultDiag = MessageBox.Show("Press OK to continue or Cancel to abort", "StarFocuserPro", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                                switch (resultDiag) {

                                    case DialogResult.OK:

                                        LogMessageToFile("=START==============================================");
                                        LogMessageToFile("savesettings: Save settings to file: Saving");
                                        StatusMsgBar.Text = "Getting focuser settings and saving to file, please wait";
                                        StatusMsgBar.Update();

                                        LogMessageToFile("savesettings: Save settings to file: Header Type");
                                        // No settings line is written before this point, so Cancel
                                        // and every earlier failure leave none of these lines. The
                                        // "--" lines come first, as a header and section titles
                                        // ahead of the key=value pairs.
                                        LogSettingToFile("--myFocuserPro2=1");

                                        LogMessageToFile("savesettings: Save settings to file: Controller Settings");
                                        LogSettingToFile("--myFocuserPro2 Controller Settings");
                                        // Both values are written as held in memory; no command
                                        // asks the controller for them here.
                                        LogSettingToFile("--Controller Firmware: " + ArduinoFirmwareRev);
                                        LogSettingToFile("--Application Version: " + myFocuserVer);

                                        // Get POSITION 
                                        try {
                                            StatusMsgBar.Text = "Get Position";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: Get Position");

                                            // Every setting from here follows the same shape: send
                                            // a command, strip the reply, update the matching
                                            // control, then write one "Key=value" line.
                                            command = ":00#";
                                            try {
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section start

                                                sermutex.WaitOne();
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.DtrEnable = true;
                                                    serialPort1.RtsEnable = true;
                                                }
                                                serialPort1.Write(command);

                                                RecString = serialPort1.ReadTo("#");
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.RtsEnable = false;
                                                }
                                                sermutex.ReleaseMutex();
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section end

                                            } catch (TimeoutException t) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + t);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                // Inside the OK case, break leaves the whole switch,
                                                // not just this step. Every setting after this point
                                                // is skipped, and the lines already passed to
                                                // LogSettingToFile stay as written, so the output
                                                // holds only part of the keys. The same holds for
                                                // every break further down in this case.
                                                break;
                                            } catch (System.IO.IOException x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " IO Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            } catch (System.Exception x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            }
                                            // With an empty reply the position box is not updated
                                            // and focuserpos keeps its earlier value, which is
                                            // still written below.
                                            if (RecString != "") {
                                                RecString = RecString + "#";
                                                LogMessageToFile("savesettings: response = " + RecString);

                                                //remove start and stop characters from return string
                                                response = RecString.Substring(1, (RecString.Length - 2));

                                                // Position is parsed as Int32 here; max steps is
                                                // parsed as Int64 further down. A reply outside the
                                                // Int32 range throws OverflowException. That and a
                                                // FormatException both reach the outer catch below,
                                                // because the inner catch covers only the serial
                                                // exchange.
                                                focuserpos = Convert.ToInt32(response);
                                                PositionTxtBx.Text = focuserpos.ToString();
                                                PositionTxtBx.Update();
                                            } else {
                                                StatusMsgBar.Text = "Get Position - No response from controller";
                                                StatusMsgBar.Update();
                                                LogMessageToFile("savesettings: No response from controller");
                                            }
                                        } catch (Exception error) {
                                            // This catch sees failures to convert the reply, not
                                            // port errors. Breaking here stops the save after the
                                            // application-version line, before any Position line.
                                            LogMessageToFile("savesettings: Save settings to file: ERROR GETTING 08# FROM CONTROLLER\n" + error);
                                            StatusMsgBar.Text = "Error reading from serial port";
                                            StatusMsgBar.Update();
                                            break;
                                        }

                                        LogMessageToFile("savesettings: Save settings to file: Position");
                                        // focuserpos is written even after an empty reply, so the
                                        // file can hold a position from before this save.
                                        LogSettingToFile("Position=" + focuserpos.ToString());


                                        LogMessageToFile("savesettings: Save settings to file: Get MaxSteps");
                                        try {
                                            // Same outer catch as position, so a bad reply stops
                                            // the save after the Position line.
                                            command = ":08#";
                                            try {
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section start

                                                sermutex.WaitOne();
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.DtrEnable = true;
                                                    serialPort1.RtsEnable = true;
                                                }
                                                serialPort1.Write(command);

                                                RecString = serialPort1.ReadTo("#");
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.RtsEnable = false;
                                                }
                                                sermutex.ReleaseMutex();
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section end

                                            } catch (TimeoutException t) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + t);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            } catch (System.IO.IOException x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " IO Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            } catch (System.Exception x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            }
                                            if (RecString != "") {
                                                RecString = RecString + "#";
                                                LogMessageToFile("savesettings: response = " + RecString);

                                                //remove start and stop characters from return string
                                                response = RecString.Substring(1, (RecString.Length - 2));

                                                // Parsed as Int64, so replies beyond the Int32 range
                                                // are accepted here.
                                                maxSteps = Convert.ToInt64(response);
                                                MaxPosTxBox.Text = maxSteps.ToString();
                                                MaxPosTxBox.Update();
                                                StatusMsgBar.Text = "maxsteps = " + maxSteps.ToString();
                                                StatusMsgBar.Update();
                                                LogMessageToFile("savesettings: maxsteps = " + maxSteps.ToString());
                                            } else {
                                                StatusMsgBar.Text = "Get Max Steps - No response from controller";
                                                StatusMsgBar.Update();
                                                LogMessageToFile("savesettings: No response from controller");
                                            }
                                        } catch (Exception error) {
                                            LogMessageToFile("savesettings: Save settings to file: ERROR GETTING 08# FROM CONTROLLER\n" + error);
                                            StatusMsgBar.Text = "Error reading from serial port";
                                            StatusMsgBar.Update();
                                            // A bad max-steps reply ends the save here, after the
                                            // Position line and before MaxSteps.
                                            break;
                                        }

                                        LogMessageToFile("savesettings: Save settings to file: Position");
                                        // Written from maxSteps, so an empty reply writes the
                                        // value held before this save.
                                        LogSettingToFile("MaxSteps=" + maxSteps.ToString());

                                        // Get stepmode STEPMODE - returns value in (:29#) decimal
                                        LogMessageToFile("savesettings: Save settings to file: Get StepMode");
                                        // tsmode is assigned only after a good reply. The file
                                        // uses stepmode, which otherwise keeps its earlier value.
                                        int tsmode;
                                        try {
                                            LogMessageToFile("savesettings: Get Stepmode");
                                            StatusMsgBar.Text = "Get StepMode";
                                            StatusMsgBar.Update();

                                            command = ":29#";
                                            try {
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section start

                                                sermutex.WaitOne();
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.DtrEnable = true;
                                                    serialPort1.RtsEnable = true;
                                                }
                                                serialPort1.Write(command);

                                                RecString = serialPort1.ReadTo("#");
                                                serialPort1.DiscardInBuffer();
                                                if (Properties.Settings.Default.ControllerIsAMicro) {
                                                    serialPort1.RtsEnable = false;
                                                }
                                                sermutex.ReleaseMutex();
                                                // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                                // mutex section end

                                            } catch (TimeoutException t) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + t);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            } catch (System.IO.IOException x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " IO Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            } catch (System.Exception x) {
                                                sermutex.ReleaseMutex();
                                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                LogMessageToFile(retStr + " Exception for command :" + command);
                                                LogMessageToFile(retStr + " Error message: " + x);
                                                LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                                LogMessageToFile(retStr + " Comport will be disconnected");
                                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                                StatusMsgBar.Update();
                                                serialPort1.Close();
                                                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                                break;
                                            }
                                            if (RecString != "") {
                                                RecString = RecString + "#";
                                                LogMessageToFile("savesettings: response = " + RecString);

                                                //remove start and stop characters from return string
                                                response = RecString.Substring(1, (RecString.Length - 2));

                                                // The step-mode reply is the step divisor shown in
                                                // the case comments, e.g. 16 for 1/16. The list
                                                // index is its base-2 logarithm: 1 maps to 0, 16 to
                                                // 4 and 256 to 8.
                                                tsmode = Convert.ToInt32(response);
                                                stepmode = tsmode;
                                                LogMessageToFile("savesettings: stepmode = " + tsmode.ToString());


                                                // use a flag to prevent the stepmode to be changed on the focuser before 
                                                // the selection has been changed
                                                stepmodeListBox.Enabled = false;
                                                // The flag and the disabled list box cover only the
                                                // SelectedIndex assignment below. Both are restored
                                                // straight after the switch, and every case of the
                                                // switch, including the default, reaches that point.
                                                updatingstepmodelistbox = true;

                                                switch (tsmode) {
                                                    case 1:                                 // Full
                                                        this.stepmodeListBox.SelectedIndex = 0;
                                                        break;
                                                    case 2:                                 // Half
                                                        this.stepmodeListBox.SelectedIndex = 1;
                                                        break;
                                                    case 4:                                 // 1/4
                                                        this.stepmodeListBox.SelectedIndex = 2;
                                                        break;
                                                    case 8:                                 // 1/8
                                                        this.stepmodeListBox.SelectedIndex = 3;
                                                        break;
                                                    case 16:                                // 1/16
                                                        this.stepmodeListBox.SelectedIndex = 4;
                                                        break;
                                                    case 32:                                // 1/32
                                                        this.stepmodeListBox.SelectedIndex = 5;
                                                        break;
                                                    case 64:                                // 1/64
                                                        this.stepmodeListBox.SelectedIndex = 6;
                                                        break;
                                                    case 128:                               // 1/128
                                                        this.stepmodeListBox.SelectedIndex = 7;
                                                        break;
                                                    case 256:                               // 1/256
                                                        this.stepmodeListBox.SelectedIndex = 8;
                                                        break;
                                                    // An unlisted value such as 3 selects index 0
                                                    // (Full). stepmode still keeps the raw 3, and that
                                                    // raw value is what the file records.
                                                    default:
                                                        this.stepmodeListBox.SelectedIndex = 0;
                                                        break;
                                                }

                                                // revert flag
                                                updatingstepmodelistbox = false;
                                                stepmodeListBox.Enabled = true;
                                            } else {
                                                StatusMsgBar.Text = "Get Step Mode - No response from controller";
                                                StatusMsgBar.Update();
                                                LogMessageToFile("savesettings: No response from controller");
                                            }
                                        } catch (Exception error) {
                                            LogMessageToFile("savesettings: Save settings to file: ERROR GETTING 29# FROM CONTROLLER\n" + error);
                                            StatusMsgBar.Text = "Error reading from serial port";
                                            StatusMsgBar.Update();
                                            // A bad step-mode reply ends the save here, after the
                                            // MaxSteps line and before StepMode.
                                            break;
                                        }

                                        LogMessageToFile("savesettings: Save settings to file: Position");
                                        // Written from stepmode, not from the list box, so the
                                        // file keeps the controller's value even when the list
                                        // shows the default. With an empty reply, stepmode keeps
                                        // its value from before this save.
                                        LogSettingToFile("StepMode=" + stepmode.ToString());

                                        LogMessageToFile("savesettings: Save settings to file: Get ReverseDirection");
                                        bool bval;

                                        // Get ReverseDirection
                                        command = ":13#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                // Int16 accepts -32768 to 32767. Zero means off; any
                                                // other value means on.
                                                Int16 val = Convert.ToInt16(response);
                                                // The handler is detached before Checked is set, so
                                                // this change made by the code does not run
                                                // ReverseDirectionChkBox_CheckedChanged; it is
                                                // attached again afterwards. The Int16 conversion
                                                // runs first, so a bad reply throws before the
                                                // handler is removed and never leaves it detached.
                                                // Keep the -= and += paired: a missing += leaves
                                                // user clicks unhandled, and an extra += runs the
                                                // handler twice per click.
                                                this.ReverseDirectionChkBox.CheckedChanged -= new System.EventHandler(this.ReverseDirectionChkBox_CheckedChanged);
                                                ReverseDirectionChkBox.Enabled = false;
                                                string valueString;
                                                if (val == 0) {
                                                    ReverseDirectionChkBox.Checked = false;
                                                    valueString = "False";
                                                } else {
                                                    ReverseDirectionChkBox.Checked = true;
                                                    valueString = "True";
                                                }
                                                ReverseDirectionChkBox.Enabled = true;
                                                this.ReverseDirectionChkBox.CheckedChanged += new System.EventHandler(this.ReverseDirectionChkBox_CheckedChanged);
                                                StatusMsgBar.Text = "Reverse Direction = " + valueString;
                                                StatusMsgBar.Update();
                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: ReceiveString raw response for getreversedirection is invalid: 13#: " + RecString + "\n" + ex);
                                                StatusMsgBar.Text = "WARNING: Invalid response for getreversedirection: GR# " + RecString;
                                                StatusMsgBar.Update();
                                                // A non-numeric reply ends the save here, so the
                                                // output stops after the StepMode line with no
                                                // ReverseDirection line.
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Reverse Direction - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        // The file value is read back from the checkbox, not from
                                        // the reply. With an empty reply, the file records
                                        // whatever the box showed before this save. After a good
                                        // reply, any nonzero value is written as True.
                                        bval = ReverseDirectionChkBox.Checked;
                                        LogSettingToFile("ReverseDirection=" + bval.ToString());

                                        // Get COil Power 
                                        LogMessageToFile("Save settings to file: Get CoilPower");
                                        command = ":11#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                // Same rule as reverse direction: zero is off, any
                                                // other value is on.
                                                Int16 val = Convert.ToInt16(response);
                                                // Same detach, set and reattach pattern as the
                                                // reverse-direction box, here for
                                                // CoilPwrChkBox_CheckedChanged. The conversion above
                                                // again runs before the handler is removed.
                                                this.CoilPwrChkBox.CheckedChanged -= new System.EventHandler(this.CoilPwrChkBox_CheckedChanged);
                                                CoilPwrChkBox.Enabled = false;
                                                string valueString;
                                                if (val == 0) {
                                                    CoilPwrChkBox.Checked = false;
                                                    valueString = "False";
                                                } else {
                                                    CoilPwrChkBox.Checked = true;
                                                    valueString = "True";

                                                }
                                                CoilPwrChkBox.Enabled = true;
                                                this.CoilPwrChkBox.CheckedChanged += new System.EventHandler(this.CoilPwrChkBox_CheckedChanged);
                                                StatusMsgBar.Text = "Coil Power = " + valueString;
                                                StatusMsgBar.Update();
                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: ReceiveString raw response for getcoilpower is invalid: 11#: " + RecString + "\n" + ex);
                                                StatusMsgBar.Text = "WARNING: Invalid response for getcoilpower: 11# " + RecString;
                                                StatusMsgBar.Update();
                                                // A non-numeric reply ends the save here, after the
                                                // ReverseDirection line and before CoilPower.
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Coil Power - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        // As with reverse direction, the written value comes from
                                        // the checkbox, so an empty reply writes the earlier state
                                        // and any nonzero reply writes True.
                                        bval = CoilPwrChkBox.Checked;
                                        LogSettingToFile("CoilPower=" + bval.ToString());

                                        LogMessageToFile("savesettings: Save settings to file: DisplayMode");
                                        // Display mode comes from CFChkBox alone, with no command
                                        // sent. Checked writes C; unchecked writes F.
                                        if (CFChkBox.Checked == true) {
                                            LogSettingToFile("DisplayMode=C");
                                        } else {
                                            LogSettingToFile("DisplayMode=F");
                                        }

                                        LogMessageToFile("savesettings: Save settings to file: LCDPageDisplayTime");
                                        // Gets LCDPageDisplayTime from FOCUSER
                                        command = ":34#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                // Parsed as Int64. Only 2, 3 and 4 tick one of the
                                                // 2000, 3000 and 4000 menu items. Any other value
                                                // leaves the menu ticks unchanged but is still
                                                // written to the file as received.
                                                updatedisplayintervalNotMoving = Convert.ToInt64(response);
                                                StatusMsgBar.Text = "Get updatedisplayintervalNotMoving = " + updatedisplayintervalNotMoving.ToString();
                                                StatusMsgBar.Update();

                                                switch (updatedisplayintervalNotMoving) {
                                                    case 2:
                                                        SetLCDPage2000MenuItem.Checked = true;
                                                        SetLCDPage3000MenuItem.Checked = false;
                                                        SetLCDPage4000MenuItem.Checked = false;
                                                        break;
                                                    case 3:
                                                        SetLCDPage2000MenuItem.Checked = false;
                                                        SetLCDPage3000MenuItem.Checked = true;
                                                        SetLCDPage4000MenuItem.Checked = false;
                                                        break;
                                                    case 4:
                                                        SetLCDPage2000MenuItem.Checked = false;
                                                        SetLCDPage3000MenuItem.Checked = false;
                                                        SetLCDPage4000MenuItem.Checked = true;
                                                        break;
                                                }
                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: RECEIVESTRING RAW RESPONSE FOR UPDATELCDPAGETIME IS INVALID: 34#: " + RecString + "\n" + ex);
                                                StatusMsgBar.Text = "WARNING: Invalid response for updatelcdpagetime: 34# " + RecString;
                                                StatusMsgBar.Update();
                                                // A non-numeric reply ends the save here, after the
                                                // DisplayMode line and before LCDPageDisplayTime.
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get LCD Page Display Time - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        // Written from the field, so an empty reply writes the
                                        // value held before this save.
                                        LogSettingToFile("LCDPageDisplayTime=" + updatedisplayintervalNotMoving.ToString());

                                        LogMessageToFile("savesettings: Save settings to file: StepSizeEnabled");
                                        command = ":32#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                bool blocalstepsizeenabled;
                                                // Only the exact text "1" counts as enabled. "0",
                                                // "01", " 1" or any other text are stored as
                                                // disabled. Nothing in this block parses a number.
                                                if (response == "1") {
                                                    blocalstepsizeenabled = true;
                                                    // This changes the setting in memory only. It
                                                    // reaches storage when Settings.Default.Save runs,
                                                    // which happens only after the
                                                    // temperature-compensation reply further down
                                                    // parses.
                                                    Properties.Settings.Default.EnableStepSize = true;
                                                } else {
                                                    blocalstepsizeenabled = false;
                                                    Properties.Settings.Default.EnableStepSize = false;
                                                }
                                                StatusMsgBar.Text = "Stepsize Enabled = " + blocalstepsizeenabled.ToString();
                                                StatusMsgBar.Update();
                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: RECEIVESTRING RAW RESPONSE FOR IS STEPSIZE ENABLED? IS INVALID: 32#: " + RecString + "\n" + ex);
                                                StatusMsgBar.Text = "WARNING: Invalid response for is stepsize enabled?: 32# " + RecString;
                                                StatusMsgBar.Update();
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Step Size Enabled - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        LogMessageToFile("savesettings: 32 command processed");
                                        // The file value is read back from the setting, so an
                                        // empty reply writes the setting as it stood before.
                                        bool local = Properties.Settings.Default.EnableStepSize;
                                        LogSettingToFile("StepSizeEnabled=" + local.ToString());

                                        LogMessageToFile("savesettings: Save settings to file: StepSize");
                                        command = ":33#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            // Step size is stored as the raw reply text without
                                            // parsing, so everything after the first character is
                                            // written unchanged.
                                            Properties.Settings.Default.StepSize = response;
                                        } else {
                                            StatusMsgBar.Text = "Get StepSize - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        LogMessageToFile("savesettings: 33 command processed");
                                        // An empty reply leaves StepSize as it was, and that
                                        // earlier value is written.
                                        LogSettingToFile("StepSize=" + Properties.Settings.Default.StepSize.ToString());

                                        LogMessageToFile("savesettings: TempResolution");
                                        command = ":21#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                int templocalchbox = Convert.ToInt32(response);
                                                StatusMsgBar.Text = "Temperature probe resolution = " + templocalchbox.ToString();
                                                StatusMsgBar.Update();
                                                // Replies 9 to 12 tick the 0.5, 0.25, 0.125 and
                                                // 0.0625 degree items. Any other value ticks the 0.5
                                                // item, so the file then records 9 rather than the
                                                // value received.
                                                switch (templocalchbox) {

                                                    case 9:
                                                        this.set05DegreesResolutionMenuItem.Checked = true;
                                                        this.set025DegreesResolutionMenuItem.Checked = false;
                                                        this.set0125DegreesResolutionMenuItem.Checked = false;
                                                        this.set00625DegreesResolutionMenuItem.Checked = false;
                                                        StatusMsgBar.Text += "  (0.5degrees)";
                                                        break;
                                                    case 10:
                                                        this.set05DegreesResolutionMenuItem.Checked = false;
                                                        this.set025DegreesResolutionMenuItem.Checked = true;
                                                        this.set0125DegreesResolutionMenuItem.Checked = false;
                                                        this.set00625DegreesResolutionMenuItem.Checked = false;
                                                        StatusMsgBar.Text += "  (0.25degrees)";
                                                        break;
                                                    case 11:
                                                        this.set05DegreesResolutionMenuItem.Checked = false;
                                                        this.set025DegreesResolutionMenuItem.Checked = false;
                                                        this.set0125DegreesResolutionMenuItem.Checked = true;
                                                        this.set00625DegreesResolutionMenuItem.Checked = false;
                                                        StatusMsgBar.Text += "  (0.125degrees)";
                                                        break;
                                                    case 12:
                                                        this.set05DegreesResolutionMenuItem.Checked = false;
                                                        this.set025DegreesResolutionMenuItem.Checked = false;
                                                        this.set0125DegreesResolutionMenuItem.Checked = false;
                                                        this.set00625DegreesResolutionMenuItem.Checked = true;
                                                        StatusMsgBar.Text += "  (0.0625degrees)";
                                                        break;
                                                    default:
                                                        this.set05DegreesResolutionMenuItem.Checked = true;
                                                        this.set025DegreesResolutionMenuItem.Checked = false;
                                                        this.set0125DegreesResolutionMenuItem.Checked = false;
                                                        this.set00625DegreesResolutionMenuItem.Checked = false;
                                                        break;
                                                }
                                                StatusMsgBar.Update();
                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: RECEIVESTRING RAW  RESPONSE FOR GET TEMPRESOLUTION IS INVALID: 21#: " + RecString + "\n" + ex);
                                                StatusMsgBar.Text = "WARNING: Invalid response for get tempresolution: 21# " + RecString;
                                                // Unlike the other reply checks in this case, a bad
                                                // reply here does not break out. The save goes on,
                                                // and the file value comes from whichever resolution
                                                // item was already ticked.
                                                StatusMsgBar.Update();
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Temperature Precision - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        LogMessageToFile("savesettings: 21 command processed");
                                        // Starts at 9, so the file still records 9 when no
                                        // resolution item is ticked. Example: reply 11 ticks the
                                        // 0.125 item and writes TempResolution=11; reply 7 ticks
                                        // the 0.5 item and writes TempResolution=9.
                                        int tempres = 9;
                                        if (set05DegreesResolutionMenuItem.Checked == true) {
                                            tempres = 9;
                                        } else if (set025DegreesResolutionMenuItem.Checked == true) {
                                            tempres = 10;
                                        } else if (set0125DegreesResolutionMenuItem.Checked == true) {
                                            tempres = 11;
                                        } else if (set00625DegreesResolutionMenuItem.Checked == true) {
                                            tempres = 12;
                                        }

                                        LogSettingToFile("TempResolution=" + tempres.ToString());


                                        LogMessageToFile("savesettings: UpdateLCDWhenMoving");
                                        command = ":62#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);

                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                // Zero means disabled; any other value means
                                                // enabled.
                                                int templocalchbox = Convert.ToInt32(response);
                                                StatusMsgBar.Text = "Status of update position on LCD when moving = ";
                                                if (templocalchbox == 0) {
                                                    StatusMsgBar.Text += "disabled";
                                                } else {
                                                    StatusMsgBar.Text += "enabled";
                                                }
                                                StatusMsgBar.Update();

                                                if (templocalchbox == 0) {
                                                    this.enablelcdupdateonmoveMenuItem.Checked = false;
                                                    this.disablelcdupdateonmoveMenuItem.Checked = true;
                                                } else {
                                                    this.enablelcdupdateonmoveMenuItem.Checked = true;
                                                    this.disablelcdupdateonmoveMenuItem.Checked = false;
                                                }

                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: RECEIVESTRING RAW RESPONSE FOR GET DISPLAYLCDPOSWHENMOVING STATUS IS INVALID: 62#: "
                                                    + RecString + "\n" + ex);
                                                // The warning is added after the status text already
                                                // shown rather than replacing it.
                                                StatusMsgBar.Text = StatusMsgBar.Text + Environment.NewLine +
                                                    "WARNING: Invalid response for get DisplayLCDposWhenMoving status: 62# " + RecString;
                                                StatusMsgBar.Update();
                                                // A non-numeric reply ends the save here, after the
                                                // TempResolution line and before
                                                // UpdateLCDWhenMoving.
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Update LCD When Moving Status - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        LogMessageToFile("savesettings: 62 command processed");
                                        // The file value follows the enable menu item, so an empty
                                        // reply writes whatever that item showed before.
                                        if (enablelcdupdateonmoveMenuItem.Checked == false) {
                                            LogSettingToFile("UpdateLCDWhenMoving=False");
                                        } else {
                                            LogSettingToFile("UpdateLCDWhenMoving=True");
                                        }

                                        // Copy Temp comp settings 
                                        LogMessageToFile("savesettings: TempCompEnabled");
                                        // Always written as False; the controller is not asked for
                                        // it.
                                        LogSettingToFile("TempCompEnabled=False");

                                        LogMessageToFile("savesettings: TempCompValue");
                                        command = ":26#";
                                        try {
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section start

                                            sermutex.WaitOne();
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);

                                            RecString = serialPort1.ReadTo("#");
                                            serialPort1.DiscardInBuffer();
                                            if (Properties.Settings.Default.ControllerIsAMicro) {
                                                serialPort1.RtsEnable = false;
                                            }
                                            sermutex.ReleaseMutex();
                                            // mutext is used to ensure the serical port is only used by one thread at a time to prevent crashes
                                            // mutex section end

                                        } catch (TimeoutException t) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Timeout Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + t);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.IO.IOException x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " IO Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        } catch (System.Exception x) {
                                            sermutex.ReleaseMutex();
                                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            LogMessageToFile(retStr + " Exception for command :" + command);
                                            LogMessageToFile(retStr + " Error message: " + x);
                                            LogMessageToFile(retStr + " Closing and disconnecting ComPort:" + ComPortName);

                                            LogMessageToFile(retStr + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
                                            break;
                                        }
                                        if (RecString != "") {
                                            RecString = RecString + "#";
                                            LogMessageToFile("savesettings: response = " + RecString);


                                            //remove start and stop characters from return string
                                            response = RecString.Substring(1, (RecString.Length - 2));

                                            try {
                                                // Parsing and reformatting normalise the text, e.g.
                                                // "+020" is stored as "20". A non-numeric reply
                                                // throws FormatException before the setting changes.
                                                VelviFen.Properties.Settings.Default.TempCStepsPerDegree =
                                                    Convert.ToInt32(response).ToString();
                                                // Save persists every pending change on
                                                // Settings.Default, including EnableStepSize and
                                                // StepSize set above. When the reply here is empty
                                                // or bad, this call is skipped and those earlier
                                                // changes stay in memory only.
                                                VelviFen.Properties.Settings.Default.Save();

                                            } catch (FormatException ex) {
                                                LogMessageToFile("savesettings: RECEIVESTRING RAW RESPONSE FOR GET TEMPCOMP VALUE IS INVALID: 26#: "
                                                    + RecString + "\n" + ex);
                                                StatusMsgBar.Text = StatusMsgBar.Text + Environment.NewLine +
                                                    "WARNING: Invalid response for get tempcomp value: 26# " + RecString;
                                                StatusMsgBar.Update();
                                                // A non-numeric reply ends the save here, after the
                                                // TempCompEnabled line and before TempCompValue.
                                                break;
                                            }
                                        } else {
                                            StatusMsgBar.Text = "Get Temperature Coefficient - No response from controller";
                                            StatusMsgBar.Update();
                                            LogMessageToFile("savesettings: No response from controller");
                                        }
                                        LogMessageToFile("savesettings: 33 command processed");
                                        // An empty reply writes the stored coefficient from before
                                        // this save.
                                        LogSettingToFile("TempCompValue=" + VelviFen.Properties.Settings.Default.TempCStepsPerDegree.ToString());
                                        PauseForTime(1, 0);

                                        //Get the ApplicationSettings Copy them to the file
                                        StatusMsgBar.Text = "Getting application settings and saving to file, please wait";
                                        StatusMsgBar.Update();

                                        // From here the values come only from the application
                                        // settings, and no command is sent. CoilPower and StepSize
                                        // already appear in the controller section above, so the
                                        // output holds each of those keys twice, with this header
                                        // line between them.
                                        LogSettingToFile("--Windows Application Settings");
                                        bool bval1 = VelviFen.Properties.Settings.Default.ReverseDirSetting;
                                        LogSettingToFile("ReverseDirSetting=" + bval1.ToString());
                                        LogSettingToFile("SteppingMode=" + VelviFen.Properties.Settings.Default.SteppingMode.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.CoilPower;
                                        LogSettingToFile("CoilPower=" + bval1.ToString());
                                        LogSettingToFile("ComPortString=" + VelviFen.Properties.Settings.Default.ComPortString.ToString());
                                        LogSettingToFile("TempOffset=" + VelviFen.Properties.Settings.Default.TempOffset);
                                        bval1 = VelviFen.Properties.Settings.Default.UseTFTDisplay;
                                        LogSettingToFile("UseTFTDisplay=" + bval1.ToString());
                                        LogSettingToFile("DelayOnConnect=" + VelviFen.Properties.Settings.Default.DelayOnConnect.ToString());
                                        LogSettingToFile("PresetPosition1=" + VelviFen.Properties.Settings.Default.PresetPosition1.ToString());
                                        LogSettingToFile("PresetPosition2=" + VelviFen.Properties.Settings.Default.PresetPosition2.ToString());
                                        LogSettingToFile("PresetPosition3=" + VelviFen.Properties.Settings.Default.PresetPosition3.ToString());
                                        LogSettingToFile("PresetPosition4=" + VelviFen.Properties.Settings.Default.PresetPosition4.ToString());
                                        LogSettingToFile("PresetPosition5=" + VelviFen.Properties.Settings.Default.PresetPosition5.ToString());
                                        LogSettingToFile("PresetPosition6=" + VelviFen.Properties.Settings.Default.PresetPosition6.ToString());
                                        LogSettingToFile("PresetPosition7=" + VelviFen.Properties.Settings.Default.PresetPosition7.ToString());
                                        LogSettingToFile("PresetPosition8=" + VelviFen.Properties.Settings.Default.PresetPosition8.ToString());
                                        LogSettingToFile("Preset1Label=" + VelviFen.Properties.Settings.Default.Preset1Label.ToString());
                                        LogSettingToFile("Preset2Label=" + VelviFen.Properties.Settings.Default.Preset2Label.ToString());
                                        LogSettingToFile("Preset3Label=" + VelviFen.Properties.Settings.Default.Preset3Label.ToString());
                                        LogSettingToFile("Preset4Label=" + VelviFen.Properties.Settings.Default.Preset4Label.ToString());
                                        LogSettingToFile("Preset5Label=" + VelviFen.Properties.Settings.Default.Preset5Label.ToString());
                                        LogSettingToFile("Preset6Label=" + VelviFen.Properties.Settings.Default.Preset6Label.ToString());
                                        LogSettingToFile("Preset7Label=" + VelviFen.Properties.Settings.Default.Preset7Label.ToString());
                                        LogSettingToFile("Preset8Label=" + VelviFen.Properties.Settings.Default.Preset8Label.ToString());
                                        LogSettingToFile("FocuserPosition=" + VelviFen.Properties.Settings.Default.FocuserPosition.ToString());
                                        LogSettingToFile("errorlogpath=" + VelviFen.Properties.Settings.Default.errorlogpath.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.loggingerrors;
                                        LogSettingToFile("loggingerrors=" + bval1.ToString());
                                        LogSettingToFile("DelayTempCalls=" + VelviFen.Properties.Settings.Default.DelayTempCalls.ToString());
                                        LogSettingToFile("ReadTimeOutWait=" + VelviFen.Properties.Settings.Default.ReadTimeOutWait.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.DisplayInCelsius;
                                        LogSettingToFile("DisplayInCelsius=" + bval1.ToString());
                                        LogSettingToFile("MotorSpeed=" + VelviFen.Properties.Settings.Default.MotorSpeed.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.CheckChangeInSteppingMode;
                                        LogSettingToFile("CheckChangeInSteppingMode=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.templogging;
                                        LogSettingToFile("templogging=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.EnableStepSize;
                                        LogSettingToFile("EnableStepSize=" + bval1.ToString());
                                        LogSettingToFile("StepSize=" + VelviFen.Properties.Settings.Default.StepSize.ToString());
                                        LogSettingToFile("ComPortSpeed=" + VelviFen.Properties.Settings.Default.ComPortSpeed.ToString());
                                        LogSettingToFile("TempCStepsPerDegree=" + VelviFen.Properties.Settings.Default.TempCStepsPerDegree.ToString());
                                        // These keys, together with the three lines that follow,
                                        // are always written as False, whatever the current state.
                                        LogSettingToFile("TempCEnabled=False");
                                        LogSettingToFile("TempTimerRunning=False");
                                        LogSettingToFile("TempCompRecording=False");
                                        LogSettingToFile("TempReFocusNow=False");
                                        LogSettingToFile("RefreshTimerTickBox=False");
                                        // File keys do not always match setting names.
                                        // TimerRefreshRate is written from TimerTempRefreshRate,
                                        // and UpdateFPosWhenMoving further down is written from
                                        // UpdatePosOnControllerWhenMoving. Renaming a key here
                                        // changes the file format.
                                        LogSettingToFile("TimerRefreshRate=" + VelviFen.Properties.Settings.Default.TimerTempRefreshRate.ToString());
                                        // Records the settings file name used for this save.
                                        LogSettingToFile("SettingsLogName=" + settingsfilename.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.StepSizeUpdateOnConnect;
                                        LogSettingToFile("StepSizeUpdateOnConnect=" + bval1.ToString());
                                        LogSettingToFile("StatusMsgClearDelay=" + VelviFen.Properties.Settings.Default.StatusMsgClearDelay.ToString());
                                        LogSettingToFile("MaxFLimit=" + VelviFen.Properties.Settings.Default.MaxFLimit.ToString());
                                        LogSettingToFile("MaxFocuserPosition=" + VelviFen.Properties.Settings.Default.MaxFocuserPosition.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.LCDEnabled;
                                        LogSettingToFile("LCDEnabled=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.UpdatePosOnControllerWhenMoving;
                                        LogSettingToFile("UpdateFPosWhenMoving=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.ConfirmDialogSetPosSetMaxPos;
                                        LogSettingToFile("ConfirmDialogSetPosSetMaxPos=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.ResetSerialPort;
                                        LogSettingToFile("ResetSerialPort=" + bval1.ToString());
                                        LogSettingToFile("StatusMsgClearDelay=" + VelviFen.Properties.Settings.Default.StatusMsgClearDelay.ToString());
                                        LogSettingToFile("DelayAfterMove=" + VelviFen.Properties.Settings.Default.DelayAfterMove.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.BacklashEnabledIn;
                                        LogSettingToFile("BacklashEnabledIn=" + bval1.ToString());
                                        bval1 = VelviFen.Properties.Settings.Default.BacklashEnabledOut;
                                        LogSettingToFile("BacklashEnabledOut=" + bval1.ToString());
                                        LogSettingToFile("BacklashStepsIn=" + VelviFen.Properties.Settings.Default.BacklashStepsIn);
                                        LogSettingToFile("BacklashStepsOut=" + VelviFen.Properties.Settings.Default.BacklashStepsOut);
                                        bval1 = VelviFen.Properties.Settings.Default.BacklashSendOnConnect;
                                        LogSettingToFile("BacklashSendOnConnect=" + bval1.ToString());

                                        PauseForTime(1, 0);
                                        StatusMsgBar.Text = "Save Focuser Settings to file DONE.";
                                        StatusMsgBar.Update();
                                        LogMessageToFile("====================================================");
                                        LogMessageToFile("savesettings: " + settingsfilename);
                                        LogMessageToFile("=COMPLETE===========================================");
                                        // This break ends a complete save; the earlier breaks in
                                        // this case end it part way through.
                                        break;

                                    // Cancel writes nothing; the header and every settings line
                                    // are written only in the OK case.
                                    case DialogResult.Cancel:
                                        LogMessageToFile("=CANCELLED==========================================");
                                        LogMessageToFile("savesettings: Save settings to file: Cancelled");
                                        StatusMsgBar.Text = "Save Focuser Settings to file Cancelled.";
                                        StatusMsgBar.Update();
                                        break;
                                }

                            } else {
                                // While the focuser moves, nothing is written and no dialog
                                // appears; the save has to be started again once it stops.
                                LogMessageToFile("savesettings: focuser is moving - please wait");
                                StatusMsgBar.Text = "Please wait till the focuser has stopped moving.";
                                StatusMsgBar.Update();
                            }

                        } catch (FormatException) {
                            // Reached when the moving-state reply is not a number. No settings
                            // line has been written at that point.
                            StatusMsgBar.Text = "Conversion error for is moving";
                            StatusMsgBar.Update();
                            LogMessageToFile("savesettings: Error converting ismoving : " + response);
                        }
                    } else {
                        // This branch is taken when the moving check gets an empty reply (only
                        // '#').
                        LogMessageToFile("savesettings: SaveToFile ignored. Focuser moving.");
                        StatusMsgBar.Text = "SaveToFileignored. Focuser is moving.";
                        StatusMsgBar.Update();
                    }
                } else {
                    // The port is open but ConnectedState is false, so no command is sent.
                    LogMessageToFile("savesettings: ERROR - FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }
            } else {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("savesettings: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // A closed port is handled like a lost connection, so the disconnect handler runs
                // even though no command was sent.
                this.Invoke(new System.EventHandler(this.DisconnectBtn_Click));
            }
        }
    }
}
