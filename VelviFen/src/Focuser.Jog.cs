/*
 * Sends jog commands to the focuser controller over the serial port whenever the jog trackbar on
 * the Focuser form changes value. Moving the bar to -1 or 1 sends a direction command and then an
 * enable-jog command. Returning it to 0 sends disable-jog, then halt, then a position query whose
 * reply updates focuserpos and the position box. Each exchange holds sermutex, discards received
 * input around the write and raises DTR/RTS when the ControllerIsAMicro setting is on. Any serial
 * exception releases the mutex, reports the error, closes the port, runs DisconnectBtn_Click and
 * abandons the rest of the sequence.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System.IO;


namespace VelviFen
{
    public partial class Focuser : Form
    {


        /// <summary>
        /// Runs on the UI thread as the trackbar's ValueChanged handler, so each serial write or
        /// read blocks the form until it completes. Jogging is acted on only when three gates pass
        /// in order: the port is open, ConnectedState is true and ismoving is false.
        /// </summary>
        private void jogBar_ValueChanged(object sender, EventArgs e)
        {

            // command is reassigned before each exchange, so the catch blocks always log the
            // command that was being sent when the failure happened.
            String command = "";
            // Prefix for the START and END lines and for every error log line below.
            String eventname = "jogBar: ";
            // The START and END lines bracket one call in the log; an error path returns before
            // the END line, so a START without a matching END marks a sequence that was abandoned.
            LogMessageToFile(eventname + " =START=========================================================");

            // The port state is checked before ConnectedState, so a closed port goes straight to
            // the disconnect handler whatever ConnectedState holds.
            if (serialPort1.IsOpen)
            {

                LogMessageToFile("jogBar: Serial Port is Open");
                // A false ConnectedState only sets a status message below; unlike the closed-port
                // case, it does not disconnect.
                if (ConnectedState == true)
                {
                    // While ismoving is true, the else branch at the bottom puts the bar back to 0
                    // instead of jogging.
                    if (ismoving == false)
                    {

                        LogMessageToFile("jogBar: ConnectedState is true");
                        // Picks the direction command from the bar position: -1 gives ":670#" and
                        // 1 gives ":671#". At 0 command stays empty here, but that value takes the
                        // else branch below, which sets its own commands.
                        switch (jogBar.Value)
                        {
                            case -1:

                                command = ":670#";
                                break;
                            case 1:
                                command = ":671#";
                                break;
                            default:
                                break;
                        }

                        // A non-zero value runs two separate locked exchanges, direction first and
                        // enable second; the enable step is reached only if the direction exchange
                        // raised nothing.
                        if (jogBar.Value != 0)
                        {

                            // The status text is built in two parts, and the sign of the value
                            // picks the suffix: a negative value such as -1 (":670#") shows IN, a
                            // positive one shows OUT.
                            StatusMsgBar.Text = "Enable jogging Direction: ";

                            // ------------ SET DIRECTION ---------------------------
                            if (jogBar.Value < 0)
                            {
                                StatusMsgBar.Text += "IN";
                                LogMessageToFile("jogBar: Enable jogging direction IN");
                            }
                            else
                            {

                                StatusMsgBar.Text += "OUT";
                                LogMessageToFile("jogBar: Enable jogging direction OUT");
                            }
                            // send command.
                            try
                            {
                                // WaitOne blocks until the mutex is free, so this exchange cannot
                                // interleave with any other code that takes sermutex around its
                                // own port use.
                                sermutex.WaitOne();
                                // Clearing the receive buffer first drops any stale bytes left
                                // from earlier traffic.
                                serialPort1.DiscardInBuffer();

                                // for the Micro, activate the serial port
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // DTR and RTS are raised before the write; afterwards only RTS
                                    // is lowered again, so DTR stays raised from then on.
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }

                                // Nothing is read back for this command; the handler moves on as
                                // soon as the write returns.
                                serialPort1.Write(command);
                                // Discarding right after the write drops whatever bytes have
                                // already arrived, so they are not left in the buffer for the
                                // later position read.
                                serialPort1.DiscardInBuffer();

                                // for the Micro, shuts the serial port back down

                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // Only RTS is cleared; DTR keeps the true value set above.
                                    serialPort1.RtsEnable = false;
                                }

                                // The mutex is released here on the success path only; each catch
                                // block below releases it itself before doing anything else.
                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException x)
                            {
                                // Releasing first means the mutex is not left held when the method
                                // returns. After that the error is shown, logged, the port is
                                // closed and the disconnect handler runs.
                                sermutex.ReleaseMutex();
                                // MessageBox.Show is modal and blocks here until the user
                                // dismisses it, so the port stays open until then.
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                // The port is closed directly before the disconnect handler runs,
                                // so that handler starts with a closed port.
                                serialPort1.Close();
                                // Control.Invoke with an EventHandler passes this form as sender
                                // and EventArgs.Empty; called from the UI thread, it runs
                                // DisconnectBtn_Click synchronously before returning.
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                // Returning here skips the enable command and the END log line.
                                return;
                            }
                            catch (System.IO.IOException x)
                            {
                                // Same recovery as the timeout case, with IO-specific text; the
                                // specific catches must precede the general Exception catch for C#
                                // to accept them.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " IO Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception x)
                            {
                                // Catches anything else the exchange throws, for example an
                                // InvalidOperationException if the port was closed between the
                                // IsOpen check and the write.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }


                            // Enable jogging
                            command = ":651#";
                            // Reached only when the direction exchange completed, because every
                            // catch above returns.
                            LogMessageToFile("jogBar: Enable Jogging");

                            try
                            {
                                // The mutex is taken afresh, so between the direction and enable
                                // exchanges another holder of sermutex can get the port.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();

                                // for the Micro, activate the serial port
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }

                                // As with the direction command, no reply is read; the discard
                                // that follows drops any received bytes.
                                serialPort1.Write(command);
                                serialPort1.DiscardInBuffer();

                                // for the Micro, shuts the serial port back down

                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // RTS is lowered again after the enable command, matching the
                                    // direction exchange.
                                    serialPort1.RtsEnable = false;
                                }

                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException x)
                            {
                                // A failure here leaves the direction command already sent but
                                // jogging not enabled, and the port is then closed.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException x)
                            {
                                // IO failure on the enable command: same release, report, close
                                // and disconnect sequence as above.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " IO Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception x)
                            {
                                // Any other failure on the enable command is handled the same way,
                                // then the method returns.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                        }
                        else
                        {

                            // disable jogging
                            command = ":650#";
                            // The zero position runs three exchanges in fixed order: disable
                            // jogging, halt, then query the position. A failure at any step
                            // returns and skips the steps after it.
                            LogMessageToFile("jogBar: Disable jogging");
                            // Update() repaints the status bar now; the UI thread is about to
                            // block in serial calls and would not otherwise paint the text until
                            // the handler returns.
                            StatusMsgBar.Text = "Disable jogging: HALT";
                            StatusMsgBar.Update();
                            try
                            {
                                // Same locked write pattern as the jog commands, with the buffer
                                // cleared before and after the write.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();

                                // for the Micro, activate the serial port
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // DTR and RTS are raised for the Micro controller before the
                                    // disable command is written.
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }

                                // Writes the disable command; nothing is read back.
                                serialPort1.Write(command);
                                serialPort1.DiscardInBuffer();

                                // for the Micro, shuts the serial port back down

                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // Only RTS is lowered after the disable command.
                                    serialPort1.RtsEnable = false;
                                }

                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException x)
                            {
                                // If disabling fails, the halt and position query are not sent
                                // before the port is closed.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException x)
                            {
                                // IO failure while disabling: release the mutex, report, close and
                                // disconnect.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " IO Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception x)
                            {
                                // Any other failure while disabling gets the same handling.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // HALT
                            command = ":27#";
                            // HALT is sent only after the disable exchange succeeded.
                            LogMessageToFile("jogBar: HALT");
                            StatusMsgBar.Text = "HALT";
                            StatusMsgBar.Update();
                            try
                            {
                                // The mutex is taken again for the halt command on its own.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();

                                // for the Micro, activate the serial port
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }

                                // Writes the halt command; nothing is read back for it.
                                serialPort1.Write(command);
                                serialPort1.DiscardInBuffer();

                                // for the Micro, shuts the serial port back down

                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // RTS is lowered again after the halt command.
                                    serialPort1.RtsEnable = false;
                                }

                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException x)
                            {
                                // A failed halt skips the position query, so PositionTxtBx keeps
                                // its previous value.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException x)
                            {
                                // IO failure on halt: same recovery sequence as the other
                                // exchanges.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " IO Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception x)
                            {
                                // Any other failure on halt is handled the same way.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // GET FINAL POSITION
                            command = ":00#";
                            try
                            {
                                // This is the only exchange in the handler that reads a reply.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();

                                // for the Micro, activate the serial port
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // DTR and RTS are raised for the Micro controller before the
                                    // query is written.
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }

                                // The buffer is discarded before the write only, so a reply that
                                // arrives at once is still there for ReadTo.
                                serialPort1.Write(command);
                                // ReadTo returns the text before the first '#' and removes that
                                // '#' from the buffer; if no '#' arrives within the port's
                                // ReadTimeout it throws TimeoutException, handled by the first
                                // catch below.
                                RecString = serialPort1.ReadTo("#");
                                // Discarding after the read drops anything the controller sent
                                // after the '#'.
                                serialPort1.DiscardInBuffer();

                                // for the Micro, shuts the serial port back down
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    // RTS is lowered only after the reply has been read.
                                    serialPort1.RtsEnable = false;
                                }

                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException x)
                            {
                                // No reply, or a reply without '#', ends here: the position box is
                                // not updated and the port is disconnected.
                                sermutex.ReleaseMutex();
                                 MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException x)
                            {
                                // IO failure during the query: release, report, close and
                                // disconnect.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " IO Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception x)
                            {
                                // Any other failure during the query is handled the same way.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                LogMessageToFile(eventname + " Exception for command :" + command);
                                LogMessageToFile(eventname + " Error message: " + x);
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // if RecString is empty, no response was received - report the problem
                            if (RecString != "")
                            {
                                // Re-appending the '#' that ReadTo consumed restores the full
                                // reply for the log; the Substring below then drops the first
                                // character and that '#'. Because a reply with no '#' ends in the
                                // timeout catch, an empty RecString here means '#' arrived with
                                // nothing before it.
                                RecString = RecString + "#";
                                LogMessageToFile("jogBar: response = " + RecString);
                                // Convert.ToInt32 throws FormatException for a non-numeric body,
                                // which is reported like the halt handler does.
                                try
                                {
                                    // Example: ReadTo returns "X1234", RecString becomes "X1234#"
                                    // (length 6), and Substring(1, 4) gives "1234", so focuserpos
                                    // is 1234. A one-character reply "X" becomes "X#",
                                    // Substring(1, 0) gives "", and Convert.ToInt32 throws
                                    // FormatException.
                                    focuserpos = Convert.ToInt32(RecString.Substring(1, RecString.Length - 2));
                                    // focuserpos is updated before the text box, so the field and
                                    // the display hold the same number after a successful read.
                                    PositionTxtBx.Text = focuserpos.ToString();
                                    PositionTxtBx.Update();
                                }
                                catch (FormatException)
                                {
                                    // On a conversion failure, focuserpos and PositionTxtBx keep
                                    // their previous values and only the status bar and log report
                                    // it.
                                    StatusMsgBar.Text = "Conversion error for Get Position";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("jogBar: Error converting focuser position : " + RecString);
                                }
                            }
                            else
                            {
                                // An empty reply body leaves the position unchanged and, unlike
                                // the serial exceptions, keeps the port connected.
                                StatusMsgBar.Text = "Get Position - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile("jogBar: No response from controller");
                            }
                        }

                    }
                    else // reset trackbar - ignore jogging if focus is moving
                    {
                        // Logged each time the bar is moved while ismoving is true.
                        LogMessageToFile("jogBar: Focuser is moving - jogging ignored");
                        // Setting Value raises ValueChanged again. Example: the bar is moved to 1
                        // while moving; this line sets 0, the nested call finds ismoving still
                        // true and sets 0 again, and since the value no longer changes, no further
                        // event fires.
                        jogBar.Value = 0;
                    }

                }
                else
                {
                    // Nothing is sent and the bar is left where the user put it.
                    LogMessageToFile("jogBar: ALERT CONNECTEDSTATE IS FALSE");
                    StatusMsgBar.Text = "Focuser is not connected";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                // A closed port is reported, and then the disconnect handler runs even though
                // there is no open port left to close.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("JogBar: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Serial Port is not open";
                StatusMsgBar.Update();
                // Runs DisconnectBtn_Click synchronously, with this form as sender and
                // EventArgs.Empty.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }

            // Reached only when no catch block returned, including the ignored-jog, not-connected
            // and closed-port paths.
            LogMessageToFile(eventname + " =END===========================================================");
        }

    }
}
