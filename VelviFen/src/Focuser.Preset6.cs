/*
 * Moves the focuser to the stored preset 6 position over the serial port, waits for it to stop,
 * and then shows the position the controller reports. It goes ahead only when the port is open,
 * the connected flag is set and temperature compensation is off in settings, and it first asks
 * whether the focuser is already moving, refusing to start if so. The exchanges follow a fixed
 * order: query moving (":01#"), send the clamped target (":05<n>#"), poll moving once a second
 * until a reply parses to zero, then read the position (":00#"). Every exchange holds sermutex
 * while it runs and works through the form fields RecString, ismoving, targetposition and
 * focuserpos. Any exception during an exchange closes the port, runs the disconnect handler and
 * returns at once.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace VelviFen
{
    public partial class Focuser : Form
    {

        #region gotoPreset6MenuItem_Click
        /// <summary>
        /// Menu click handler that does the whole move in one call, so each status change is
        /// followed by StatusMsgBar.Update() to repaint the text at once instead of at the next
        /// paint cycle. Each of the four serial exchanges below repeats the same pattern: take the
        /// mutex, clear input, write, read up to '#', clear input, release.
        /// </summary>
        private void gotoPreset6MenuItem_Click(object sender, EventArgs e)
        {
            // eventname prefixes every log line so this handler's entries can be picked out of the
            // shared log. The START and END markers bracket a run, but every early return skips
            // the END marker.
            string eventname = "gotoPreset6";
            LogMessageToFile(eventname + " =START=========================================================");
            // Clears any message left by an earlier command so that only this run's status shows.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();
            // With the port closed nothing is sent, and the final else branch logs the error and
            // runs the disconnect handler.
            if (serialPort1.IsOpen)
            {
                LogMessageToFile(eventname + ": Serial Port is Open");
                // ConnectedState is checked separately from the port being open. With the port
                // open but the flag false, the handler only reports that the focuser is not
                // connected and sends nothing.
                if (ConnectedState)
                {
                    LogMessageToFile(eventname + ": ConnectedState is true");
                    LogMessageToFile(eventname + ": Check if TC is ON");
                    // A preset move is refused while temperature compensation is enabled in
                    // settings. The else branch for that case resets the position box and returns.
                    if (Properties.Settings.Default.TempCEnabled == false)
                    {
                        LogMessageToFile(eventname + ": Temperature compensation is OFF"); // is off
                        LogMessageToFile(eventname + ": Get is moving status");
                        StatusMsgBar.Text = "Get is moving status";
                        StatusMsgBar.Update();
                        #region Get is moving
                        // The reply to ":01#" is read up to its '#' terminator. The text after its
                        // first character is read as an integer, with zero meaning stopped and any
                        // other value meaning moving.
                        string command = ":01#"; //is focuser moving
                        try
                        {
                            // sermutex serializes use of serialPort1 so that another command
                            // cannot interleave its bytes or consume this reply. Every way out of
                            // the try, normal or through a catch, releases it exactly once.
                            sermutex.WaitOne();
                            // Dropping unread input first makes ReadTo below return the reply to
                            // this command and not bytes left over from an earlier one.
                            serialPort1.DiscardInBuffer();
                            // When the ControllerIsAMicro setting is on, DTR and RTS are raised
                            // before the write. RTS is lowered again after the exchange, while DTR
                            // is left raised.
                            if (Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.DtrEnable = true;
                                serialPort1.RtsEnable = true;
                            }
                            serialPort1.Write(command);
                            // ReadTo blocks until '#' arrives and returns the text before it,
                            // without the '#'. If no '#' arrives within the port's read timeout, a
                            // TimeoutException goes to the first catch.
                            RecString = serialPort1.ReadTo("#");
                            // Discarding again removes any bytes that came after the terminator,
                            // so the next exchange cannot take them as its reply.
                            serialPort1.DiscardInBuffer();
                            if (Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;
                            }
                            sermutex.ReleaseMutex();
                        }
                        catch (TimeoutException ex)
                        {
                            // The mutex is released first because the try was left before its own
                            // ReleaseMutex ran. The port is then closed, the disconnect handler is
                            // run, and the method returns without writing the END marker.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                            LogMessageToFile(eventname + " Error message: " + ex.ToString());
                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(eventname + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            // Control.Invoke with an EventHandler and no arguments calls
                            // DisconnectBtn_Click with the form as sender and EventArgs.Empty.
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (IOException ex)
                        {
                            // Recovery is the same as for a timeout and differs only in the text
                            // shown and logged: release the mutex, close the port, disconnect,
                            // return.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            LogMessageToFile(eventname + " IO Exception for command :" + command);
                            LogMessageToFile(eventname + " Error message: " + ex.ToString());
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
                            // Catches any other failure in the exchange. It comes last because C#
                            // rejects a general catch placed ahead of more specific ones.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            LogMessageToFile(eventname + " Exception for command :" + command);
                            LogMessageToFile(eventname + " Error message: " + ex.ToString());
                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(eventname + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        // ReadTo returns an empty string when '#' is the first character received.
                        // In that case nothing is parsed, and ismoving keeps whatever value it
                        // held before this query.
                        if (RecString != "")
                        {
                            // The '#' that ReadTo stripped is appended back so the log shows the
                            // full frame, and so the Substring below always has one trailing
                            // character to drop.
                            RecString = RecString + "#";
                            LogMessageToFile(eventname + ": response = " + RecString);
                            // Skips the first character and the re-added '#'. Example: a reply
                            // read as "q1" becomes "q1#" with length 3, and Substring(1, 1) gives
                            // "1". A one-character reply gives an empty string, which fails
                            // conversion and lands in the FormatException catch.
                            string data = RecString.Substring(1, RecString.Length - 2);
                            // Any nonzero integer counts as moving, so "1" or "2" set ismoving
                            // true and "0" sets it false. A non-numeric value raises
                            // FormatException and leaves ismoving unchanged.
                            try { ismoving = (Convert.ToInt32(data) != 0); }
                            catch (FormatException)
                            {
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile(eventname + ": Error converting ismoving : " + data);
                            }
                        }
                        else
                        {
                            // No value was received, so ismoving still holds its earlier value.
                            // Unlike the later checks, this first check writes nothing to the log
                            // here.
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                        }
                        #endregion
                        // ismoving here is either the fresh reply or, when that reply was empty or
                        // failed to parse, the value left from before. A stale true therefore also
                        // stops the move from being sent.
                        if (ismoving == false) // if not moving
                        {
                            LogMessageToFile(eventname + ": Focuser is NOT moving");
                            StatusMsgBar.Text = "Focuser is NOT moving";
                            StatusMsgBar.Update();
                            // The preset 6 setting is converted to a 64-bit step count and becomes
                            // the target for the move.
                            targetposition = Convert.ToInt64(Properties.Settings.Default.PresetPosition6);
                            // The target is clamped into the range 0 to maxSteps before it is
                            // sent. A preset of -50 is sent as 0, and with maxSteps at 60000 a
                            // preset of 65000 is sent as 60000. Each clamp is reported in the
                            // status bar and the log.
                            if (targetposition < 0)
                            {
                                LogMessageToFile(eventname + ": Target position cannot be negative: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be negative: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = 0;
                            }
                            // Runs after the negative check, so a value already raised to 0 passes
                            // it unless maxSteps itself is below zero.
                            if (targetposition > maxSteps)
                            {
                                LogMessageToFile(eventname + ": Target position cannot be > maxsteps: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be > maxsteps: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = maxSteps;
                            }
                            LogMessageToFile(eventname + ": Send target position: " + targetposition.ToString());
                            #region Set Target Position
                            // The target is sent as plain decimal digits between ":05" and '#'.
                            // For example, a target of 12000 gives ":0512000#".
                            string movecommand = ":05" + targetposition.ToString() + "#";
                            try
                            {
                                sermutex.WaitOne();
                                // Uses the same mutex and buffer handling as the query above, but
                                // this exchange only writes.
                                serialPort1.DiscardInBuffer();
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                // The move command is written without reading any reply. The input
                                // buffer is cleared right after, so bytes already received are not
                                // taken as the reply to the next moving query.
                                serialPort1.Write(movecommand);
                                serialPort1.DiscardInBuffer();
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;
                                }
                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException ex)
                            {
                                // movecommand still holds the target command here, so a failure
                                // while sending the move is logged with the actual ":05" string.
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException ex)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " IO Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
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
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            #endregion
                            // Makes the halt button the active control while the move runs.
                            haltbtn.Focus();   //set focus to halt button
                            PauseForTime(0, 250);   // pause for 250ms - time for state to change to moving
                            // The move has been sent, so it counts as moving until a reply says it has stopped.
                            ismoving = true;

                            #region get if focuser is Moving
                            LogMessageToFile(eventname + ": Get if focuser is moving");
                            try
                            {
                                // movecommand is reused for the moving query, so the catch blocks
                                // below log ":01#" and not the target command.
                                movecommand = ":01#"; //is focuser moving
                                // This first poll runs before the wait loop, so a move that has
                                // already finished after the 250 ms pause skips the loop and goes
                                // straight to reading the position.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(movecommand);
                                // Same read pattern as the first query: the text up to '#' is
                                // kept, and the terminator is handled by the parse below.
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
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException ex)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " IO Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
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
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Exception for command :" + movecommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            // As in the first query, an empty or unparseable reply leaves ismoving
                            // at the true set just before, so the wait loop below is entered and
                            // polls again.
                            if (RecString != "")
                            {
                                RecString = RecString + "#";
                                LogMessageToFile(eventname + ": response = " + RecString);
                                // Same framing as before: the first character and the re-added '#'
                                // are dropped before conversion.
                                string data = RecString.Substring(1, RecString.Length - 2);
                                try { ismoving = (Convert.ToInt32(data) != 0); }
                                catch (FormatException)
                                {
                                    StatusMsgBar.Text = "Conversion error for is moving";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(eventname + ": Error converting ismoving : " + data);
                                }
                            }
                            else
                            {
                                StatusMsgBar.Text = "Is moving - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile(eventname + ": No response from controller");
                            }
                            #endregion
                            #region wait whilst Moving
                            LogMessageToFile(eventname + ": Wait whilst focuser is moving");
                            // The loop ends only when a poll reply parses to zero, or when a
                            // serial exception closes the port and returns from the method. Empty
                            // or unparseable replies keep it running.
                            while (ismoving)
                            {
                                StatusMsgBar.Text = "Please wait. Focuser is moving";
                                StatusMsgBar.Update();
                                // Each pass waits about one second before polling, so a stop is
                                // noticed up to roughly one second after it happens.
                                PauseForTime(1, 0);  //1s pause
                                #region get if focuser is Moving
                                // A new local command string is made on each pass, so the catch
                                // blocks below log the query that actually failed.
                                string movingcmd = ":01#"; //is focuser moving
                                try
                                {
                                    // The mutex is held for only one exchange per pass and is free
                                    // again during the one-second pauses.
                                    sermutex.WaitOne();
                                    serialPort1.DiscardInBuffer();
                                    if (Properties.Settings.Default.ControllerIsAMicro)
                                    {
                                        serialPort1.DtrEnable = true;
                                        serialPort1.RtsEnable = true;
                                    }
                                    serialPort1.Write(movingcmd);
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
                                    // A failed poll ends the wait the same way as the other
                                    // exchanges: mutex released, port closed, disconnect handler
                                    // run, method returned. The loop therefore never runs again
                                    // after an exception.
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    LogMessageToFile(eventname + " Timeout Exception for command :" + movingcmd);
                                    LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                    LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(eventname + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                catch (IOException ex)
                                {
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    LogMessageToFile(eventname + " IO Exception for command :" + movingcmd);
                                    LogMessageToFile(eventname + " Error message: " + ex.ToString());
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
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    LogMessageToFile(eventname + " Exception for command :" + movingcmd);
                                    LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                    LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(eventname + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                // A reply that parses to "0" sets ismoving false, and the while
                                // condition then exits after this pass.
                                if (RecString != "")
                                {
                                    RecString = RecString + "#";
                                    LogMessageToFile(eventname + ": response = " + RecString);
                                    string data = RecString.Substring(1, RecString.Length - 2);
                                    // Any nonzero value keeps the loop going. A FormatException
                                    // leaves ismoving true, so the next pass polls again.
                                    try { ismoving = (Convert.ToInt32(data) != 0); }
                                    catch (FormatException)
                                    {
                                        StatusMsgBar.Text = "Conversion error for is moving";
                                        StatusMsgBar.Update();
                                        LogMessageToFile(eventname + ": Error converting ismoving : " + data);
                                    }
                                }
                                else
                                {
                                    StatusMsgBar.Text = "Is moving - No response from controller";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(eventname + ": No response from controller");
                                }
                                #endregion
                            }
                            #endregion
                            // Reached only after a poll parsed to zero. The position read next is
                            // what the controller reports, and that value is what gets displayed,
                            // not targetposition.
                            StatusMsgBar.Text = "Focuser has stopped";
                            StatusMsgBar.Update();
                            LogMessageToFile(eventname + ": focuser has stopped");
                            #region Get Position
                            LogMessageToFile(eventname + ": Get Position");
                            // ":00#" asks for the current position. Its reply is framed the same
                            // way as the moving replies.
                            string positioncommand = ":00#";
                            try
                            {
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(positioncommand);
                                // Blocks until the position reply's '#' arrives, or throws on the
                                // port's read timeout.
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
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Timeout Exception for command :" + positioncommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond" + "\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException ex)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " IO Exception for command :" + positioncommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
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
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                LogMessageToFile(eventname + " Exception for command :" + positioncommand);
                                LogMessageToFile(eventname + " Error message: " + ex.ToString());
                                LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(eventname + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            if (RecString != "")
                            {
                                RecString = RecString + "#";
                                LogMessageToFile(eventname + ": response = " + RecString);
                                // Example: a reply read as "p5230" becomes "p5230#" with length 6,
                                // and Substring(1, 4) gives "5230".
                                string data = RecString.Substring(1, RecString.Length - 2);
                                try
                                {
                                    // focuserpos and the position box change only when the value
                                    // parses. On a FormatException both keep their earlier values
                                    // and "Move completed" is not shown.
                                    focuserpos = Convert.ToInt64(data);
                                    PositionTxtBx.Text = focuserpos.ToString();
                                    PositionTxtBx.Update();
                                    StatusMsgBar.Text = "Move completed";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(eventname + ": Move completed: Position = " + focuserpos.ToString());
                                }
                                catch (FormatException)
                                {
                                    StatusMsgBar.Text = "Conversion error for Get Position";
                                    StatusMsgBar.Update();
                                    LogMessageToFile(eventname + ": Error converting focuser position : " + data);
                                }
                            }
                            else
                            {
                                // An empty position reply leaves focuserpos and the position box
                                // unchanged.
                                StatusMsgBar.Text = "Get Position - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile(eventname + ": No response from controller");
                            }
                            #endregion
                        }
                        else
                        {
                            // No command was sent because the focuser was reported as moving, or
                            // ismoving still held true from an earlier state. The user must wait
                            // and choose the preset again.
                            LogMessageToFile(eventname + ": ERROR Focuser is moving");
                            StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
                            StatusMsgBar.Update();
                        }
                    }
                    else
                    {
                        // No serial traffic happens in this branch. The position box is reset to
                        // the last known focuserpos so it shows the stored value, not anything
                        // typed into it.
                        LogMessageToFile(eventname + ": ERROR CANNOT SET POSITION WHEN TC IS ON");
                        StatusMsgBar.Text = "Cannot set focuser Position when TC is ON";
                        StatusMsgBar.Update();
                        PositionTxtBx.Text = focuserpos.ToString();
                        PositionTxtBx.Update();
                        // Returns directly, so this path also skips the END log marker.
                        return;
                    }
                }
                else       // do NOT update focuserpos and notify message
                {
                    // No serial traffic happens in this branch, and focuserpos and the position
                    // box are left as they are.
                    LogMessageToFile(eventname + ": ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                // Separator lines make the closed-port case stand out in the log. After that, the
                // disconnect handler is run through Invoke, as in the catch blocks.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile(eventname + ": ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Unlike the catch blocks, this path does not return, so the END marker below is
                // still written.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            // Written only on paths that fall through to the end. The exception catches and the
            // temperature-compensation branch return before reaching it.
            LogMessageToFile(eventname + " =END===========================================================");
        }
        #endregion gotoPreset6MenuItem_Click
    }
}
