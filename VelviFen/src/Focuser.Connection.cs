/*
 * Disconnects from the focuser controller over the serial port, and asks the controller for its
 * firmware revision and for whether its display is on. Every exchange follows the same steps: take
 * sermutex, discard pending input, raise DTR/RTS if ControllerIsAMicro is set, write a short
 * ":NN#" command, read up to the next '#', discard again, lower RTS and release the lock. Each
 * reply is stored in the shared RecString field, and its first character and the '#' terminator
 * are stripped before the payload is used. A serial exception closes the port. The two query
 * methods then run DisconnectBtn_Click on the form's thread, so state, controls and settings are
 * torn down along the same path a user disconnect takes.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace VelviFen
{
    public partial class Focuser : Form
    {
        /// <summary>
        /// Last raw reply from the controller, shared by every exchange in this class and
        /// overwritten on each command. ReadTo leaves out the '#' terminator, so each method
        /// appends it again before trimming the payload.
        /// </summary>
        public string RecString;
        /// <summary>
        /// Set from the payload of the ":01#" reply in DisconnectBtn_Click, where any nonzero
        /// integer means moving. When the reply is empty or not a number, the field keeps its
        /// earlier value, so an old true can still block a disconnect.
        /// </summary>
        public bool ismoving;
        public string ComPortName;
        /// <summary>
        /// Checked before any command is sent. DisconnectBtn_Click returns early when it is false,
        /// and getControllerFirmwareRev clears it when it finds the port closed or the state
        /// inconsistent.
        /// </summary>
        public bool ConnectedState;
        /// <summary>
        /// Captured from PositionTxtBx just before a successful disconnect tears down the controls.
        /// </summary>
        public Color savedTxtBoxForeColor;
        /// <summary>
        /// Set to true on each path here that ends with the focuser treated as disconnected: a user
        /// disconnect, a closed port, or an open port while ConnectedState is false.
        /// </summary>
        public bool Disconnected;
        /// <summary>
        /// Set to "Not connected." on both disconnect branches.
        /// </summary>
        public string ArduinoFirmwareRev;
        /// <summary>
        /// Holds the trimmed payload of the ":03#" reply as a string, whether or not it parses as
        /// an integer.
        /// </summary>
        public string ControllerFirmwareRev;

        //PUBLIC WINDOW (FORM) OBJECTS

        private TextBox PositionTxtBx;
        /// <summary>
        /// Used as a pair by getStatusOfDisplayMenuItem_Click, which checks exactly one of the two
        /// according to the display status reply.
        /// </summary>
        private ToolStripMenuItem enableLCDMenuItem;
        private ToolStripMenuItem disableLCDMenuItem;
        /// <summary>
        /// The one port for all controller traffic. Every write/read pair on it in this class runs
        /// while sermutex is held.
        /// </summary>
        public SerialPort serialPort1;
        private TextBox StatusMsgBar;
        /// <summary>
        /// Both refresh timers are stopped, and their check boxes cleared, only when a disconnect
        /// succeeds. The error paths leave them to disableall.
        /// </summary>
        private System.Windows.Forms.Timer PositionRefreshTimer;
        private System.Windows.Forms.Timer TempRefreshTimer;
        private CheckBox RefreshTempTimerChkBox;
        private CheckBox RefreshPositionTimerChkBox;


        /// <summary>
        /// Disconnects only after asking the controller whether the focuser is moving. If it is,
        /// the port stays open and the user is told to wait or halt. When ConnectedState is already
        /// false, the method only reports it and disables controls: nothing is logged or saved.
        /// </summary>
        private void DisconnectBtn_Click(object sender, EventArgs e)
        {
            string eventname = "Disconnect:";

            if (ConnectedState == false)
            {
                StatusMsgBar.Text = "Focuser is not connected";
                disableall();
                return;
            }

            LogMessageToFile(eventname + " =START=========================================================");

            // Settings are saved before any serial traffic, so they persist even when a catch
            // block below returns early. They are saved again after a successful close.
            Properties.Settings.Default.Save();

            StatusMsgBar.Clear();
            StatusMsgBar.Update();

            if (serialPort1.IsOpen == true)
            {
                LogMessageToFile("Disconnect: Serial Port is Open");

                // Asks whether the focuser is moving. The payload of the reply is parsed as an
                // integer below.
                string sndbuffer = ":01#";

                try
                {
                    // The lock is held across the write and the read, so another method taking the
                    // same lock cannot send its command in between and consume this reply.
                    sermutex.WaitOne(); //----LOCKING BLOCK START

                    // Drops bytes left over from earlier traffic, so ReadTo below sees only the
                    // answer to this command.
                    serialPort1.DiscardInBuffer();

                    // For ControllerIsAMicro, DTR and RTS are raised before writing. RTS is
                    // lowered again after the read. DTR stays raised until the
                    // successful-disconnect branch clears both lines.
                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                        serialPort1.DtrEnable = true;
                        serialPort1.RtsEnable = true;
                    }
                    serialPort1.Write(sndbuffer);
                    // ReadTo blocks until a '#' arrives or the port's read timeout runs out, and
                    // the timeout raises the TimeoutException handled below. The returned text
                    // does not include the '#'.
                    RecString = serialPort1.ReadTo("#");

                    // Clears anything sent after the terminator, so the next command starts with
                    // an empty input buffer.
                    serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                        serialPort1.RtsEnable = false;
                    }

                    sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                }
                catch (TimeoutException ex)
                {
                    // Each handler releases the lock itself, because the release at the end of the
                    // try block is skipped when the exception is thrown. The port is then closed
                    // and controls disabled without the moving check, and the method returns
                    // before the END log line.
                    sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                    MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LogMessageToFile(eventname + " Timeout Exception for command :" + sndbuffer);
                    LogMessageToFile(eventname + " Error message: " + ex);
                    LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                    LogMessageToFile(eventname + " Comport will be disconnected");

                    StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                    StatusMsgBar.Update();
                    serialPort1.Close();
                    disableall();
                    return;
                }
                catch (System.IO.IOException ex)
                {
                    // Same recovery as for a timeout: the lock is released, the user is told, the
                    // port is closed and the method returns early.
                    sermutex.ReleaseMutex(); //----LOCKING BLOCK END

                    MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LogMessageToFile(eventname + " IO Exception for command :" + sndbuffer);
                    LogMessageToFile(eventname + " Error message: " + ex);
                    LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                    LogMessageToFile(eventname + " Comport will be disconnected");
                    StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                    StatusMsgBar.Update();
                    serialPort1.Close();
                    disableall();
                    return;

                }
                catch (Exception ex)
                {
                    // Catches any other exception from the exchange, including those raised by the
                    // port before or during the write. It recovers in the same way as the two
                    // handlers above.
                    sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                    MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LogMessageToFile(eventname + " Exception for command :" + sndbuffer);
                    LogMessageToFile(eventname + " Error message: " + ex);
                    LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                    LogMessageToFile(eventname + " Comport will be disconnected");
                    StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                    StatusMsgBar.Update();
                    serialPort1.Close();
                    disableall();
                    return;
                }

                // Example: if ReadTo returns "X1", the re-appended string is "X1#" (length 3),
                // Substring(1, 1) gives "1", and ismoving becomes true. A one-character reply
                // gives an empty payload, and Convert.ToInt32 throws the FormatException caught
                // below.
                if (RecString != "")
                {
                    RecString += "#";
                    LogMessageToFile("Disconnect: response = " + RecString);
                    string rxval = RecString.Substring(1, RecString.Length - 2);
                    try
                    {
                        ismoving = (Convert.ToInt32(rxval) != 0);  //any nonzero value means the focuser is moving
                    }
                    catch (FormatException)
                    {
                        // A payload that is not numeric is only reported in the status bar and the
                        // log. ismoving keeps its previous value, and the decision below still
                        // uses that value.
                        StatusMsgBar.Text = "Conversion error for is moving";
                        StatusMsgBar.Update();
                        LogMessageToFile("Disconnect: Error converting ismoving : " + rxval);
                    }
                }
                else       //recstring = ""
                {
                    // An empty payload also leaves ismoving unchanged before the moving check
                    // below.
                    StatusMsgBar.Text = "Is moving - No response from controller";
                    StatusMsgBar.Update();
                    LogMessageToFile("Disconnect: No response from controller");
                }

                if (ismoving)   //moving - unlikely but dont disconnect
                {
                    LogMessageToFile("Disconnect: Cannot disconnect if focuser moving");
                    StatusMsgBar.Text = "Cannot disconnect: Please wait till focuser has stopped moving or HALT the focuser";
                    StatusMsgBar.Update();  //force immediate TextBox update
                }
                else
                {
                    // Teardown order: mark the focuser disconnected, disable controls, stop both
                    // timers and clear their check boxes, drop DTR/RTS, close and dispose the
                    // port, then save settings.
                    savedTxtBoxForeColor = PositionTxtBx.ForeColor;

                    Disconnected = true;
                    ArduinoFirmwareRev = "Not connected.";
                    disableall();
                    StatusMsgBar.Text = "Disconnected";
                    StatusMsgBar.Update();  //force immediate TextBox update
                    // Setting Enabled to false and calling Stop both halt the timer, so no further
                    // refresh ticks fire after the port is closed.
                    TempRefreshTimer.Enabled = false;
                    TempRefreshTimer.Stop();
                    // Each check box is disabled, unchecked and then re-enabled, which leaves it
                    // unticked and usable to match its stopped timer.
                    RefreshTempTimerChkBox.Enabled = false;
                    RefreshTempTimerChkBox.Checked = false;
                    RefreshTempTimerChkBox.Enabled = true;
                    PositionRefreshTimer.Enabled = false;
                    PositionRefreshTimer.Stop();
                    RefreshPositionTimerChkBox.Enabled = false;
                    RefreshPositionTimerChkBox.Checked = false;
                    RefreshPositionTimerChkBox.Enabled = true;

                    // Both control lines are lowered before Close. This includes the DTR that the
                    // exchange above left raised when ControllerIsAMicro is set.
                    serialPort1.DtrEnable = false;
                    serialPort1.RtsEnable = false;
                    serialPort1.Close();	//close the serial port

                    // The port object is disposed here but the field is not replaced. Its PortName
                    // is still read below for the final status text.
                    serialPort1.Dispose();
                    disableall();
                    LogMessageToFile("Disconnect: Disconnecting");

                    Properties.Settings.Default.Save();

                    // This final message replaces the earlier "Disconnected" text in the status
                    // bar.
                    StatusMsgBar.Text = serialPort1.PortName + " closed.";
                    StatusMsgBar.Update();  //force immediate TextBox update

                }

            }
            else  //serial port is not open

            {
                // Reached when the port was closed elsewhere, for example by a catch block in
                // getControllerFirmwareRev or getStatusOfDisplayMenuItem_Click before it invokes
                // this handler. No command is sent and the moving check is skipped.
                LogMessageToFile("Disconnect: error - serial port not open");
                Disconnected = true;
                ArduinoFirmwareRev = "Not connected.";
                disableall();
                StatusMsgBar.Text = "Disconnected";
                StatusMsgBar.Update();  //force immed wiate TextBox update

                LogMessageToFile("Disconnect: Disconnecting");
                Properties.Settings.Default.Save();
                StatusMsgBar.Clear();
                StatusMsgBar.Text = serialPort1.PortName + " has been closed.";
                StatusMsgBar.Update();
            }
            LogMessageToFile(eventname + " =END===========================================================");
        }


        /// <summary>
        /// Sends ":03#" and puts the trimmed reply into ControllerFirmwareRev and the status bar.
        /// It needs both an open port and ConnectedState. On a serial exception it closes the port
        /// and runs DisconnectBtn_Click, which then takes its port-not-open branch.
        /// </summary>
        private void getControllerFirmwareRev()
        {
            string eventname = "getControllerFiremwareRev:";

            LogMessageToFile(eventname + " =START=========================================================");

            StatusMsgBar.Clear();
            StatusMsgBar.Update();

            if (serialPort1.IsOpen == true)
            {
                LogMessageToFile("getControllerFirmwareRev: Serial Port is Open");

                if (ConnectedState)  //IS CONNECTED
                {
                    LogMessageToFile("getControllerFirmwareRev: ConnectedState is true");

                    StatusMsgBar.Text = "Get version number";
                    StatusMsgBar.Update();

                    // Firmware revision query. The payload is kept as text and parsed only for
                    // logging.
                    string sndbuffer = ":03#";

                    try
                    {
                        // Same lock, discard and DTR/RTS sequence as in DisconnectBtn_Click, so
                        // this exchange cannot interleave with others that take sermutex.
                        sermutex.WaitOne(); //----LOCKING BLOCK START

                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(sndbuffer);
                        RecString = serialPort1.ReadTo("#");

                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }

                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                    }
                    catch (TimeoutException ex)
                    {
                        // The lock is released by hand because the try block's release did not
                        // run. The port is closed first, so the disconnect handler invoked next
                        // sees IsOpen false.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");

                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        // Invoke called on the form's own thread runs the handler synchronously
                        // before this method returns. Because ConnectedState is still true here,
                        // the handler reaches its closed-port branch: it marks the focuser
                        // disconnected, disables controls and saves settings.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // IO failures are handled like timeouts: release the lock, close the port,
                        // then run the disconnect handler.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END

                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " IO Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;

                    }
                    catch (Exception ex)
                    {
                        // Catches any remaining exception from the exchange and recovers the same
                        // way.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }

                    // Same trimming as the other replies. ReadTo "V123" becomes "V123#" (length
                    // 5), and Substring(1, 3) gives "123".
                    if (RecString != "")
                    {
                        RecString += "#";
                        LogMessageToFile("getControllerFirmwareRev: response = " + RecString);
                        string controllerrev = RecString.Substring(1, RecString.Length - 2);

                        LogMessageToFile("getControllerFirwareRev: ReceiveString raw response for getfirmware was: " + RecString);
                        LogMessageToFile("Controller version: " + controllerrev);

                        StatusMsgBar.Clear();
                        StatusMsgBar.Update();

                        // Stored before any numeric check, so a payload that does not parse is
                        // still kept as the revision.
                        ControllerFirmwareRev = controllerrev;


                        StatusMsgBar.Text = "Controller version: " + controllerrev;
                        StatusMsgBar.Update();  //force immediate TextBox update
                        // Convert.ToInt32 here only feeds the log line. A FormatException is
                        // reported in the log and status bar, and ControllerFirmwareRev stays as
                        // received.
                        try
                        {
                            LogMessageToFile("getControllerFirmwareRev: Controller rev number is " + Convert.ToInt32(ControllerFirmwareRev).ToString());
                        }
                        catch (FormatException ex)
                        {
                            LogMessageToFile("getControllerFirmwareRev: FORMAT EXCEPTION TRYING TO CONVERT REV NUMBER: " + ControllerFirmwareRev + "\n" + ex.ToString());
                            StatusMsgBar.Text = controllerrev + " ERROR: Format Exception Error trying to get Controller Rev Number.";
                            StatusMsgBar.Update();  //force immediate TextBox update

                        }
                    }
                    else       //recstring = ""
                    {
                        StatusMsgBar.Text = "Get Firmware Revision - No response from controller";
                        StatusMsgBar.Update();  //force immediate TextBox update
                        LogMessageToFile("getControllerFirmwareRev: No response from controller");
                    }
                }
                else   //NOT CONNECTED tho serial port is open - should not happen 
                {
                    // Port open while ConnectedState is false: the state fields are set to
                    // disconnected and controls disabled. The port is neither written to nor
                    // closed.
                    ConnectedState = false;
                    LogMessageToFile("---------------------------------------------------------------------");
                    LogMessageToFile("GetControllerFirmwareRev: ERROR: CONNECTED STATE IS FALSE - SHOULD BE CONNECTED");
                    LogMessageToFile("---------------------------------------------------------------------");
                    StatusMsgBar.Text = "Serial Port is NOT open";
                    StatusMsgBar.Update();  //force immediate TextBox update

                    Disconnected = true;

                    disableall();
                }
            }
            else
            {
                // Port already closed: the state fields are set directly and controls disabled.
                // DisconnectBtn_Click is not called on this path and settings are not saved.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("GetControllerFirmwareRev: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Serial Port is NOT open";
                StatusMsgBar.Update();  //force immediate TextBox update
                ConnectedState = false;
                Disconnected = true;
                disableall();
            }
            LogMessageToFile(eventname + " =END===========================================================");

        }  //END - Get firmware version

        /// <summary>
        /// Menu handler that sends ":37#" and shows the display state in the status bar and in the
        /// enable/disable LCD menu items. It needs an open port and ConnectedState. Serial failures
        /// close the port and run DisconnectBtn_Click.
        /// </summary>
        private void getStatusOfDisplayMenuItem_Click(object sender, EventArgs e)
        {
            const string eventname = "getStatusOfDisplay:";
            LogMessageToFile(eventname + " =START=========================================================");

            if (serialPort1.IsOpen == true)
            {
                LogMessageToFile("getStatusOfDisplay: Serial Port is Open");

                if (ConnectedState)  //IS CONNECTED
                {

                    LogMessageToFile("getStatusOfDisplay: ConnectedState is true");

                    // Display status query. Its payload is read as 0 for off and anything else for
                    // on.
                    string sndbuffer = ":37#";

                    try
                    {
                        // Same locked write/read sequence as the other commands, so the reply read
                        // below belongs to this command.
                        sermutex.WaitOne(); //----LOCKING BLOCK START

                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(sndbuffer);
                        RecString = serialPort1.ReadTo("#");

                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }

                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END

                    }
                    catch (TimeoutException ex)
                    {
                        // Releases the lock the failed try block still holds, then closes the port
                        // so the invoked disconnect handler takes its closed-port branch.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");

                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // IO failure: same release, close and disconnect sequence as for a
                        // timeout.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END

                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " IO Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;

                    }
                    catch (Exception ex)
                    {
                        // Any other exception from the exchange is handled the same way.
                        sermutex.ReleaseMutex(); //----LOCKING BLOCK END
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(eventname + " Exception for command :" + sndbuffer);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }

                    if (RecString != "")
                    {    //response back is like '0#'
                        RecString += "#";
                        LogMessageToFile("getStatusOfDisplay: response = " + RecString);
                        // Example: ReadTo "S1" becomes "S1#", and Substring(1, 1) gives "1", which
                        // is reported as ON.
                        string displaystatus = RecString.Substring(1, RecString.Length - 2); //strip first character and last '#'
                        LogMessageToFile("getStatusOfDisplay: raw response for get GetDisplayStatus was: " + RecString);
                        try
                        {
                            // Zero turns the display OFF. Any other integer, negatives included,
                            // counts as ON.
                            int enabled = Convert.ToInt32(displaystatus); //could be 0

                            StatusMsgBar.Text = "Status of Controller Display = ";
                            // Exactly one of the two menu items ends up checked, so they always
                            // show the state the controller last reported.
                            if (enabled == 0)
                            {
                                StatusMsgBar.Text += "OFF";
                                enableLCDMenuItem.Checked = false;
                                disableLCDMenuItem.Checked = true;

                            }
                            else
                            {
                                StatusMsgBar.Text += "ON";
                                enableLCDMenuItem.Checked = true;
                                disableLCDMenuItem.Checked = false;
                            }
                            StatusMsgBar.Update();  //force immediate TextBox update

                        }
                        catch (FormatException ex2) //could happen
                        {
                            // On a payload that is not numeric, the status text was never reset,
                            // so the warning is appended to whatever the bar already held. The
                            // menu checks keep their previous state.
                            LogMessageToFile("getStatusOfDisplay: RAW RESPONSE FOR GET GETDISPLAYSTATUS IS INVALID: 03#: " + RecString + "\n" + ex2);
                            StatusMsgBar.Text += Environment.NewLine + "WARNING: Invalid response for get GetDisplayStatus: 03# " + RecString;
                            StatusMsgBar.Update();  //force immediate TextBox update
                        }
                    }
                    else       //recstring = ""
                    {
                        StatusMsgBar.Text = "Get Display status - No response from controller";
                        StatusMsgBar.Update();  //force immediate TextBox update
                        LogMessageToFile("getStatusOfDisplay: No response from controller");
                    }
                }
                else   //NOT CONNECTED tho serial port is open - should not happen 
                {

                    // Port open while not connected: only a message is shown. Unlike
                    // getControllerFirmwareRev, no state field changes and the port stays open.
                    LogMessageToFile("getStatusOfDisplay: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();  //force immediate TextBox update

                }
            }
            else
            {
                // Port closed: the disconnect handler is run on the form's thread. If
                // ConnectedState is already false, that handler only reports that the focuser is
                // not connected and disables controls.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("getStatusOfDisplay: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();  //force immediate TextBox update
                this.Invoke(new EventHandler(DisconnectBtn_Click));

            }
            LogMessageToFile(eventname + " =END===========================================================");

        }  //END - Get display status

    }  // Public class End
}
