/*
 * Sends a new focuser position to the controller over the serial port when the user clicks. The
 * handler checks the textbox, the port state and ConnectedState, then range-checks the number
 * against maxSteps and may ask the user to confirm before building the command frame. The write
 * happens while holding the static sermutex, so port access is serialized with any other code that
 * takes the same mutex. A failure during the write releases the mutex, closes the port and runs
 * DisconnectBtn_Click on the form's thread; a port found closed also leads to that disconnect.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace VelviFen
{
    public partial class Focuser : Form
    {
        /// <summary>
        /// Static, so one lock is shared by every Focuser instance. Mutex has thread affinity and
        /// must be released by the thread that called WaitOne, which is why WaitOne and each
        /// ReleaseMutex call sit in the same method.
        /// </summary>
        static Mutex sermutex = new Mutex();

        /// <summary>
        /// Early returns skip the END log line at the bottom; it is written only when the method
        /// falls through, after a send or after a not-connected or closed-port report.
        /// </summary>
        private void SetPosition_Click(object sender, EventArgs e)
        {
            const string methodname = "SetPosition:";
            LogMessageToFile(methodname + " =START=========================================================");
            StatusMsgBar.Clear();
            // Update repaints at once; the handler runs on the UI thread, so without it the
            // cleared bar would not show until the handler returns, and the same holds for each
            // later Update.
            StatusMsgBar.Update();

            // Check textbox before doing anything
            if (PositionTxtBx.Text == "")
            {
                LogMessageToFile("SetPosition: ERROR: FOCUSER POSITION TEXTBOX IS NULL.");
                // Only an exactly empty string lands here; whitespace or other non-numeric text
                // falls through to the range check below, which also puts focuserpos back.
                PositionTxtBx.Text = focuserpos.ToString();
                PositionTxtBx.Update();

                // Set statusbar text
                StatusMsgBar.Text = "Error: Focuser position value in textbox was null";
                StatusMsgBar.Update();

                return;
            }

            if (serialPort1.IsOpen)
            {
                LogMessageToFile("SetPosition: Serial Port is Open");

                // Check if connected
                if (ConnectedState == true)
                {
                    LogMessageToFile("SetPosition: ConnectedState is true");
                    // Only a whole number from 0 to the controller's max steps is sent; anything
                    // else puts the last known position back in the box, as for an empty box.
                    long newposition;
                    // With maxSteps 2000, "1234" passes, while "-5", "2001" and "12.5" are
                    // rejected; TryParse also returns false for digits beyond the long range
                    // instead of throwing.
                    if (!long.TryParse(PositionTxtBx.Text, out newposition) || newposition < 0 || newposition > maxSteps)
                    {
                        LogMessageToFile("SetPosition: ERROR: FOCUSER POSITION IS NOT A NUMBER FROM 0 TO MAXSTEPS: " + PositionTxtBx.Text);
                        PositionTxtBx.Text = focuserpos.ToString();
                        PositionTxtBx.Update();
                        StatusMsgBar.Text = "Error: Focuser position must be a number from 0 to " + maxSteps.ToString();
                        StatusMsgBar.Update();
                        return;
                    }
                    LogMessageToFile("SetPosition: Check Confirm SetPosSetMaxPos Dialog if setting is enabled");
                    if (Properties.Settings.Default.ConfirmDialogSetPosSetMaxPos == true)
                    {
                        LogMessageToFile("SetPosition: SetMaxPos change warning is enabled");
                        // No and Cancel both count as a refusal: nothing is sent and the box is
                        // reset to focuserpos.
                        if (MessageBox.Show("Click YES to confirm SET or Cancel", "Select Option", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk)
                            != DialogResult.Yes)
                        {
                            PositionTxtBx.Text = focuserpos.ToString();
                            PositionTxtBx.Update();
                            LogMessageToFile("SetPosition: ConfirmDialog to goto has been cancelled");
                            return; // Goto has been cancelled by user
                        }
                    }
                    LogMessageToFile("SetPosition: Focuser position = " + PositionTxtBx.Text);

                    // Set statusbar text
                    StatusMsgBar.Text = "Setting new position: "+PositionTxtBx.Text;
                    StatusMsgBar.Update();

                    // The checked number goes into the frame, so a value of 1234 gives ":311234#".
                    var commandstring = ":31" + newposition.ToString() + "#";

                    try
                    {
                        //Transmit set position command
                        sermutex.WaitOne();
                        // Clears bytes left in the receive buffer by earlier exchanges before the
                        // write; the discard after Write drops whatever has arrived by then.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true; // Power on Arduino serial interface
                            serialPort1.RtsEnable = true; // Write mode
                        }
                        serialPort1.Write(commandstring);
                        serialPort1.DiscardInBuffer();
                        // RTS goes low only once Write has returned, putting the line back in read
                        // mode; DTR is left enabled.
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false; // read mode
                        }
                        // Reached only if every step above succeeded; when any of them throws,
                        // control skips this line, so each catch releases the mutex itself.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException ex)
                    {
                        // TimeoutException and IOException are caught before the general handler
                        // so each gets its own message; all three then run the same release, close
                        // and disconnect steps.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(methodname + " Timeout Exception for command :" + commandstring);
                        LogMessageToFile(methodname + " Error message: " + ex);
                        LogMessageToFile(methodname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(methodname + " Comport will be disconnected");

                        // Update Status Bar
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();

                        // The port is closed here, so it is already shut when DisconnectBtn_Click
                        // runs.
                        serialPort1.Close();
                        // Invoke runs the disconnect handler through the form's thread and waits
                        // for it to finish before this method returns.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (IOException ex)
                    {
                        // Port I/O failures get the same recovery as a timeout, with a different
                        // message and log text.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(methodname + " IO Exception for command :" + commandstring);
                        LogMessageToFile(methodname + " Error message: " + ex);
                        LogMessageToFile(methodname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(methodname + " Comport will be disconnected");

                        // Update Status Bar
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception type during the write also ends with the port closed
                        // and the disconnect handler run.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        LogMessageToFile(methodname + " Exception for command :" + commandstring);
                        LogMessageToFile(methodname + " Error message: " + ex);
                        LogMessageToFile(methodname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(methodname + " Comport will be disconnected");

                        // Update Status Bar
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();

                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    
                }
                else
                {
                    // Port open but not connected: nothing is sent, and unlike the closed-port
                    // case the disconnect handler is not run.
                    LogMessageToFile("SetPosition: ALERT FOCUSER NOT CONNECTED");

                    // Set statusbar text
                    StatusMsgBar.Text = "The focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                // Serial Port is closed. Disconnect.
                LogMessageToFile("---------------------------------------------------------------------");
	            LogMessageToFile("SetPosition: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
	            LogMessageToFile("---------------------------------------------------------------------");

                // Set statusbar text
                StatusMsgBar.Text = "Error: Serial port not open.";
                StatusMsgBar.Update();

                // Nothing is written or closed here; the disconnect handler is run directly
                // because the port is already closed.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            // Written only on paths that did not return early.
            LogMessageToFile(methodname + " =END===========================================================");
        }

    }
}
