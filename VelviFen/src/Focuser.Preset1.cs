/*
 * Moves the focuser to the first stored preset position over the serial link and waits until it
 * has stopped. The steps run in order: check that the port is open, that the form is connected and
 * that temperature compensation is off. Then ask whether the focuser is moving, clamp the preset
 * to 0..maxSteps and send the move. Poll the moving status until it reads zero, then read back the
 * position and show it. Each serial exchange is guarded by sermutex. Replies pass through the form
 * fields RecString, ismoving, targetposition and focuserpos. Any serial exception closes the port
 * and runs the disconnect handler.
 */
using System;
using System.IO.Ports;
using Microsoft.Win32;
using VelviFen.Properties;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace VelviFen
{
	public partial class Focuser : System.Windows.Forms.Form
	{
       

        /// <summary>
        /// Click handler, so it runs on the UI thread and blocks it until the move has finished or
        /// failed. Nested guards go port open, then ConnectedState, then TC off, then not moving,
        /// and each failing guard only reports through the log and status bar.
        /// </summary>
        private void gotoPreset1MenuItem_Click(object sender, EventArgs e)
        {
            // Used as the prefix in the exception log lines, while the other log lines use a
            // literal "gotopreset1:" prefix.
            string logstr = "gotoPreset1";
            LogMessageToFile(logstr + " =START=========================================================");
            // Update() forces an immediate repaint; because this handler holds the UI thread for
            // the whole move, status text would otherwise not appear until the handler returns.
            StatusMsgBar.Clear();
            StatusMsgBar.Update();
            // If the port is closed, control goes to the final else, which assumes the link is
            // lost and runs the disconnect handler.
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("gotopreset1: Serial Port is Open");
                if (ConnectedState)
                {
                    LogMessageToFile("gotopreset1: ConnectedState is true");
                    LogMessageToFile("gotopreset1: Check if TC is ON");
                    //Check if temp compensation is on -  only allow setting position if TC is OFF
                    if (Properties.Settings.Default.TempCEnabled == false)
                    {
                        LogMessageToFile("gotopreset1: Temperature compensation is OFF");

                        string stringCmd;
                        LogMessageToFile("gotopreset1: Get is moving status");
                        // Every status change is followed by Update() for the same repaint reason
                        // as at the start of the handler.
                        StatusMsgBar.Text = "Get is moving status"; StatusMsgBar.Update();
                        //Get is moving status - if moving then we are in a bad state .... !!!!!
                        stringCmd = ":01#";
                        // Every exchange in this handler uses the same sequence: take the mutex,
                        // discard input, raise RTS for a Micro, write, read up to '#', discard
                        // again, lower RTS, release the mutex.
                        try 
                        {
                            // WaitOne is the first statement in the try so that every catch below
                            // can assume the mutex is held; if it moved later, a catch could
                            // release a mutex this thread does not own, which Mutex rejects with
                            // an exception.
                            sermutex.WaitOne();
                            // Drops stale bytes from earlier exchanges so ReadTo sees only the
                            // reply to this command.
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                            //  Force the Arduino Micro's USB serial controller to move to the lower interrupt - this slows it down to the native 19.2K speed
                                serialPort1.DtrEnable = true;      //Enumerate the serial port at full speed
                                serialPort1.RtsEnable = true;      //Force move to interrupt 1
                            }
                            serialPort1.Write(stringCmd);
                            // ReadTo blocks until '#' arrives or the port's read timeout expires,
                            // and returns the text before the '#' without it; a timeout raises
                            // TimeoutException, handled by the first catch.
                            RecString    = serialPort1.ReadTo("#");
                            // Clears anything the controller sent after the '#', so it cannot
                            // prefix the next reply.
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                           {
                                serialPort1.RtsEnable = false;      //Force move to interrupt 0
                           }
                            // Success-path release; each catch below does its own release because
                            // the exception skips this line.
                            sermutex.ReleaseMutex();

                        }
                        catch (TimeoutException exc)
                        {
                            // All catches follow one pattern: release the mutex, show a message
                            // box, log the command and exception, close the port, run the
                            // disconnect handler and return, which also skips the END log line.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Timeout Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            // Invoke runs DisconnectBtn_Click on the UI thread; with an
                            // EventHandler and no arguments, WinForms calls it with the form as
                            // sender and empty event args.
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException exc)
                        {
                            // Same handling as the timeout case; only the message and status texts
                            // differ.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " IO Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            // Catches anything else thrown during the exchange; C# requires the
                            // more specific TimeoutException and IOException catches to stay above
                            // this one.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        // An empty string means the controller sent '#' with nothing before it.
                        if (RecString != "")
                        {
                            // ReadTo stripped the '#', so it is put back, and Substring(1, Length
                            // - 2) then drops the first character and the '#'. For example, a read
                            // of "a0" becomes "a0#" of length 3, and Substring(1, 1) gives "0".
                            RecString = RecString + "#";
                            LogMessageToFile("gotopreset1: response = " + RecString);
                            string responsestr = RecString.Substring(1, (RecString.Length - 2));
                            try
                            {
                                // Any nonzero number counts as moving: "0" gives false, "1" or "2"
                                // gives true.
                                ismoving = Convert.ToInt32(responsestr) != 0;
                            }
                            catch (FormatException)
                            {
                                // On a parse failure ismoving keeps whatever value it already had,
                                // from an earlier call of this or another handler, and that value
                                // decides the branch below.
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset1: Error converting ismoving : " + responsestr);
                            }
                        }
                        else
                        {
                            // With no reply, ismoving is also left unchanged.
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                            LogMessageToFile("gotopreset1: No response from controller");
                        }

                        // The move is only sent when the focuser reports stopped; the matching
                        // else after the position read reports that it is busy.
                        if (ismoving == false)
                        {
                            LogMessageToFile("gotopreset1: Focuser is NOT moving");
                            StatusMsgBar.Text = "Focuser is NOT moving"; StatusMsgBar.Update();

                            //Check if position value is in range
                            targetposition = Convert.ToInt64(Properties.Settings.Default.PresetPosition1);
                            // Clamps the stored preset into 0..maxSteps. A preset of -50 becomes
                            // 0, and with maxSteps 10000 a preset of 12000 becomes 10000. Only the
                            // value sent is clamped, not the setting itself.
                            if (targetposition < 0)
                            {
                                LogMessageToFile("gotopreset1: Target position cannot be negative: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be negative: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = 0;
                            }
                            if (targetposition > maxSteps)
                            {
                                LogMessageToFile("gotopreset1: Target position cannot be > maxsteps: " + targetposition.ToString());
                                StatusMsgBar.Text = "Target position cannot be > maxsteps: " + targetposition.ToString();
                                StatusMsgBar.Update();
                                targetposition = maxSteps;
                            }

                            // targetposition is a form field, so the clamped target stays visible
                            // to the rest of the form after this handler.
                            LogMessageToFile("gotopreset1: Send target position: " + targetposition.ToString());
                            //Send target position to server
                            //Command structure is [:05xxxxxx#] 
                            stringCmd = ":05" + targetposition.ToString() + "#";
                            // Sends the move as ":05" plus the decimal target plus "#"; a target
                            // of 1234 gives ":051234#".
                            try
                            {
                            sermutex.WaitOne();
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                // Force the Arduino Micro's USB serial controller to move to the lower interrupt - this slows it down to the native 19.2K speed
                                serialPort1.DtrEnable = true;      //Enumerate the serial port at full speed
                                serialPort1.RtsEnable = true;      //Force move to interrupt 1
                            }
                            // No reply is read for the move command. Any bytes the controller
                            // sends back are dropped by the discard that follows or by the discard
                            // before the next exchange.
                            serialPort1.Write(stringCmd);
                             serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;      //Force move to interrupt 0
                            }
                            // Releasing here lets other users of sermutex talk to the controller
                            // during the pauses below.
                            sermutex.ReleaseMutex();

                        }
                        catch (TimeoutException exc)
                        {
                            // Since this exchange has no read, a TimeoutException here can only
                            // come from the write.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Timeout Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " IO Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        //Set focus to the halt button so to avoid the down arrow trigerring it again
                        haltbtn.Focus();
                        // Pauses before the first status poll. The meaning of the two arguments is
                        // set by PauseForTime.
                        PauseForTime(0, 250);
                        // The move has been sent, so it counts as moving until a reply says it has stopped.
                        ismoving = true;

                        //Wait whilst focuser is moving
                        //First read to check this has been set
                        stringCmd = ":01#";      //Get if focuser is moving
                        // ismoving was just forced true, so if this first poll gives an empty or
                        // unparsable reply, the loop below still runs and polls again instead of
                        // reading the position straight away.
                        LogMessageToFile("gotopreset1: Get if focuser is moving");
                        // First status poll after the move, with the same exchange sequence and
                        // catch handling as the earlier ones.
                        try
                        {
                            sermutex.WaitOne();
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                // Force the Arduino Micro's USB serial controller to move to the lower interrupt - this slows it down to the native 19.2K speed
                                serialPort1.DtrEnable = true;      //Enumerate the serial port at full speed
                                serialPort1.RtsEnable = true;      //Force move to interrupt 1
                            }
                            serialPort1.Write(stringCmd);
                            RecString = serialPort1.ReadTo("#");
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;      //Force move to interrupt 0
                            }
                            sermutex.ReleaseMutex();

                        }
                        catch (TimeoutException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Timeout Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " IO Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        // The parsed value decides whether the wait loop runs at all: a zero reply
                        // skips straight to the position read.
                        if (RecString != "")
                        {
                            RecString = RecString + "#";
                            LogMessageToFile("gotopreset1: response = " + RecString);
                            string responsestr = RecString.Substring(1, (RecString.Length - 2));
                            try
                            {
                                ismoving = Convert.ToInt32(responsestr) != 0;
                            }
                            catch (FormatException)
                            {
                                StatusMsgBar.Text = "Conversion error for is moving";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset1: Error converting ismoving : " + responsestr);
                            }
                        }
                        else
                        {
                            // ismoving stays true from the assignment above, so the loop will poll
                            // again.
                            StatusMsgBar.Text = "Is moving - No response from controller";
                            StatusMsgBar.Update();
                            LogMessageToFile("gotopreset1: No response from controller");
                        }
                        //Wait whilst focuser is moving
                        LogMessageToFile("gotopreset1: Wait whilst focuser is moving");
                        // There is no count of tries. The loop ends only when a reply parses to
                        // zero, or returns from the handler on a serial exception. Empty or
                        // unparsable replies keep ismoving true and it keeps polling.
                        while (ismoving)
                        {
                            // The message is repainted on each pass because the handler keeps the
                            // UI thread busy between polls.
                            StatusMsgBar.Text = "Please wait. Focuser is moving";
                            StatusMsgBar.Update();
                            // Waits between polls, then sends the same ":01#" status query again.
                            PauseForTime(1, 0);
                            stringCmd = ":01#";      //Get if focuser is moving
                            // Each poll takes and releases the mutex separately, so the lock is
                            // not held across the pause.
                            try
                            {
                            sermutex.WaitOne();
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                // Force the Arduino Micro's USB serial controller to move to the lower interrupt - this slows it down to the native 19.2K speed
                                serialPort1.DtrEnable = true;      //Enumerate the serial port at full speed
                                serialPort1.RtsEnable = true;      //Force move to interrupt 1
                            }
                            serialPort1.Write(stringCmd);
                            RecString = serialPort1.ReadTo("#");
                                serialPort1.DiscardInBuffer();
                                if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                                {
                                    serialPort1.RtsEnable = false;      //Force move to interrupt 0
                                }
                                sermutex.ReleaseMutex();

                        }
                        catch (TimeoutException exc)
                        {
                            // A failure mid-wait returns at once with ismoving still true, so the
                            // form sees the focuser as moving until another status read changes
                            // it.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Timeout Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " IO Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                            // Same parsing as before, but the reply is not logged here, so a long
                            // wait adds only error lines to the log.
                            if (RecString != "")
                            {
                                RecString = RecString + "#";
                                string responsestr = RecString.Substring(1, (RecString.Length - 2));
                                try
                                {
                                    ismoving = Convert.ToInt32(responsestr) != 0;
                                }
                                catch (FormatException)
                                {
                                    StatusMsgBar.Text = "Conversion error for is moving";
                                    StatusMsgBar.Update();
                                    LogMessageToFile("gotopreset1: Error converting ismoving : " + responsestr);
                                }
                            }
                            else
                            {
                                // An empty reply leaves ismoving true, so the loop continues.
                                StatusMsgBar.Text = "Is moving - No response from controller";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset1: No response from controller");
                            }

                        }
                        // Reached only after a poll has parsed to zero.
                        StatusMsgBar.Text = "Focuser has stopped"; StatusMsgBar.Update();
                        LogMessageToFile("gotopreset1: focuser has stopped");

                        //Read current position from server
                        LogMessageToFile("gotopreset1: Get Position");
                        // Reads the position after the stop rather than assuming the target was
                        // reached, so a clamped or halted move shows where the focuser really is.
                        stringCmd = ":00#";     //Position read command
                        try
                        {
                            // Same exchange sequence as the status polls, with a different
                            // command.
                            sermutex.WaitOne();
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                // Force the Arduino Micro's USB serial controller to move to the lower interrupt - this slows it down to the native 19.2K speed
                                serialPort1.DtrEnable = true;      //Enumerate the serial port at full speed
                                serialPort1.RtsEnable = true;      //Force move to interrupt 1
                            }
                            serialPort1.Write(stringCmd);
                            RecString = serialPort1.ReadTo("#");
                            serialPort1.DiscardInBuffer();
                            if (VelviFen.Properties.Settings.Default.ControllerIsAMicro)
                            {
                                serialPort1.RtsEnable = false;      //Force move to interrupt 0
                            }
                            sermutex.ReleaseMutex();

                        }
                        catch (TimeoutException exc)
                        {
                            // A failure here leaves focuserpos and the position box at their
                            // values from before the move.
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Timeout Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (System.IO.IOException exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " IO Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        catch (Exception exc)
                        {
                            sermutex.ReleaseMutex();
                            MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogMessageToFile(logstr + " Exception for command :" + stringCmd);
                            LogMessageToFile(logstr + " Error message: " + exc);
                            LogMessageToFile(logstr + " Closing and disconnecting ComPort:" + ComPortName);
                            LogMessageToFile(logstr + " Comport will be disconnected");
                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                            StatusMsgBar.Update();
                            serialPort1.Close();
                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                            return;
                        }
                        // An empty reply leaves focuserpos and the position box unchanged.
                        if (RecString != "")
                        {

                            RecString = RecString + "#";
                            LogMessageToFile("gotopreset1: response = " + RecString);
                            // Same framing as the status replies: a read of "a1234" becomes
                            // "a1234#", and Substring(1, 4) gives "1234".
                            string responsestr = RecString.Substring(1, (RecString.Length - 2));
                            try
                            {
                                // focuserpos is only updated when the reply parses, and the box
                                // and the "Move completed" status are set only in that case.
                                focuserpos = Convert.ToInt64(responsestr);
                                PositionTxtBx.Text = focuserpos.ToString();
                                PositionTxtBx.Update();
                                StatusMsgBar.Text = "Move completed"; StatusMsgBar.Update();
                                LogMessageToFile("gotopreset1: Move completed: Position = " + focuserpos.ToString());
                            }
                            catch (FormatException)
                            {
                                // On a parse failure focuserpos keeps its previous value, so the
                                // box still shows the position from before the move.
                                StatusMsgBar.Text = "Conversion error for Get Position";
                                StatusMsgBar.Update();
                                LogMessageToFile("gotopreset1: Error converting focuser position : " + responsestr);
                            }
                        }
                        else
                        {
                            // No position was returned, so the status bar reports this instead of
                            // "Move completed".
                            StatusMsgBar.Text = "Get Position - No response from controller";
                            StatusMsgBar.Update();
                            LogMessageToFile("gotopreset1: No response from controller");
                        }

                    }
                    else
                    {
                        // Pairs with the ismoving check: nothing is sent, and the handler falls
                        // through to the END log line.
                        LogMessageToFile("gotopreset1: ERROR Focuser is moving");
                        StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
                        StatusMsgBar.Update();
                    }
                }   //End of check TC OFF
                else
                    {
                        // Pairs with the TC check. The box is reset to the last known focuserpos,
                        // and return skips the END log line.
                        LogMessageToFile("gotopreset1: ERROR CANNOT SET POSITION WHEN TC IS ON");
                        StatusMsgBar.Text = "Cannot set focuser Position when TC is ON";
                        StatusMsgBar.Update();
                        PositionTxtBx.Text = focuserpos.ToString();
                        PositionTxtBx.Update();
                        return;
                    }
            }       //End of connected state = true
                else
                {
                    //ConnectedState is not true
                    LogMessageToFile("gotopreset1: ALERT FOCUSER NOT CONNECTED");
                    // Not connected while the port is open: the port is left as it is and no
                    // disconnect is run.
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }   //End of Serialport is Open
            else
            {
                //Serial port is closed
                //Assume we have been disconnected from the focuser
                LogMessageToFile("---------------------------------------------------------------------");
                // The port is already closed here, so the disconnect handler is run without a
                // Close call first.
                LogMessageToFile("gotopreset1: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();
                // Runs DisconnectBtn_Click on the UI thread, the same way as the exception paths
                // do.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }

            // Written only by paths that do not return early: completed moves, the busy case, the
            // not-connected case and the closed-port case.
            LogMessageToFile(logstr + " =END===========================================================");
        }
    }
}
