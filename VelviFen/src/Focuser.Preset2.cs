/*
 * Moves the focuser to the second stored preset position in response to a menu click, over a text
 * command protocol on a shared serial port. Before moving, it requires an open port, a connected
 * state and temperature compensation switched off, and it asks the controller whether it is
 * already moving. If the focuser is idle, it clamps the preset to the range zero to maxSteps and
 * sends the move. It then polls the moving status until the controller reports a stop, and finally
 * reads back the position. Every exchange holds sermutex. Any serial exception closes the port,
 * runs the disconnect handler and returns.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;

using VelviFen.Properties;
namespace VelviFen
{
    public partial class Focuser : Form
    {
        /// <summary>
        /// Last position the controller reported, shared as a static by every Focuser instance.
        /// This handler writes it only after a completed move has been read back, and the
        /// temperature compensation branch redisplays it.
        /// </summary>
        public static Int64 focuserpos=0;
        /// <summary>
        /// Position most recently sent in a move command. This handler assigns it after clamping,
        /// so it always holds a value in the range zero to maxSteps at the moment it is sent.
        /// </summary>
        public static Int64 targetposition=0;
        /// <summary>
        /// Upper limit used to clamp move targets. It starts at 0, so until other code sets it, any
        /// positive preset is clamped down to 0.
        /// </summary>
        public static Int64 maxSteps = 0;
        /// <summary>
        /// Control that is given keyboard focus once a move command has been sent.
        /// </summary>
        private Button haltbtn;

        /// <summary>
        /// Runs on the UI thread and blocks it for the whole move, apart from the
        /// StatusMsgBar.Update and PositionTxtBx.Update calls that repaint progress. Control flows
        /// from the guard checks, to an idle check, to the move, then the polling loop, then the
        /// position read. Only the port-closed branch and the normal path reach the END log line.
        /// The temperature compensation branch and every exception branch return early and skip it.
        /// </summary>
        void gotoPreset2MenuItem_Click(object sender, EventArgs e)
        {
            // Prefix for the START, END and exception log lines. The other log lines use a
            // hard-coded "gotopreset2:" prefix instead.
            string cmdDesc = "gotoPreset2";
            
            // The START and END markers bracket this command's entries in the log file, so one
            // button press can be picked out from the others.
            LogMessageToFile(cmdDesc + " =START=========================================================");

            // Clears the previous command's status text and repaints it at once, because the
            // handler keeps the UI thread busy and a normal repaint would not happen until it
            // returns.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();
            // Checks the physical port first, then the logical ConnectedState flag. An open port
            // with ConnectedState false only reports that the focuser is not connected and does
            // nothing else.
            if(serialPort1.IsOpen)
            {
                LogMessageToFile("gotopreset2: Serial Port is Open");
                // With ConnectedState false, the handler only posts the not-connected message and
                // never touches the port.
                if (ConnectedState)
                {
                    LogMessageToFile("gotopreset2: ConnectedState is true");
                    LogMessageToFile("gotopreset2: Check if TC is ON");
                    // Moving to a preset is refused while temperature compensation is enabled.
                    // That branch also resets the position box to the last known position.
                    if (Settings.Default.TempCEnabled==false)
                    {
                        LogMessageToFile("gotopreset2: Temperature compensation is OFF");
                        LogMessageToFile("gotopreset2: Get is moving status");
                        StatusMsgBar.Text = "Get is moving status";
                        StatusMsgBar.Update();
                        // Query that asks for the moving status. The reply comes back terminated
                        // by '#', which ReadTo uses below to know where the reply ends.
                        string sndCommand = ":01#";
                        try
                        {
                            // Takes the serial mutex so that no other code holding sermutex can
                            // interleave its own command and reply with this one. Every path out
                            // of the try releases it, either on the last line of the try or first
                            // thing in each catch.
                            sermutex.WaitOne();
                            // Drops any stale bytes already received, so the following ReadTo sees
                            // only the reply to this command.
                            serialPort1.DiscardInBuffer();
                            // When the controller is flagged as a micro, DTR and RTS are raised
                            // around the exchange and RTS is lowered again afterwards. DTR is left
                            // raised.
                            if (Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.DtrEnable = true;
                                serialPort1.RtsEnable = true;
                            }
                            // Write followed by ReadTo blocks the UI thread until a '#' arrives,
                            // or until the port's read timeout raises the TimeoutException handled
                            // below.
                            serialPort1.Write(sndCommand);
                            // ReadTo returns the text before the '#' and consumes the terminator,
                            // so RecString never contains it. If '#' is the first character
                            // received, RecString is empty.
                            RecString = serialPort1.ReadTo("#");
                            // Discards anything that arrived after the terminator, so leftover
                            // bytes cannot be mistaken for the reply to a later command.
                            serialPort1.DiscardInBuffer();
                            if (Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;
                            }
                            // Releases the mutex on the success path. Each catch block below
                            // releases it too, because the try has no finally block.
                            sermutex.ReleaseMutex();
                        }
                        catch (TimeoutException exc)
                        {
                            // Releases the mutex before the message box, because MessageBox.Show
                            // waits for the user and the mutex would otherwise stay held the whole
                            // time.
                            sermutex.ReleaseMutex();
                            // Each of the three catch blocks shows the same kind of error box,
                            // writes the command and exception to the log, closes the port and
                            // runs the disconnect handler. They differ only in their wording.
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            LogMessageToFile(cmdDesc + " Timeout Exception for command :" + sndCommand);
                            LogMessageToFile(cmdDesc + " Error message: " + exc);
                            LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(cmdDesc + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            // Closes the port before the disconnect handler runs, so the handler
                            // sees it already closed.
                            serialPort1.Close();
                            // Runs DisconnectBtn_Click through Control.Invoke. Control.Invoke
                            // passes this form as the sender and EventArgs.Empty to a plain
                            // EventHandler, the same as a click on the disconnect control would.
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            // Returns without logging the END marker, so the log for a failed
                            // command ends with the exception lines.
                            return;
                        }
                        catch (IOException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            LogMessageToFile(cmdDesc + " IO Exception for command :" + sndCommand);
                            LogMessageToFile(cmdDesc + " Error message: " + exc);
                            LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(cmdDesc + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            LogMessageToFile(cmdDesc + " Exception for command :" + sndCommand);
                            LogMessageToFile(cmdDesc + " Error message: " + exc);
                            LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(cmdDesc + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }

                        // An empty reply leaves ismoving at whatever value it held before this
                        // handler ran. That value then decides whether the move goes ahead.
                        if (RecString != "")
                        {
                            // Puts back the '#' that ReadTo removed, so the logged response shows
                            // the full frame and the substring below can treat the last character
                            // as the terminator.
                            RecString += "#";
                            LogMessageToFile("gotopreset2: response = " + RecString);
                            // Drops the first character and the restored '#'. For example, a reply
                            // of "P1" becomes "P1#", whose length is 3, so Substring(1, 1) yields
                            // "1". A single-character reply yields an empty string, which Convert
                            // rejects with the FormatException handled below.
                            string posstr = RecString.Substring(1, RecString.Length - 2);

                            try
                            {
                                // Any nonzero number counts as moving. A reply of "0" clears the
                                // flag, and values such as 1 or 2 set it.
                                ismoving = Convert.ToInt32(posstr) != 0;
                            }
                            catch (FormatException)
                            {
                                // When the value cannot be parsed, ismoving keeps its earlier
                                // value, so the idle check below uses stale state.
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset2: Error converting ismoving : " + posstr);
                            }
                        }
                        else
                        {
                            // No reply is treated like an unreadable one. The status bar shows the
                            // problem, and the previous ismoving value is used unchanged.
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                        }

                        // A move is sent only when the focuser is believed to be idle. Otherwise
                        // the else branch at the end just asks the user to wait.
                        if (!ismoving)
                        {
                            LogMessageToFile("gotopreset2: Focuser is NOT moving");
                            StatusMsgBar.Text = "Focuser is NOT moving";
                            StatusMsgBar.Update();
                            // Reads the stored second preset from the application settings and
                            // converts it to Int64 before range checking.
                            targetposition = Convert.ToInt64(Settings.Default.PresetPosition2);
                            // Clamping order: a negative preset becomes 0 first, then anything
                            // above maxSteps becomes maxSteps. With maxSteps at 10000, a preset of
                            // -50 is sent as 0 and a preset of 12000 is sent as 10000.
                            if (targetposition < 0)
                            {
                                LogMessageToFile("gotopreset2: Target position cannot be negative: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be negative: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = 0;
                            }
                            // If maxSteps were ever negative, a value already raised to 0 would be
                            // lowered again to maxSteps, because this check runs after the
                            // negative check.
                            if (targetposition > maxSteps)
                            {
                                LogMessageToFile("gotopreset2: Target position cannot be > maxsteps: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be > maxsteps: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = maxSteps;
                            }

                            LogMessageToFile("gotopreset2: Send target position: " + targetposition.ToString());
                            // The move command is the code 05 followed by the decimal target and a
                            // '#'. For example, a target of 8000 gives ":058000#".
                            sndCommand = ":05" + targetposition.ToString() + "#";

                            try
                            {
                                // Same locked exchange pattern as the status query, except that
                                // this exchange reads no reply.
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                // Nothing is read after the move command, and the DiscardInBuffer
                                // call that follows throws away any acknowledgement the controller
                                // sends.
                                serialPort1.Write(sndCommand);
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;
                                }
                                // Because no ReadTo happens here, a controller that stays silent
                                // cannot raise a TimeoutException at this step. Only write or port
                                // errors reach the catch blocks.
                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Timeout Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " IO Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }

                            // Keyboard focus goes to the halt control while the handler blocks the
                            // UI thread with pauses and polling.
                            haltbtn.Focus();
                            PauseForTime(0, 250); //pause 250 milliseconds before checking if arrived
                            // The move has been sent, so it counts as moving until a reply says it has stopped.
                            ismoving = true;

                            // A first status poll happens before the loop. If it reports 0 here,
                            // the wait loop below is skipped entirely.
                            LogMessageToFile("gotopreset2: Get if focuser is moving");

                            try
                            {
                                // Reuses sndCommand, so the exception log lines name the status
                                // query rather than the move command.
                                sndCommand = ":01#";
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(sndCommand);
                                // The reply is handled the same way as in the idle check, but here
                                // an empty or unparsable reply leaves ismoving true, because
                                // ismoving was set just before.
                                RecString = serialPort1.ReadTo("#");
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;
                                }
                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Timeout Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " IO Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }

                            
                            // An empty reply leaves ismoving true.
                            if (RecString != "")
                            {
                                // Restores the '#' and strips the first character, exactly as in
                                // the idle check, before parsing the moving flag.
                                RecString += "#";
                                LogMessageToFile("gotopreset2: response = " + RecString);
                                // Same framing rule as above. A reply of "P0" becomes "P0#", and
                                // Substring(1, 1) yields "0", which makes ismoving false.
                                string posstr = RecString.Substring(1, RecString.Length - 2);

                                try
                                {
                                    // A zero reply ends the wait, and any nonzero reply keeps the
                                    // loop below running.
                                    ismoving = Convert.ToInt32(posstr) != 0;
                                }
                                catch (FormatException)
                                {
                                    StatusMsgBar.Text = "Conversion error for is moving";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("gotopreset2: Error converting ismoving : " + posstr);
                                }
                            }
                            else
                            {
                                // An empty reply keeps ismoving true, so control goes on into the
                                // polling loop.
                                StatusMsgBar.Text = "Is moving - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset2: No response from controller");
                            }

                            LogMessageToFile("gotopreset2: Wait whilst focuser is moving");
                            // The loop has no count or time limit. It ends only when a reply
                            // parses to 0, or returns through a serial exception. Empty or
                            // unparsable replies just lead to another poll.
                            while (ismoving)
                            {
                                StatusMsgBar.Text = "Please wait. Focuser is moving";
                                StatusMsgBar.Update();
                                // Pauses between polls. This pause is longer than the 250 ms one
                                // before the first poll, and it comes before each query, so the
                                // first poll in the loop follows a full pause.
                                PauseForTime(1, 0);

                                // Resets the command text each pass, so it is correct in the log
                                // lines if an exception occurs inside the loop.
                                sndCommand = ":01#";
                                try
                                {
                                    sermutex.WaitOne();
                                    serialPort1.DiscardInBuffer();
                                    if (Settings.Default.ControllerIsAMicro)
                                    {
                                        serialPort1.DtrEnable = true;
                                        serialPort1.RtsEnable = true;
                                    }
                                    serialPort1.Write(sndCommand);
                                    // A controller that stops answering ends the loop through the
                                    // TimeoutException branch, which disconnects and returns
                                    // instead of spinning forever.
                                    RecString = serialPort1.ReadTo("#");
                                    serialPort1.DiscardInBuffer();
                                    if (Settings.Default.ControllerIsAMicro)
                                    {
                                        serialPort1.RtsEnable = false;
                                    }
                                    sermutex.ReleaseMutex();
                                }
                                catch (TimeoutException exc)
                                {
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    LogMessageToFile(cmdDesc + " Timeout Exception for command :" + sndCommand);
                                    LogMessageToFile(cmdDesc + " Error message: " + exc);
                                    LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                catch (IOException exc)
                                {
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    LogMessageToFile(cmdDesc + " IO Exception for command :" + sndCommand);
                                    LogMessageToFile(cmdDesc + " Error message: " + exc);
                                    LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new EventHandler(DisconnectBtn_Click));
                                    return;
                                }
                                catch (Exception exc)
                                {
                                    sermutex.ReleaseMutex();
                                    MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    LogMessageToFile(cmdDesc + " Exception for command :" + sndCommand);
                                    LogMessageToFile(cmdDesc + " Error message: " + exc);
                                    LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                    LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                    StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                    StatusMsgBar.Update();
                                    serialPort1.Close();
                                    this.Invoke(new EventHandler(DisconnectBtn_Click));
                                    return;
                                }

                                

                                // An empty reply leaves ismoving unchanged, which is true at this
                                // point, so the loop simply polls again.
                                if (RecString != "")
                                {
                                    RecString += "#";
                                    LogMessageToFile("gotopreset2: response = " + RecString);
                                    // Strips the first character and the restored '#' to leave the
                                    // numeric moving flag, exactly as in the earlier polls.
                                    string posstr = RecString.Substring(1, RecString.Length - 2);

                                    try
                                    {
                                        // The only statement in the loop that can end it normally:
                                        // a reply that parses to 0 makes the while condition
                                        // false.
                                        ismoving = Convert.ToInt32(posstr) != 0;
                                    }
                                    catch (FormatException)
                                    {
                                        StatusMsgBar.Text = "Conversion error for is moving";
                                        StatusMsgBar.Update();
                                        LogMessageToFile("gotopreset2: Error converting ismoving : " + posstr);
                                    }
                                }
                                else
                                {
                                    // A missing reply is logged and shown, and polling continues
                                    // on the next pass.
                                    StatusMsgBar.Text = "Is moving - No response from controller";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("gotopreset2: No response from controller");
                                }

                            }

                            // Control reaches this point only after a reply parsed to 0, so the
                            // status text reflects the controller's own report that it has
                            // stopped.
                            StatusMsgBar.Text = "Focuser has stopped";
                            StatusMsgBar.Update();
                            LogMessageToFile("gotopreset2: focuser has stopped");

                            LogMessageToFile("gotopreset2: Get Position");
                            // Position query. It is sent only after motion has stopped, so the
                            // value read back is the final resting position rather than one caught
                            // mid-move.
                            sndCommand = ":00#";
                            try
                            {
                                sermutex.WaitOne();
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.DtrEnable = true;
                                    serialPort1.RtsEnable = true;
                                }
                                serialPort1.Write(sndCommand);
                                // The position arrives framed like the status replies: text before
                                // '#', with one leading character that the substring below
                                // removes.
                                RecString = serialPort1.ReadTo("#");
                                serialPort1.DiscardInBuffer();
                                if (Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;
                                }
                                sermutex.ReleaseMutex();
                            }
                            catch (TimeoutException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Timeout Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (IOException exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " IO Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }
                            catch (Exception exc)
                            {
                                sermutex.ReleaseMutex();
                                MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                LogMessageToFile(cmdDesc + " Exception for command :" + sndCommand);
                                LogMessageToFile(cmdDesc + " Error message: " + exc);
                                LogMessageToFile(cmdDesc + " Closing and disconnecting ComPort:" + ComPortName);
                                LogMessageToFile(cmdDesc + " Comport will be disconnected");
                                StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                StatusMsgBar.Update();
                                serialPort1.Close();
                                this.Invoke(new EventHandler(DisconnectBtn_Click));
                                return;
                            }

                            // On an empty or unparsable reply, focuserpos and the position box
                            // keep their earlier values, even though the move itself has finished.
                            if (RecString != "")
                            {
                                RecString += "#";
                                LogMessageToFile("gotopreset2: response = " + RecString);
                                // For example, a reply of "P8000" becomes "P8000#", whose length
                                // is 6, so Substring(1, 4) yields "8000".
                                string posstr = RecString.Substring(1, RecString.Length - 2);

                                try
                                {
                                    // Parsed as Int64 to match focuserpos. The shared static is
                                    // updated only when parsing succeeds, and the text box is
                                    // updated from it straight after.
                                    focuserpos = Convert.ToInt64(posstr);
                                    // Shows the position the controller reports. This can differ
                                    // from targetposition if the controller stopped somewhere
                                    // else.
                                    PositionTxtBx.Text = focuserpos.ToString();
                                    PositionTxtBx.Update();
                                    StatusMsgBar.Text = "Move completed";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("gotopreset2: Move completed: Position = " + focuserpos.ToString());
                                }
                                catch (FormatException)
                                {
                                    // A malformed position is logged and reported, and the
                                    // previous position stays on display.
                                    StatusMsgBar.Text = "Conversion error for Get Position";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("gotopreset2: Error converting focuser position : " + posstr);
                                }
                            }
                            else
                            {
                                // The move is not reported as completed here, because the final
                                // position could not be read.
                                StatusMsgBar.Text = "Get Position - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset2: No response from controller");
                            }
                        }
                        else
                        {
                            // Reached when the idle check found the focuser moving, or when an
                            // empty or unparsable reply left a true ismoving from before. No move
                            // is sent.
                            LogMessageToFile("gotopreset2: ERROR Focuser is moving");
                            StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
                            StatusMsgBar.Update();
                        }
                    }
                    else
                    {
                        // Refuses the move while temperature compensation is enabled and sends
                        // nothing to the controller.
                        LogMessageToFile("gotopreset2: ERROR CANNOT SET POSITION WHEN TC IS ON");
                        StatusMsgBar.Text = "Cannot set focuser Position when TC is ON";
                        StatusMsgBar.Update();
                        // Puts the last known position back in the box, replacing anything typed
                        // into it.
                        PositionTxtBx.Text = focuserpos.ToString();
                        PositionTxtBx.Update();
                        // Returns before the END marker, unlike the not-connected and port-closed
                        // branches.
                        return;
                    }

                }
                else
                {
                    // Posts a status message only. It does not invoke the disconnect handler,
                    // unlike the port-closed branch below.
                    LogMessageToFile("gotopreset2: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                // The separator lines make this failure stand out in the log.
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("gotopreset2: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Runs the disconnect handler even though the port is already closed, so the
                // interface state matches the port.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }

            // Reached after a completed move, a refused move while the focuser is busy, the
            // not-connected branch and the port-closed branch.
            LogMessageToFile(cmdDesc + " =END===========================================================");

        }

    }
}
