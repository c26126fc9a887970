/*
 * Stops the focuser from the halt button. It sends the halt command to the controller over the
 * serial port, then polls until the controller reports no movement, then reads back the position
 * and shows it in the position box. Each serial exchange takes sermutex, clears the input buffer,
 * and optionally asserts DTR and RTS when the ControllerIsAMicro setting is on. It then writes one
 * command, reads up to the '#' terminator when a reply is expected, and releases the mutex. If an
 * exchange throws, the handler releases the mutex, shows a message box, logs, closes the port,
 * runs the disconnect handler and ends. The status bar gets Update after each change, so its
 * messages repaint while the handler is still working.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace VelviFen
{
    public partial class Focuser : Form
    {

        /// <summary>
        /// Does the serial work only when the port is open and ConnectedState is true. If the port
        /// is open but not connected, it only shows a status message. If the port is closed, it
        /// also runs the disconnect handler. It writes the shared fields RecString, ismoving and
        /// focuserpos, and other code can read them after this returns.
        /// </summary>
        private void haltbtn_Click(object sender, System.EventArgs e)
        {
            // Prefix for the START and END markers and for every error log line. Some other log
            // lines spell out "halt:" directly, so changing this does not rename them.
            string Caption = "halt:";
            LogMessageToFile(Caption + " =START=========================================================");
            // Clearing and then calling Update repaints the empty status bar at once, before the
            // blocking serial exchanges begin.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();
            // A closed port skips all commands and goes to the branch that logs an error and runs
            // the disconnect handler.
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("halt: Serial Port is Open");
                // With an open port but ConnectedState false, nothing is sent to the controller.
                // The user only sees a status message.
                if (ConnectedState)
                {
                    LogMessageToFile("halt: ConnectedState is true");

                    LogMessageToFile("halt: Sending halt command");
                    // Halt command. Every command here is ':' plus a two-digit code plus '#', and
                    // replies are read up to a '#'. The variable is reused for each command, so
                    // the catch blocks log the command that actually failed.
                    string command = ":27#";
                    try
                    {
                        // WaitOne blocks until the mutex is free, so this exchange cannot
                        // interleave with other code using sermutex on the same port. Each path
                        // below releases it once: at the end of the try on success, or as the
                        // first step of each catch.
                        sermutex.WaitOne(); //Request semaphore
                        // Drops bytes left over from earlier traffic. The controller's answer to a
                        // later read then starts clean.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            // With the ControllerIsAMicro setting on, DTR and RTS are asserted
                            // before the write. After the exchange only RTS is dropped, so DTR
                            // stays asserted.
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        // Halt expects no reply here. The DiscardInBuffer that follows throws away
                        // whatever bytes have already arrived, so they cannot be mistaken for the
                        // answer to the next query.
                        serialPort1.Write(command);
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        // Released before the pause, so other code waiting on sermutex can use the
                        // port while this handler waits.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException ex)
                    {
                        // Releasing first matters because MessageBox.Show blocks until the user
                        // closes it. Otherwise the port mutex would stay held the whole time.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Timeout Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        // The port is closed before the disconnect handler runs. When
                        // Control.Invoke gets an EventHandler with no arguments, it calls it with
                        // the form as sender and EventArgs.Empty.
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        // Returning skips the movement polling and the position read. The END
                        // marker is not logged on this path.
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // Same recovery as the timeout case, with a different message. IOException
                        // comes from a port-level failure rather than a missing reply.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " IO Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Catch-all for any other failure in the exchange. An example is
                        // SerialPort throwing InvalidOperationException because the port was
                        // closed in the meantime.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }//end of try catch statement

                    // The halt command doesn't seem to interrupt a focuser in the middle of a move, so there is a loop
                    // here to wait for the focuser to stop.

                    PauseForTime(0, 100); //PauseTime

                    // Second phase: ask the controller whether the motor is still moving, and set
                    // ismoving from the reply.
                    LogMessageToFile("halt: Check if focuser is moving");
                    command = ":01#";
                    try
                    {
                        sermutex.WaitOne(); //Request semaphore
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        // ReadTo blocks until a '#' arrives and returns the text before it without
                        // the '#'. If the port's read timeout passes first, it throws
                        // TimeoutException, which is handled by the first catch.
                        RecString = serialPort1.ReadTo("#");
                        // Discards any bytes that came after the '#', so they do not prefix the
                        // reply to the next command.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Timeout Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " IO Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }//end of try catch statement

                    // ReadTo does not return null, so an empty string is the only no-data case. It
                    // happens when the controller sends a bare '#'.
                    if (RecString != "")
                    {
                        RecString += "#";
                        LogMessageToFile("halt: response = " + RecString);
                        // ReadTo strips the '#' terminator, and the line above puts it back so the log
                        // shows the full reply. This line then drops the first character and the
                        // '#'. Example: ReadTo returns "X5", RecString becomes "X5#" (length 3),
                        // and Substring(1, 1) gives "5". A one-character reply such as "5" becomes
                        // "5#", Substring(1, 0) gives "", and that lands in the FormatException
                        // handler.
                        string inputstring = RecString.Substring(1, RecString.Length - 2);
                        try
                        {
                            // Any nonzero value counts as moving, including negatives. For
                            // example, "X1" gives "1" and ismoving true, while "X0" gives "0" and
                            // ismoving false.
                            if (Convert.ToInt32(inputstring) == 0)
                            {
                                ismoving = false;
                            }
                            else { ismoving = true; };
                        }
                        catch (FormatException)
                        {
                            // On a FormatException, ismoving keeps its earlier value. A number
                            // outside the Int32 range raises OverflowException, which this catch
                            // does not take, and that exception leaves the handler after the mutex
                            // was already released.
                            StatusMsgBar.Text = "Conversion error for is moving";
                            StatusMsgBar.Update();
                            LogMessageToFile("halt: Error converting ismoving : " + inputstring);
                        }
                    }
                    else
                    {
                        // With an empty reply, ismoving is not assigned here. It keeps whatever
                        // value earlier code left in the field, and that value decides whether the
                        // wait loop runs.
                        StatusMsgBar.Text = "Is moving - No response from controller";
                        StatusMsgBar.Update();
                    }

                    // The loop ends only when a reply parses to 0. Empty or unparseable replies
                    // leave ismoving true and polling continues, and serial exceptions leave
                    // through their return. There is no limit on the number of passes.
                    while (ismoving)
                    {
                        StatusMsgBar.Text = "Please wait. Focuser is moving";
                        StatusMsgBar.Update();
                        // Waits between polls. Because the handler blocks the form, the status
                        // text set just above is repainted by hand first.
                        PauseForTime(1, 0); //PauseTime

                        command = ":01#";
                        try
                        {
                            // Each poll takes and releases the mutex on its own, so other users of
                            // sermutex can reach the port between polls.
                            sermutex.WaitOne(); //Request semaphore
                            serialPort1.DiscardInBuffer();
                            if (Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.DtrEnable = true;
                                serialPort1.RtsEnable = true;
                            }
                            serialPort1.Write(command);
                            RecString = serialPort1.ReadTo("#");
                            serialPort1.DiscardInBuffer();
                            if (Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;
                            }
                            sermutex.ReleaseMutex();
                        }
                        catch (TimeoutException ex)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(Caption + " Timeout Exception for command :" + command);
                            LogMessageToFile(Caption + " Error message: " + ex);
                            LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(Caption + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException ex)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(Caption + " IO Exception for command :" + command);
                            LogMessageToFile(Caption + " Error message: " + ex);
                            LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(Caption + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception ex)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(Caption + " Exception for command :" + command);
                            LogMessageToFile(Caption + " Error message: " + ex);
                            LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(Caption + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }//end of try catch statement

                        // Same parsing as the check before the loop: drop the first character and
                        // the re-added '#', then compare the number with 0.
                        if (RecString != "")
                        {
                            RecString += "#";
                            LogMessageToFile("halt: response = " + RecString);
                            // Example: ReadTo returns "X0", RecString becomes "X0#" (length 3),
                            // and Substring(1, 1) gives "0", which ends the loop.
                            string inputstring = RecString.Substring(1, RecString.Length - 2);
                            try
                            {
                                if (Convert.ToInt32(inputstring) == 0)
                                {
                                    ismoving = false;
                                }
                                else { ismoving = true; };
                            }
                            catch (FormatException)
                            {
                                // An unparseable reply leaves ismoving true, so the loop polls
                                // again after the next pause.
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile("halt: Error converting ismoving : " + inputstring);
                            }
                        }
                        else
                        {
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                            // Unlike the check before the loop, an empty reply inside the loop is
                            // also logged.
                            LogMessageToFile("halt: No response from controller");
                        }
                    }//end of while block

                    // Reached once ismoving is false, either from a reply of 0 or because the
                    // field was already false before the loop.
                    StatusMsgBar.Text = "Focuser has stopped";
                    StatusMsgBar.Update();
                    LogMessageToFile("halt: focuser has stopped");

                    LogMessageToFile("halt: Get Position");
                    // Third phase: read the current position, so the position box matches where
                    // the motor stopped.
                    command = ":00#";
                    try
                    {
                        sermutex.WaitOne(); //Request semaphore
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        RecString = serialPort1.ReadTo("#");
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Timeout Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " IO Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(Caption + " Exception for command :" + command);
                        LogMessageToFile(Caption + " Error message: " + ex);
                        LogMessageToFile(Caption + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(Caption + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }//end of try catch statement

                    if (RecString != "")
                    {
                        RecString += "#";
                        LogMessageToFile("halt: response = " + RecString);
                        // Example: ReadTo returns "X4500", RecString becomes "X4500#" (length 6),
                        // and Substring(1, 4) gives "4500".
                        string inputstring = RecString.Substring(1, RecString.Length - 2);
                        try
                        {
                            // Parsed as Int64, so negative replies are accepted, for example
                            // "X-20" gives -20. On a FormatException, focuserpos and the position
                            // box keep their earlier values.
                            focuserpos = Convert.ToInt64(inputstring);
                            // Update repaints the box at once, since the form is not processing
                            // messages while this handler runs.
                            PositionTxtBx.Text = focuserpos.ToString();
                            PositionTxtBx.Update();
                            // Replaces the "Focuser has stopped" text set just before the position
                            // read.
                            StatusMsgBar.Text = "Focuser stopped";
                            StatusMsgBar.Update();
                            LogMessageToFile("halt: Focuser stopped");
                        }
                        catch (FormatException)
                        {
                            StatusMsgBar.Text = "Conversion error for Get Position";
                            StatusMsgBar.Update();
                            LogMessageToFile("halt: Error converting focuser position : " + inputstring);
                        }
                    }
                    else
                    {
                        // An empty reply leaves focuserpos and the position box unchanged. The
                        // status bar reports the missing answer.
                        StatusMsgBar.Text = "Get Position - No response from controller";
                        StatusMsgBar.Update();
                        LogMessageToFile("halt: No response from controller");
                    }
                }
                else
                {
                    // The port is open but ConnectedState is false. No command is sent, and the
                    // disconnect handler is not run.
                    LogMessageToFile("halt: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("Halt: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Runs the disconnect handler even though the port is already closed, so the
                // form's connection state is brought in line with the port.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            // Logged after normal completion and after the not-connected and closed-port branches.
            // It is not logged after any of the exception returns.
            LogMessageToFile(Caption + " =END===========================================================");
        }

    }
}
