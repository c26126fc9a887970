/*
 * Menu handlers that read and set the temperature probe resolution on a focuser controller over a
 * serial port, and keep four resolution menu checks in step with it. Each handler needs the port
 * open and ConnectedState true, then holds sermutex around one command exchange so no other code
 * using serialPort1 can mix its bytes into the exchange. The query sends a command, reads a reply
 * ending in '#', takes the number between the first and last characters and maps 9 through 12 to
 * the 0.5, 0.25, 0.125 and 0.0625 degree checks. The four set handlers write a fixed command
 * without reading a reply, then check one item and clear the other three. Any exception in an
 * exchange releases the mutex, shows an error box, closes the port and runs DisconnectBtn_Click; a
 * port found closed also runs that handler.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System.IO;


namespace VelviFen
{
    public partial class Focuser : Form
    {   

        /// <summary>
        /// Asks the controller for its current resolution and ticks the matching menu item. Checks
        /// run in order: port open, then ConnectedState, then the exchange, then parsing. Only the
        /// exchange can force a disconnect. A bad or empty reply leaves the connection up and only
        /// shows a warning.
        /// </summary>
        private void getTemperaturePrecisionMenuItem_Click(object sender, EventArgs e)
        {
            // Prefix for every log line from this handler, so one call's START to END block can be
            // found in the log file.
            String TAG = "GetTempPrecision:";

            LogMessageToFile(TAG + " =START=========================================================");

            // Clear and Update repaint the status bar now, because the serial read below blocks
            // the UI thread and a later repaint would not show until it returns.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();

            // A closed port falls through to the outer else, which sends the form through its
            // disconnect handler rather than only reporting.
            if (serialPort1.IsOpen)  // Pro     
            {
                LogMessageToFile("GetTempPrecision: Serial Port is Open");
                // The port can be open while ConnectedState is still false; in that case nothing
                // is sent and only a status message is shown.
                if (ConnectedState)
                {                                       
                    LogMessageToFile("GetTempPrecision: ConnectedState is true");               
                    LogMessageToFile("GetTempPrecision: Get precision");

                    // Query command; the set handlers use the same ':' start and '#' end with "20"
                    // plus the resolution value.
                    String strToSend = ":21#";

                    try
                    {
                        // only access serial port on one thread at a time
                        sermutex.WaitOne();

                        // Drops any stale bytes already received, so ReadTo below reads only the
                        // reply to this command and not leftover data from an earlier exchange.
                        serialPort1.DiscardInBuffer();
                    
                        // With ControllerIsAMicro set, DTR and RTS are asserted before writing;
                        // RTS is dropped again after the exchange, while DTR stays asserted.
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                                  serialPort1.DtrEnable = true;
                                  serialPort1.RtsEnable = true;
                        }

                        // Write and ReadTo run while sermutex is held, so a command from another
                        // thread cannot come between this request and its reply.
                        serialPort1.Write(strToSend);
                    
                        // ReadTo blocks until '#' arrives or the port read timeout expires, and
                        // returns the text before the '#' without it; a timeout raises
                        // TimeoutException and ends in the disconnect path below.
                        RecString = serialPort1.ReadTo("#");    //response ends with #
                      
                        // Clears anything the controller sent after the '#', so the next exchange
                        // on this port starts with an empty input buffer.
                        serialPort1.DiscardInBuffer();

                    // Lowers RTS only; DTR set above is left asserted for later exchanges.
                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.RtsEnable = false;
                    }

                        // Normal release point. Each catch below releases the mutex itself before
                        // doing anything else, so every path out of the try gives it back.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException timeoutExcp)
                    {
                        // The mutex is released before the modal MessageBox, so other users of the
                        // port are not blocked while the dialog waits for the user.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Timeout Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + timeoutExcp);
                        
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + '\n' + "Disconnecting";
                        StatusMsgBar.Update();
                        // The port is closed here before the disconnect handler runs, so that
                        // handler starts with the port already shut.
                        serialPort1.Close();
                        // Invoke runs DisconnectBtn_Click on the form's UI thread; for an
                        // EventHandler with no arguments WinForms passes the form as sender and
                        // EventArgs.Empty. The return skips parsing because RecString is not valid
                        // for this call.
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        // An IOException gets the same handling as a timeout (release, dialog,
                        // log, close, disconnect), only with different text.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " IO Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                      

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Catch-all for any other exception in the exchange, for example one from
                        // a port that is no longer usable; it takes the same disconnect route.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }

                     // Process the response
                    if (RecString != "")
                    {
                        // ReadTo dropped the '#', so one is put back to rebuild the full reply
                        // before it is logged and trimmed.
                        RecString = RecString + '#';

                        // The logged reply includes the restored '#', which helps when checking
                        // the framing of a bad reply.
                        LogMessageToFile(TAG + " response = " + RecString);

                        // pull off leading colon and trailing hashmark
                        String numstring = RecString.Substring(1, RecString.Length - 2);

                        // convert to int
                        try
                        {
                            // Text that is not a plain integer, such as "1a" or "", raises
                            // FormatException and goes to the warning branch below; the menu
                            // checks are not changed then.
                            int tempres = Convert.ToInt32(numstring);
                            // The raw number is shown first; the switch below appends the degree
                            // value for the known codes.
                            StatusMsgBar.Text = "Temperature probe resolution = " + tempres.ToString();
                            StatusMsgBar.Update();

                            // Codes 9, 10, 11 and 12 map to 0.5, 0.25, 0.125 and 0.0625 degrees,
                            // each step halving the previous one. Each case sets all four Checked
                            // flags, so exactly one item is ticked whatever was ticked before.
                            switch (tempres)
                            {
                                // 9 means 0.5 degrees; the same pairing is used by
                                // set05DegreesResolutionMenuItem_Click, which sends ":209#".
                                case 9:
                                    set05DegreesResolutionMenuItem.Checked = true;
                                    set025DegreesResolutionMenuItem.Checked = false;
                                    set0125DegreesResolutionMenuItem.Checked = false;
                                    set00625DegreesResolutionMenuItem.Checked = false;
                                    StatusMsgBar.Text = StatusMsgBar.Text + "  (0.5degrees)";
                                    break;
                                // 10 means 0.25 degrees, matching the ":2010#" command sent by
                                // set025DegreesResolutionMenuItem_Click.
                                case 10:
                                    set05DegreesResolutionMenuItem.Checked = false;
                                    set025DegreesResolutionMenuItem.Checked = true;
                                    set0125DegreesResolutionMenuItem.Checked = false;
                                    set00625DegreesResolutionMenuItem.Checked = false;
                                    StatusMsgBar.Text = StatusMsgBar.Text + "  (0.25degrees)";
                                    break;
                                // 11 means 0.125 degrees, matching the ":2011#" command sent by
                                // set0125DegreesResolutionMenuItem_Click.
                                case 11:
                                    set05DegreesResolutionMenuItem.Checked = false;
                                    set025DegreesResolutionMenuItem.Checked = false;
                                    set0125DegreesResolutionMenuItem.Checked = true;
                                    set00625DegreesResolutionMenuItem.Checked = false;
                                    StatusMsgBar.Text = StatusMsgBar.Text + "  (0.125degrees)";
                                    break;
                                // 12 means 0.0625 degrees, matching the ":2012#" command sent by
                                // set00625DegreesResolutionMenuItem_Click.
                                case 12:
                                    set05DegreesResolutionMenuItem.Checked = false;
                                    set025DegreesResolutionMenuItem.Checked = false;
                                    set0125DegreesResolutionMenuItem.Checked = false;
                                    set00625DegreesResolutionMenuItem.Checked = true;
                                    StatusMsgBar.Text = StatusMsgBar.Text + "  (0.0625degrees)";
                                    break;
                                // Any other integer, e.g. 8 or 13, ticks the 0.5 degree item but
                                // adds no degree text, so the status bar shows only the raw
                                // number.
                                default:
                                    set05DegreesResolutionMenuItem.Checked = true;
                                    set025DegreesResolutionMenuItem.Checked = false;
                                    set0125DegreesResolutionMenuItem.Checked = false;
                                    set00625DegreesResolutionMenuItem.Checked = false;                                   
                                    break;
                            }

                            // A single repaint after the switch shows the raw number and the
                            // appended degree text together.
                            StatusMsgBar.Update();
                        }
                        catch (FormatException ex)
                        {
                            // The warning names the command without its leading ':' and shows the
                            // reply with the '#' already added back. The connection stays open.
                            LogMessageToFile(TAG + " RECEIVESTRING RAW  RESPONSE FOR GET TEMPRESOLUTION IS INVALID: " + "21#" + ": " + RecString + "\n" + ex);
                            StatusMsgBar.Text = "WARNING: Invalid response for get tempresolution: " + "21#" + " " + RecString;
                            StatusMsgBar.Update();
                        }
                    }
                    else   // recstring = ""
                    {
                        // Reached when ReadTo returned an empty string, meaning '#' came first.
                        // Unlike a timeout this does not disconnect, and the menu checks are left
                        // as they were.
                        StatusMsgBar.Text = "Get temperature precision - No response from controller";
                        StatusMsgBar.Update();
                        LogMessageToFile(TAG + " No response from controller");
                    }
                }   // ControllerConnected
                else          
                {
                    // The port is open but ConnectedState is false: nothing is written to the port
                    // and the mutex is never taken.
                    LogMessageToFile(TAG + " ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                } // else focuser not connected
            }   // serial port is closed - attempted access
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile(TAG + " ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // The status text is set and painted before Invoke, so the user sees the reason
                // before the disconnect handler runs.
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Called even though the port is already closed, so the disconnect handler can
                // bring the form's connection state in line with the port.
                this.Invoke((EventHandler)(DisconnectBtn_Click));
            }
            // Written on every path that does not return from a catch block; those paths end their
            // log block with the disconnect lines instead.
            LogMessageToFile(TAG + " =END===========================================================");


        }

        /// <summary>
        /// Sets the controller to resolution code 9 (0.5 degrees). The menu checks change only
        /// after the write succeeds; on an exception the handler returns first, so the checks still
        /// show the previous setting.
        /// </summary>
        private void set05DegreesResolutionMenuItem_Click(object sender, EventArgs e)
        {
            // The digit in the tag is the code sent below, so log lines match the value in the
            // command.
            String TAG = "setTempPrecision9:";

            LogMessageToFile(TAG + " =START=========================================================");

            StatusMsgBar.Clear();

            StatusMsgBar.Update();
            if (serialPort1.IsOpen)  // Pro     
            {
                LogMessageToFile("setTempPrecision9: Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile("setTempPrecision9: ConnectedState is true");
                    LogMessageToFile("setTempPrecision0: Set precision 9");
                    
                    // Set command: ':' and '#' around "20" plus the code 9.
                    // getTemperaturePrecisionMenuItem_Click maps the same 9 back to 0.5 degrees.
                    String strToSend = ":209#";

                    try
                    {
                        // only access serial port on one thread at a time
                        sermutex.WaitOne();

                        // Empties the input buffer before writing, as the query does, so the
                        // exchange starts from a known state.
                        serialPort1.DiscardInBuffer();

                    // Same DTR/RTS handling as the query: both are raised before the write when
                    // ControllerIsAMicro is set.
                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.DtrEnable = true;
                                 serialPort1.RtsEnable = true;
                    }

                    // Only the write is done; there is no ReadTo, so a TimeoutException here can
                    // only come from the write.
                    serialPort1.Write(strToSend);                    
                        // Any bytes the controller has sent back by now are thrown away, so this
                        // handler never checks an acknowledgement; whether the value took effect
                        // is only seen by running the get handler.
                        serialPort1.DiscardInBuffer();

                    // RTS goes low after the write, matching the query exchange; DTR stays high.
                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.RtsEnable = false;
                    }

                        // Released before the status and menu updates below, because those only
                        // touch UI state and not the port.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException timeoutExcp)
                    {
                        // Same disconnect sequence as in the query handler; the early return keeps
                        // the menu checks unchanged when the write fails.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Timeout Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + timeoutExcp);
                        
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + '\n' + "Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " IO Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                        

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                      
                       
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }

                    // Reached only after a successful write. The text describes what was sent, not
                    // a value read back from the controller.
                    StatusMsgBar.Text = "Set resolution to 0.5 degrees";
                    StatusMsgBar.Update();
                    // Exactly one of the four items is checked, the same rule the get handler's
                    // switch keeps.
                    set05DegreesResolutionMenuItem.Checked = true;
                    set025DegreesResolutionMenuItem.Checked = false;
                    set0125DegreesResolutionMenuItem.Checked = false; 
                    set00625DegreesResolutionMenuItem.Checked = false;
                }   //ControllerConnected
                else          
                {
                    // No write happens in this case, so the controller and the menu checks both
                    // keep their current values.
                    LogMessageToFile(TAG + " ALERT CONNECTEDSTATE IS FALSE");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                } // else focuser not connected
            }   // serial port is closed - attempted access
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("SetTempPrecision9: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // Closed-port path, the same as in the query handler: show the error, then run the
                // disconnect handler on the UI thread.
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                this.Invoke((EventHandler)(DisconnectBtn_Click));
            }
            // End marker for this handler's log block, so the entries between START and END can be
            // read as one call.
            LogMessageToFile(TAG + " =END===========================================================");
        }

        /// <summary>
        /// Sets resolution code 10 (0.25 degrees). It has the same steps as the 0.5 degree handler;
        /// only the command, log tag, status text and checked item differ.
        /// </summary>
        private void set025DegreesResolutionMenuItem_Click(object sender, EventArgs e)
        {
            String TAG = "setTempPrecision10:";

            LogMessageToFile(TAG + " =START=========================================================");

            StatusMsgBar.Clear();

            StatusMsgBar.Update();
            if (serialPort1.IsOpen)  // Pro     
            {
                LogMessageToFile("setTempPrecision10: Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile("setTempPrecision10: ConnectedState is true");
                    LogMessageToFile("setTempPrecision10: Set precision 10");
                   
                    // Code 10 after the "20" prefix; the get handler reads 10 back as 0.25
                    // degrees.
                    String strToSend = ":2010#";

                    try
                    {
                        // only access serial port on one thread at a time
                        sermutex.WaitOne();

                        // Clears stale input before the write so the discard after the write
                        // affects only this exchange.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.DtrEnable = true;
                                 serialPort1.RtsEnable = true;
                    }

                        // Write with no reply read; a TimeoutException from here comes from the
                        // port's write timeout.
                        serialPort1.Write(strToSend);                    
                        // Discards whatever reply has arrived; the value is not confirmed here.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.RtsEnable = false;
                    }

                        // Mutex given back before the UI updates, as in the other set handlers.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException timeoutExcp)
                    {
                        // Failure during the write: mutex released, error shown, port closed,
                        // disconnect handler invoked, and the menu is left unchanged by the
                        // return.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Timeout Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + timeoutExcp);
                        
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + '\n' + "Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " IO Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                        

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                        

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }

                    // Runs only if the write raised no exception; the status text reports the
                    // requested value.
                    StatusMsgBar.Text = "Set resolution to 0.25 degrees";
                    StatusMsgBar.Update();
                    set05DegreesResolutionMenuItem.Checked = false;
                    // Only the 0.25 degree item ends up ticked, keeping the four items mutually
                    // exclusive.
                    set025DegreesResolutionMenuItem.Checked = true;
                    set0125DegreesResolutionMenuItem.Checked = false;
                    set00625DegreesResolutionMenuItem.Checked = false;
                }   //ControllerConnected
                else          
                {
                    // ConnectedState false with the port open: nothing is sent, only status and
                    // log are updated.
                    LogMessageToFile(TAG + " ALERT CONNECTEDSTATE IS FALSE");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                } // else focuser not connected
            }   // serial port is closed - attempted access
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("SetTempPrecision10: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // Port found closed: the error is shown, then the form is routed through
                // DisconnectBtn_Click.
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                this.Invoke((EventHandler)(DisconnectBtn_Click));
            }
            LogMessageToFile(TAG + " =END===========================================================");
        }

        /// <summary>
        /// Sets resolution code 11 (0.125 degrees) with the same write-only exchange as the other
        /// set handlers. It also clears the status bar again before each final message.
        /// </summary>
        private void set0125DegreesResolutionMenuItem_Click(object sender, EventArgs e)
        {
            String TAG = "setTempPrecision11:";

            LogMessageToFile(TAG + " =START=========================================================");

            StatusMsgBar.Clear();

            StatusMsgBar.Update();
            if (serialPort1.IsOpen)  // Pro     
            {
                LogMessageToFile("setTempPrecision11: Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile("setTempPrecision11: ConnectedState is true");
                    LogMessageToFile("setTempPrecision11: Set precision 11");

                    // Code 11 after "20"; the get handler maps 11 to 0.125 degrees.
                    String strToSend = ":2011#";

                    try
                    {
                        // only access serial port on one thread at a time
                        sermutex.WaitOne();

                        // Empties the input buffer before sending, as the other handlers do.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.DtrEnable = true;
                                 serialPort1.RtsEnable = true;
                    }

                        // Fire-and-forget write while sermutex is held; no reply is waited for.
                        serialPort1.Write(strToSend);                    
                        // Removes any reply already received; a reply that arrives after this call
                        // stays in the buffer until the next exchange clears it.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.RtsEnable = false;
                    }

                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException timeoutExcp)
                    {
                        // Any failed write ends here: the mutex is freed first, then the port is
                        // closed and the disconnect handler is run.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Timeout Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + timeoutExcp);
                        
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + '\n' + "Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " IO Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                        

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);
                       
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }

                    // Clear before setting Text removes the earlier status text, so only the new
                    // message shows.
                    StatusMsgBar.Clear();
                    StatusMsgBar.Text = "Set resolution to 0.125 degrees";
                    StatusMsgBar.Update();
                    set05DegreesResolutionMenuItem.Checked = false;
                    set025DegreesResolutionMenuItem.Checked = false;
                    // Only the 0.125 degree item is ticked after a successful write.
                    set0125DegreesResolutionMenuItem.Checked = true;
                    set00625DegreesResolutionMenuItem.Checked = false;
                }   //ControllerConnected
                else          
                {
                    // Not connected: no command is sent and the menu keeps its current check.
                    LogMessageToFile(TAG + " ALERT CONNECTEDSTATE IS FALSE");
                    StatusMsgBar.Clear();
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                } // else focuser not connected
            }   // serial port is closed - attempted access
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("SetTempPrecision11: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // Closed port: status is cleared and replaced, then the disconnect handler runs
                // through Invoke.
                StatusMsgBar.Clear();
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                this.Invoke((EventHandler)(DisconnectBtn_Click));
            }
            LogMessageToFile(TAG + " =END===========================================================");
        }

        /// <summary>
        /// Sets resolution code 12 (0.0625 degrees), the finest of the four, with the same checks,
        /// locking and error handling as the other set handlers.
        /// </summary>
        private void set00625DegreesResolutionMenuItem_Click(object sender, EventArgs e)
        {
            String TAG = "setTempPrecision12:";

            LogMessageToFile(TAG + " =START=========================================================");

            StatusMsgBar.Clear();
            StatusMsgBar.Update();
       
            if (serialPort1.IsOpen)  // Pro     
            {
                LogMessageToFile("setTempPrecision12: Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile("setTempPrecision12: ConnectedState is true");
                    LogMessageToFile("setTempPrecision12: Set precision 12");

                    // Code 12 after "20"; the get handler maps 12 to 0.0625 degrees.
                    String strToSend = ":2012#";

                    try
                    {
                        // only access serial port on one thread at a time
                        sermutex.WaitOne();

                        // Clears old input before the write so this exchange starts with an empty
                        // buffer.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.DtrEnable = true;
                                 serialPort1.RtsEnable = true;
                    }

                    // The write is the only I/O on the port here; no reply is read.
                    serialPort1.Write(strToSend);                    
                        // Any acknowledgement is discarded, so success is judged only by the write
                        // not raising an exception.
                        serialPort1.DiscardInBuffer();

                    if (Properties.Settings.Default.ControllerIsAMicro)
                    {
                                 serialPort1.RtsEnable = false;
                    }

                        // The mutex is freed once the port work is done, before any UI change.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException timeoutExcp)
                    {
                        // Failure path: mutex released, dialog shown, port closed, form
                        // disconnected through DisconnectBtn_Click.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Timeout Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + timeoutExcp);
                        
                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + '\n' + "Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " IO Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                        

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(TAG + " Exception for command :" + strToSend);
                        LogMessageToFile(TAG + " Error message: " + ex);                       

                        LogMessageToFile(TAG + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(TAG + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke((EventHandler)(DisconnectBtn_Click));
                        return;
                    }

                    // Status and menu change only after a successful write, so they match what was
                    // sent.
                    StatusMsgBar.Clear();
                    StatusMsgBar.Text = "Set resolution to 0.0625 degrees";
                    StatusMsgBar.Update();
                    set05DegreesResolutionMenuItem.Checked = false;
                    set025DegreesResolutionMenuItem.Checked = false;
                    set0125DegreesResolutionMenuItem.Checked = false;
                    // Leaves the 0.0625 degree item as the only checked one.
                    set00625DegreesResolutionMenuItem.Checked = true;
                }   //ControllerConnected
                else          
                {
                    // The port is open but ConnectedState is false, so nothing is sent to the
                    // controller.
                    LogMessageToFile(TAG + " ERROR CONNECTEDSTATE IS FALSE");
                    StatusMsgBar.Clear();
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                } // else focuser not connected
            }   // serial port is closed - attempted access
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("SetTempPrecision12: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                StatusMsgBar.Clear();
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // As in the other handlers, a closed port is treated as a lost connection and goes
                // through the disconnect handler on the UI thread.
                this.Invoke((EventHandler)(DisconnectBtn_Click));
            }
            // End marker that closes this handler's log block.
            LogMessageToFile(TAG + " =END===========================================================");
        }

   }
}
