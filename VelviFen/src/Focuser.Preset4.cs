/*
 * Moves the focuser to the position stored in preset 4, talking to the controller over serialPort1
 * while the form's UI thread waits. The menu handler first checks three things: the port is open,
 * the form thinks it is connected, and temperature compensation is off. It then asks the
 * controller whether it is moving and sends the move only when the answer is not moving. After the
 * move it polls the moving status until a reply reads zero, then reads back the position and shows
 * it. Every serial exchange holds sermutex, and any serial exception closes the port and runs
 * DisconnectBtn_Click before returning.
 */
namespace VelviFen
{
	public partial class Focuser : System.Windows.Forms.Form
	{

        /// <summary>
        /// Click handler for the go-to-preset-4 menu item. It returns nothing and leaves its
        /// results in the shared fields ismoving, targetposition, focuserpos and RecString, and on
        /// StatusMsgBar and PositionTxtBx. It runs entirely on the UI thread and blocks it for the
        /// whole move, including the polling loop.
        /// </summary>
        private void gotoPreset4MenuItem_Click(object sender, System.EventArgs e)
        {
            // Prefix for every log line of this handler, so its START and END entries and all
            // steps between them can be found together in the log file.
            string ROUTINENAME = "gotoPreset4";
            LogMessageToFile(ROUTINENAME + " =START=========================================================");
            // Clearing and then calling Update repaints the status bar at once. Because the
            // handler blocks the UI thread, later status text appears only because each assignment
            // is followed by Update.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();
            // Three guards nest here: open port, then ConnectedState, then temperature
            // compensation off. Each failing guard reports to the status bar and log, and only the
            // closed-port case also runs the disconnect handler.
            if (serialPort1.IsOpen)
            {
                LogMessageToFile(ROUTINENAME + ": Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile(ROUTINENAME + ": ConnectedState is true");
                    LogMessageToFile(ROUTINENAME + ": Check if TC is ON");
                    // The move is refused while the TempCEnabled setting is true; that branch
                    // restores the position box and returns.
                    if (!(VelviFen.Properties.Settings.Default.TempCEnabled))
                    {
                        LogMessageToFile(ROUTINENAME + ": Temperature compensation is OFF");
                        LogMessageToFile(ROUTINENAME + ": Get is moving status");
                        StatusMsgBar.Text = "Get is moving status";
                        StatusMsgBar.Update();
                        // First status query. The same command string and the same exchange
                        // pattern are used again after the move and in each pass of the wait loop.
                        string cmd = ":01#";
                        try
                        {
                            // sermutex is held for the whole write-and-read so that no other code
                            // using the same mutex can interleave bytes on the port. Every exit
                            // from this try, normal or through any catch, releases it once.
                            sermutex.WaitOne();
                            // Throwing away anything already buffered keeps an old or unsolicited
                            // reply from being taken as the answer to this command.
                            serialPort1.DiscardInBuffer();
                            // When the ControllerIsAMicro setting is on, DTR and RTS are raised
                            // before writing. Afterward only RTS is dropped, so DTR stays raised
                            // between exchanges.
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.DtrEnable = true;
                                serialPort1.RtsEnable = true;
                            }
                            // Only the command text is written. Write, unlike WriteLine, sends the
                            // string as is, with no line ending added.
                            serialPort1.Write(cmd);
                            // ReadTo blocks until a '#' arrives or the port's read timeout
                            // expires, which raises the TimeoutException caught below. The
                            // returned string does not include the '#'.
                            RecString = serialPort1.ReadTo("#");
                            // Bytes that arrived after the '#' are discarded so they cannot leak
                            // into the next exchange.
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                
                                serialPort1.RtsEnable = false;
                            }
                            sermutex.ReleaseMutex();
                        }
                        catch (System.TimeoutException TimeoutPortExcp)
                        {
                            // The catches run from the most specific type to the general
                            // System.Exception, an order the compiler requires. Each catch
                            // releases the mutex first, because the normal release at the end of
                            // the try was skipped.
                            sermutex.ReleaseMutex();
                            // MessageBox.Show is modal, so the cleanup below waits until the user
                            // dismisses the box.
                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            LogMessageToFile(ROUTINENAME + " Timeout Exception for command :" + cmd);
                            LogMessageToFile(ROUTINENAME + " Error message: " + TimeoutPortExcp);
                            LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            // The port is closed here before the disconnect handler runs, so that
                            // handler sees a closed port.
                            serialPort1.Close();
                            // Invoking an EventHandler through Control.Invoke with no arguments
                            // passes this form as sender and EventArgs.Empty. Called from the UI
                            // thread, it runs synchronously before the return.
                            this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                            // Returning here skips the END log line. A log that stops without END
                            // for this routine therefore marks a serial failure or the
                            // compensation refusal.
                            return;
                        }
                        catch (System.IO.IOException IOPortExcp)
                        {
                            // Same cleanup as the timeout case, with a different message.
                            // IOException is a closer match than System.Exception, so its catch
                            // must come before the general one.
                            sermutex.ReleaseMutex();
                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            LogMessageToFile(ROUTINENAME + " IO Exception for command :" + cmd);
                            LogMessageToFile(ROUTINENAME + " Error message: " + IOPortExcp);
                            LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.Exception PortExcp)
                        {
                            // Any other exception from the exchange ends up here with the same
                            // cleanup, including one from a closed or reset port.
                            sermutex.ReleaseMutex();
                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            LogMessageToFile(ROUTINENAME + " Exception for command :" + cmd);
                            LogMessageToFile(ROUTINENAME + " Error message: " + PortExcp);
                            LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        // An empty reply leaves ismoving at its previous value, because the field
                        // is assigned only on a successful parse.
                        if (RecString != "")
                        {
                            // Adding the '#' back makes the string match the full framed reply, so
                            // the Substring below drops the first character and the '#'. For a
                            // read of "P1234" the string becomes "P1234#", length 6, and
                            // Substring(1, 4) gives "1234".
                            RecString = RecString + "#";
                            LogMessageToFile(ROUTINENAME + ": response = " + RecString);
                            // A one-character read gives Substring(1, 0), an empty string, which
                            // Convert.ToInt32 rejects with a FormatException caught below.
                            string ResponseWithoutSymbols = RecString.Substring(1, (RecString.Length - 2));
                            try
                            {
                                // Any nonzero number counts as moving: "0" gives false, while "1"
                                // or "5" gives true.
                                ismoving = (System.Convert.ToInt32(ResponseWithoutSymbols) != 0);
                            }
                            catch (System.FormatException)
                            {
                                // A parse failure is only reported. ismoving keeps its earlier
                                // value, and the decision below uses that value.
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile(ROUTINENAME + ": Error converting ismoving : " + ResponseWithoutSymbols);
                            }
                        }
                        else
                        {
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                        }
                        // Only a not-moving status lets the move go ahead; otherwise the handler
                        // just asks the user to wait.
                        if (!(ismoving))
                        {
                            LogMessageToFile(ROUTINENAME + ": Focuser is NOT moving");
                            StatusMsgBar.Text = "Focuser is NOT moving";
                            StatusMsgBar.Update();
                            // The preset is read from application settings and converted to a
                            // 64-bit count, then clamped below before being sent.
                            targetposition = System.Convert.ToInt64(VelviFen.Properties.Settings.Default.PresetPosition4);
                            // Clamps the target to the range 0 through maxSteps. A preset of -50
                            // becomes 0, and with maxSteps at 60000 a preset of 70000 becomes
                            // 60000. A value already in range passes unchanged.
                            if (targetposition < 0)
                            {
                                LogMessageToFile(ROUTINENAME + ": Target position cannot be negative: " + targetposition.ToString());
                                StatusMsgBar.Text = ("Target position cannot be negative: " + targetposition.ToString());
                                StatusMsgBar.Update();
                                targetposition = 0;
                            }
                            if (targetposition > maxSteps)
                            {
                                LogMessageToFile(ROUTINENAME + ": Target position cannot be > maxsteps: " + targetposition.ToString());
                                StatusMsgBar.Text = ("Target position cannot be > maxsteps: " + targetposition.ToString());
                                StatusMsgBar.Update();
                                targetposition = maxSteps;
                            }
                            LogMessageToFile(ROUTINENAME + ": Send target position: " + targetposition.ToString());
                            // For a target of 1234 this builds ":051234#".
                            string movecommand = ":05" + targetposition.ToString() + "#";
                            try
                            {
                                // The move exchange only writes and reads no reply, so a timeout
                                // here comes from the write rather than a read.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                // Sent while the mutex is held. After this, the controller's
                                // progress is tracked only through the status queries that follow.
                                serialPort1.Write(movecommand);
                                // Any bytes that came back after the move command are thrown away,
                                // so the status query that follows reads a fresh reply.
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;
                                }
                                sermutex.ReleaseMutex();
                            }
                            catch (System.TimeoutException TimeoutPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Timeout Exception for command :" + movecommand);
                                LogMessageToFile(ROUTINENAME + " Error message: " + TimeoutPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException IOPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " IO Exception for command :" + movecommand);
                                LogMessageToFile(ROUTINENAME + " Error message: " + IOPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.Exception PortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Exception for command :" + movecommand);
                                LogMessageToFile(ROUTINENAME + " Error message: " + PortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // Moves keyboard focus to the halt button while the move runs.
                            haltbtn.Focus();
                            // PauseForTime is called before the first status query after the move
                            // is sent.
                            PauseForTime(0, 250);
                            // The move has been sent, so it counts as moving until a reply says it has stopped.
                            ismoving = true;
                            //////check moving
                            LogMessageToFile(ROUTINENAME + ": Get if focuser is moving");
                            try
                            {
                                // Second status query, the first one after the move. It reuses cmd
                                // along with the same exchange and error handling as the first
                                // query.
                                cmd = ":01#";
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(cmd);
                                RecString = serialPort1.ReadTo("#");
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    
                                    serialPort1.RtsEnable = false;
                                }
                                // The mutex is released before parsing, so it covers only the port
                                // traffic and not the UI and log updates.
                                sermutex.ReleaseMutex();
                            }
                            catch (System.TimeoutException TimeoutPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Timeout Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + TimeoutPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException IOPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " IO Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + IOPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.Exception PortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + PortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // The parsing here matches the first query. An empty or unparsable
                            // reply leaves ismoving true, so the wait loop below starts.
                            if (RecString != "")
                            {
                                // Same trace as before: a read of "P0" becomes "P0#", and
                                // Substring(1, 1) gives "0", which sets ismoving false and skips
                                // the loop.
                                RecString = RecString + "#";
                                LogMessageToFile(ROUTINENAME + ": response = " + RecString);
                                string ResponseWithoutSymbols = RecString.Substring(1, (RecString.Length - 2));
                                try
                                {
                                    ismoving = (System.Convert.ToInt32(ResponseWithoutSymbols) != 0);
                                }
                                catch (System.FormatException)
                                {
                                    StatusMsgBar.Text = "Conversion error for is moving";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(ROUTINENAME + ": Error converting ismoving : " + ResponseWithoutSymbols);
                                }
                            }
                            else
                            {
                                StatusMsgBar.Text = "Is moving - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile(ROUTINENAME + ": No response from controller");
                            }
                            ////check moving
                            LogMessageToFile(ROUTINENAME + ": Wait whilst focuser is moving");
                            // The loop ends only when a reply parses to 0. Empty or unparsable
                            // replies keep it going, and a serial exception leaves through return;
                            // the loop itself has no count or time limit.
                            while (ismoving)
                            {
                                // Set on every pass, so it overwrites any conversion or
                                // no-response message from the previous pass.
                                StatusMsgBar.Text = "Please wait. Focuser is moving";
                                StatusMsgBar.Update();
                                // PauseForTime runs before each query in the loop, spacing out the
                                // polls.
                                PauseForTime(1, 0);
                                cmd = ":01#";
                                try
                                {
                                    // The mutex is taken once per pass and released before the
                                    // reply is parsed, so between passes other code waiting on
                                    // sermutex can use the port.
                                    sermutex.WaitOne();
                                    serialPort1.DiscardInBuffer();
                                    if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                    {
                                        serialPort1.DtrEnable = true;
                                        serialPort1.RtsEnable = true;
                                    }
                                    serialPort1.Write(cmd);
                                    // Same ReadTo rules as above. A controller that stops replying
                                    // makes this throw TimeoutException and ends the handler
                                    // through the disconnect path.
                                    RecString = serialPort1.ReadTo("#");
                                    serialPort1.DiscardInBuffer();
                                    if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                    {
                                        
                                        serialPort1.RtsEnable = false;
                                    }
                                    sermutex.ReleaseMutex();
                                }
                                catch (System.TimeoutException TimeoutPortExcp)
                                {
                                    sermutex.ReleaseMutex();
                                    System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                    LogMessageToFile(ROUTINENAME + " Timeout Exception for command :" + cmd);
                                    LogMessageToFile(ROUTINENAME + " Error message: " + TimeoutPortExcp);
                                    LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                catch (System.IO.IOException IOPortExcp)
                                {
                                    sermutex.ReleaseMutex();
                                    System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                    LogMessageToFile(ROUTINENAME + " IO Exception for command :" + cmd);
                                    LogMessageToFile(ROUTINENAME + " Error message: " + IOPortExcp);
                                    LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                catch (System.Exception PortExcp)
                                {
                                    sermutex.ReleaseMutex();
                                    System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                    LogMessageToFile(ROUTINENAME + " Exception for command :" + cmd);
                                    LogMessageToFile(ROUTINENAME + " Error message: " + PortExcp);
                                    LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                if (RecString != "")
                                {
                                    RecString = RecString + "#";
                                    LogMessageToFile(ROUTINENAME + ": response = " + RecString);
                                    string ResponseWithoutSymbols = RecString.Substring(1, (RecString.Length - 2));
                                    try
                                    {
                                        // A zero here clears ismoving and ends the loop after this
                                        // pass.
                                        ismoving = (System.Convert.ToInt32(ResponseWithoutSymbols) != 0);
                                    }
                                    catch (System.FormatException)
                                    {
                                        StatusMsgBar.Text = "Conversion error for is moving";
                                        StatusMsgBar.Update();
                                        LogMessageToFile(ROUTINENAME + ": Error converting ismoving : " + ResponseWithoutSymbols);
                                    }
                                }
                                else
                                {
                                    // An empty reply leaves ismoving true, so the loop tries again
                                    // after the next pause.
                                    StatusMsgBar.Text = "Is moving - No response from controller";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(ROUTINENAME + ": No response from controller");
                                }
                            }
                            // Reached only after a status reply parsed to 0.
                            StatusMsgBar.Text = "Focuser has stopped";
                            StatusMsgBar.Update();
                            LogMessageToFile(ROUTINENAME + ": focuser has stopped");
                            LogMessageToFile(ROUTINENAME + ": Get Position");
                            // Position query sent once the move has ended, so the displayed
                            // position comes from the controller rather than from targetposition.
                            cmd = ":00#";
                            try
                            {
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(cmd);
                                // Same read rules as the status queries. The reply is framed the
                                // same way and parsed with the same Substring trace.
                                RecString = serialPort1.ReadTo("#");
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    
                                    serialPort1.RtsEnable = false;
                                }
                                sermutex.ReleaseMutex();
                            }
                            catch (System.TimeoutException TimeoutPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Timeout Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + TimeoutPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.IO.IOException IOPortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " IO Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + IOPortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (System.Exception PortExcp)
                            {
                                sermutex.ReleaseMutex();
                                System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                LogMessageToFile(ROUTINENAME + " Exception for command :" + cmd);
                                LogMessageToFile(ROUTINENAME + " Error message: " + PortExcp);
                                LogMessageToFile(ROUTINENAME + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(ROUTINENAME + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            if (RecString != "")
                            {
                                RecString = RecString + "#";
                                LogMessageToFile(ROUTINENAME + ": response = " + RecString);
                                // For a read of "P1234" the text passed to Convert.ToInt64 is
                                // "1234".
                                string ResponseWithoutSymbols = RecString.Substring(1, (RecString.Length - 2));
                                try
                                {
                                    // focuserpos and the position box change only when the reply
                                    // parses; otherwise both keep their previous values.
                                    focuserpos = System.Convert.ToInt64(ResponseWithoutSymbols);
                                    PositionTxtBx.Text = focuserpos.ToString();
                                    PositionTxtBx.Update();
                                    StatusMsgBar.Text = "Move completed";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(ROUTINENAME + ": Move completed: Position = " + focuserpos.ToString());
                                }
                                catch (System.FormatException)
                                {
                                    // On a parse failure the status bar reports it, but the move
                                    // itself has already run.
                                    StatusMsgBar.Text = "Conversion error for Get Position";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(ROUTINENAME + ": Error converting focuser position : " + ResponseWithoutSymbols);
                                }
                            }
                            else
                            {
                                // An empty position reply leaves focuserpos and PositionTxtBx
                                // unchanged.
                                StatusMsgBar.Text = "Get Position - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile(ROUTINENAME + ": No response from controller");
                            }
                        }
                        else
                        {
                            // Reached when the first status query said moving, or when it failed
                            // and ismoving was already true. No move is sent.
                            LogMessageToFile(ROUTINENAME + ": ERROR Focuser is moving");
                            StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
                            StatusMsgBar.Update();
                        }
                    }
                    else
                    {
                        // Temperature compensation is on, so no serial traffic happens at all.
                        LogMessageToFile(ROUTINENAME + ": ERROR CANNOT SET POSITION WHEN TC IS ON");
                        StatusMsgBar.Text = "Cannot set focuser Position when TC is ON";
                        StatusMsgBar.Update();
                        // Writing focuserpos back undoes any edit the user made in the position
                        // box.
                        PositionTxtBx.Text = focuserpos.ToString();
                        PositionTxtBx.Update();
                        // Unlike the other guard branches, this one returns early, so the END log
                        // line is not written.
                        return;
                    }
                }
                else
                {
                    // The port is open but ConnectedState is false. Nothing is sent and the port
                    // is left as it is.
                    LogMessageToFile(ROUTINENAME + ": ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                // Unlike the serial exception paths, this path does not close the port before the
                // disconnect handler runs, since the port is already not open.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile(ROUTINENAME + ": ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Runs DisconnectBtn_Click synchronously with this form as sender and
                // EventArgs.Empty, as in the catch blocks.
                this.Invoke(new System.EventHandler(DisconnectBtn_Click));
            }
            // Written on every path that does not return early: a completed move, the refusal
            // while moving, not connected, and port closed.
            LogMessageToFile(ROUTINENAME + " =END===========================================================");
        }
	}
}
