/*
 * Sends backlash commands from the menu to a focuser controller over serialPort1: fixed enable and
 * disable strings, IN and OUT status queries, and the configured IN and OUT step counts, each
 * framed by ':' and '#'. Every handler follows one path: check that the port is open and
 * ConnectedState is true, take sermutex, clear the input buffer, optionally raise DTR and RTS for
 * a controller flagged as a micro, then write the command. The two status queries also read a
 * reply up to '#' into the shared RecString field and turn it into the BacklashEnabledIn or
 * BacklashEnabledOut setting. An exception during the exchange releases the mutex, alerts the
 * user, closes the port, runs DisconnectBtn_Click and returns early. All other paths end by saving
 * the application settings.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Net.Sockets;
using TimeoutException = System.TimeoutException;

namespace VelviFen
{
    public partial class Focuser : System.Windows.Forms.Form
    {

        #region Backlash In
        /// <summary>
        /// Sends a fixed command and reads no reply, so the controller's acceptance is never
        /// checked. A normal return only means the bytes reached the port without an exception. As
        /// a menu click it runs on the UI thread, and the form stays unresponsive until the write
        /// finishes or times out.
        /// </summary>
        private void outEnabledMenuItem_Click(object sender, EventArgs e)
        {
            // This prefix is used in the catch-block log lines and the START/END markers. The
            // other log lines spell the prefix out by hand, so renaming the handler means changing
            // both.
            string eventname = "outEnabled: ";
            LogMessageToFile(eventname + " =START=========================================================");
            // The physical port state is checked before the ConnectedState flag. A closed port
            // takes the outer else and runs the disconnect handler. An open port with
            // ConnectedState false only reports on the status bar and leaves the port as it is.
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("outEnabled: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("outEnabled: ConnectedState is true");
                    StatusMsgBar.Text = "Enable OUT Backlash.";
                    // Update repaints the status bar at once. The handler then holds the UI thread
                    // through a blocking serial call, so a normal invalidate would not paint until
                    // the call was over.
                    StatusMsgBar.Update();

                    LogMessageToFile("outEnabled: Enable OUT Backlash");

                    // The command is a constant and is not built from settings, so every click
                    // sends the same bytes.
                    string Command = ":751#";
                    try
                    {
                        // sermutex serializes port use with any other code that waits on the same
                        // mutex. The normal path releases it at the end of the try, and each catch
                        // releases it first. WaitOne has no timeout, so the click blocks for as
                        // long as another holder keeps it.
                        sermutex.WaitOne();
                        // Drops bytes left from earlier exchanges so they cannot be mistaken for
                        // traffic belonging to this command.
                        serialPort1.DiscardInBuffer();

                        // For a controller flagged as a micro in settings, DTR and RTS are raised
                        // before the write, and only RTS is lowered afterwards, so DTR stays
                        // raised. For other controllers both lines are left as they are.
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        // SerialPort.Write sends the string in the port's Encoding and adds no
                        // NewLine, so the '#' inside the command is the only terminator the
                        // controller sees.
                        serialPort1.Write(Command);

                        // Clears whatever has been received up to this moment. This handler reads
                        // nothing, so any reply that has already arrived is thrown away. Bytes
                        // that arrive later stay buffered until the next command clears the buffer
                        // before writing.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        // The release has to happen inside the try. Leaving with the mutex still
                        // held would block every other thread that waits on sermutex.
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // The exception left the try before its own ReleaseMutex ran, so the catch
                        // releases the mutex before doing anything else.
                        sermutex.ReleaseMutex();
                        // MessageBox.Show is modal. The mutex is already free while the box is
                        // shown, but the port stays open until the user dismisses it, and only
                        // then are the close and disconnect steps below reached.
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        // The port is closed here, before DisconnectBtn_Click runs, so that
                        // handler always finds it closed on this path.
                        serialPort1.Close();

                        // Control.Invoke called from the thread that owns the form runs the
                        // delegate synchronously. For an EventHandler given no arguments, WinForms
                        // passes the form as sender and EventArgs.Empty, so DisconnectBtn_Click
                        // runs as if it had been clicked.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        // This early return skips the Settings.Save and the END log line at the
                        // bottom of the handler.
                        return;
                    }
                    catch (IOException except)
                    {
                        // SerialPort raises IOException when the port is in an invalid state, such
                        // as a device that vanishes in the middle of a command. The handling
                        // matches the timeout case apart from the message texts.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        // The general catch takes everything else, including the
                        // InvalidOperationException that Write raises if the port closed between
                        // the IsOpen check and the write. It must come last, because C# rejects a
                        // catch for Exception placed ahead of more specific ones.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // Reached only when the write and both buffer operations finished without an
                    // exception.
                    LogMessageToFile("outEnabled: Back from CommandString");

                }
                else // Connection is disabled
                {
                    // ConnectedState is false while the port is open. Nothing is sent, no mutex is
                    // taken, and the port stays open.
                    LogMessageToFile("outEnabled: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }

            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("outEnabled: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // A closed port runs DisconnectBtn_Click synchronously. On this path no command is
                // sent and sermutex is never taken.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
           
            // Runs on the success, not-connected and port-closed paths. The handler changes no
            // setting itself, so this writes back whatever values are current.
            Properties.Settings.Default.Save();
            LogMessageToFile(eventname + " =END===========================================================");
        }

        /// <summary>
        /// Same exchange as the enable handler, with only the fixed command, the log prefix and the
        /// status text changed. No reply is read, so the controller's state is not confirmed here.
        /// </summary>
        private void outDisabledMenuItem_Click(object sender, EventArgs e)
        {
            string eventname = "outDisabled: ";
            LogMessageToFile(eventname + " =START=========================================================");
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("outDisabled: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("outDisabled: ConnectedState is true");
                    StatusMsgBar.Text = "Disable OUT Backlash.";
                    StatusMsgBar.Update();

                    LogMessageToFile("outDisabled: Disable OUT Backlash");

                    // A constant command, so repeated clicks resend the same bytes and leave the
                    // controller in the same state.
                    string Command = ":750#";
                    try
                    {
                        // The same mutex as every other handler here, so this write cannot
                        // interleave with a status query running on another thread that also waits
                        // on sermutex.
                        sermutex.WaitOne();
                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        serialPort1.Write(Command);

                        // The controller's reply, if any has arrived, is discarded here because
                        // this handler does not read.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // Unlike the status handlers, this timeout can only come from the write,
                        // since nothing is read.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        // The disconnect handler runs synchronously here, after the port has
                        // already been closed.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (IOException except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // Logged only when the command went out without an exception.
                    LogMessageToFile("outDisabled: Back from CommandString");

                }
                else // Connection is disabled
                {
                    LogMessageToFile("outDisabled: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }

            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("outDisabled: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            
            // The save also runs after the not-connected and port-closed branches, but not after a
            // caught exception.
            Properties.Settings.Default.Save();
            LogMessageToFile(eventname + " =END===========================================================");
        }

        /// <summary>
        /// Queries the IN status, reads the reply up to '#', and stores BacklashEnabledIn as true
        /// only when the characters between the first one and the terminator are exactly "1". The
        /// reply is also shown on the status bar and logged.
        /// </summary>
        private void getStatusINMenuItem_Click(object sender, EventArgs e)
        {
            string eventname = "getStatusBacklashIN:";
            LogMessageToFile(eventname + " =START=========================================================");
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("getStatusBacklashIN: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("getStatusBacklashIN: ConnectedState is true");
                    StatusMsgBar.Text = "Status IN Backlash.";
                    StatusMsgBar.Update();

                    LogMessageToFile("getStatusBacklashIN: Get status");

                    // A fixed query string. Its reply must end with '#' for ReadTo below to
                    // return.
                    string Command = ":74#";
                    try
                    {
                        // The mutex is held across the write and the read, so no other holder can
                        // send a command between the query and its reply.
                        sermutex.WaitOne();
                        // Clearing stale input before the write keeps an old reply from being read
                        // as the answer to this query.
                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        serialPort1.Write(Command);
                        // ReadTo blocks until '#' arrives or ReadTimeout elapses. It returns the
                        // text before the '#' and consumes the '#' itself. On timeout the
                        // assignment never happens, and the TimeoutException catch below handles
                        // it.
                        RecString = serialPort1.ReadTo("#");

                        // Anything received after the '#' is dropped so the next command starts
                        // with an empty buffer.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // A reply without a '#' inside ReadTimeout lands here, and the connection
                        // is torn down rather than retried.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (IOException except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // RecString is a form-level field, not a local. An empty value here means the
                    // controller sent a bare '#'. That case only updates the status bar and leaves
                    // BacklashEnabledIn unchanged.
                    if (RecString != "")
                    {
                        // Putting the '#' back keeps the logged reply in its on-the-wire form, and
                        // the Substring below counts on that trailing character.
                        RecString = RecString + "#";
                        LogMessageToFile("getStatusBacklashIN: response = " + RecString);

                        string ResponseString;
                        // ReadTo consumed the terminating '#', and it was put back above, so this
                        // drops the first character and the trailing '#' and keeps what lies
                        // between. For a reply read as "X1" the string becomes "X1#" and
                        // Substring(1, 1) yields "1". A one-character reply such as "1" becomes
                        // "1#" and yields an empty string, which then reads as disabled.
                        ResponseString = RecString.Substring(1, RecString.Length - 2);
                        LogMessageToFile("getStatusBacklashIN: raw response for get Backlash IN status was: " + ResponseString);

                        // The comparison is ordinal and case-sensitive. "0", an empty string, or
                        // any unexpected text all store false.
                        Properties.Settings.Default.BacklashEnabledIn = (ResponseString == "1");

                        StatusMsgBar.Text = "Backlash IN status = " + ResponseString;
                        StatusMsgBar.Update();
                        // The settings are saved here, right after the change, and again at the
                        // end of the handler.
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        // With no usable reply, the stored BacklashEnabledIn keeps its previous
                        // value.
                        StatusMsgBar.Text = "get Status Backlash IN - No response from controller";
                        StatusMsgBar.Update();
                        LogMessageToFile("getStatusBacklashIN: No response from controller");
                    }
                }
                else // Connection is disabled
                {
                    LogMessageToFile("getStatusBacklashIN: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("getStatusBacklashIN: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            
            // This runs on every path that does not return from a catch. After a successful query
            // it is the second save.
            Properties.Settings.Default.Save();
            LogMessageToFile(eventname + " =END===========================================================");

        }
        #endregion

        #region Backlash Out
        /// <summary>
        /// Mirrors the IN status handler with its own fixed query, and writes the result into
        /// BacklashEnabledOut. It shares the same RecString field with the IN handler.
        /// </summary>
        private void getStatusOutMenuItem_Click(object sender, EventArgs e)
        {
            string eventname = "getStatusBacklashOUT:";
            LogMessageToFile(eventname + " =START=========================================================");
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("getStatusBacklashOUT: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("getStatusBacklashOUT: ConnectedState is true");
                    StatusMsgBar.Text = "Status OUT Backlash.";
                    StatusMsgBar.Update();

                    LogMessageToFile("getStatusBacklashOUT: get status");

                    // The query differs from the IN handler only in this string. The reply parsing
                    // below is identical.
                    string Command = ":76#";
                    try
                    {
                        // Held across the write and the read, as in the IN query, so the reply
                        // cannot be claimed by another command that also waits on sermutex.
                        sermutex.WaitOne();
                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        serialPort1.Write(Command);
                        // The call blocks the UI thread for up to ReadTimeout while waiting for
                        // the '#' terminator.
                        RecString = serialPort1.ReadTo("#");

                        // Bytes after the terminator are cleared once the reply has been taken.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // A missing terminator ends in a full disconnect, and BacklashEnabledOut
                        // keeps its old value.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (IOException except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // Because RecString is shared, the earlier assignment is what makes this test
                    // reflect the current reply rather than an old one.
                    if (RecString != "")
                    {
                        RecString = RecString + "#";
                        LogMessageToFile("getStatusBacklashOUT: response = " + RecString);

                        string ResponseString;
                        // ReadTo consumed the terminating '#', and it was put back above, so this
                        // drops the first character and the trailing '#' and keeps what lies
                        // between. For a reply read as "X0" the string becomes "X0#" and
                        // Substring(1, 1) yields "0". A one-character reply yields an empty
                        // string, which then reads as disabled.
                        ResponseString = RecString.Substring(1, RecString.Length - 2);
                        LogMessageToFile("getStatusBacklashOUT: raw response for get Backlash OUT status was: " + ResponseString);

                        // Only an exact "1" sets true. Every other value, including an empty one,
                        // sets false.
                        Properties.Settings.Default.BacklashEnabledOut = (ResponseString == "1");

                        StatusMsgBar.Text = "Backlash OUT status = " + ResponseString;
                        StatusMsgBar.Update();
                        // Saved immediately, and again by the save at the end of the handler.
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        // A bare '#' reply lands here. No setting changes.
                        StatusMsgBar.Text = "get Status Backlash OUT - No response from controller";
                        StatusMsgBar.Update();
                        LogMessageToFile("getStatusBacklashOUT: No response from controller");
                    }
                }
                else // Connection is disabled
                {
                    LogMessageToFile("getStatusBacklashOUT: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("getStatusBacklashOUT: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            
            // Skipped only when a catch block has already returned.
            Properties.Settings.Default.Save();

            LogMessageToFile(eventname + " =END===========================================================");
            
        }
        #endregion

        #region  Set Steps
        /// <summary>
        /// Builds the command from the BacklashStepsIn setting as it stands at the moment of the
        /// click, then writes it without reading a reply. There is no check in this handler that
        /// the controller accepted the value.
        /// </summary>
        private void setStepsINMenuItem_Click(object sender, EventArgs e)
        {
            string eventname = "setStepsIN: ";
            LogMessageToFile(eventname + " =START=========================================================");
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("setStepsIN: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("setStepsIN: ConnectedState is true");
                    StatusMsgBar.Text = "Set Steps IN Backlash.";
                    StatusMsgBar.Update();

                    LogMessageToFile("setStepsIN: Set Steps IN Backlash");

                    string Command;
                    // The setting is concatenated in its default text form, with no padding or
                    // range check. For example, a value of 40 gives ":7740#".
                    Command = ":77" + Properties.Settings.Default.BacklashStepsIn + "#";

                    try
                    {
                        // Taken before the buffer is touched, like every other exchange here.
                        sermutex.WaitOne();
                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        // The whole command goes out in one Write, so a step value with several
                        // digits is not split across calls.
                        serialPort1.Write(Command);

                        // Any reply is discarded, so the only failures this handler detects are
                        // exceptions from the port.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // A timeout here comes from the write alone, when it exceeds the port's
                        // WriteTimeout.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (IOException except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // Reached only after the command was written without an exception.
                    LogMessageToFile("setStepsIN: Back from CommandString");

                }
                else // Connection is disabled
                {
                    // Nothing is sent, and the step setting stays as it is locally.
                    LogMessageToFile("setStepsIN: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("setStepsIN: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // A closed port runs the disconnect handler, and no step value is sent.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            
            // The handler does not change BacklashStepsIn, so this save persists the current
            // values unchanged.
            Properties.Settings.Default.Save();
            LogMessageToFile(eventname + " =END===========================================================");
        }

        /// <summary>
        /// Same as the IN step handler, but it builds the command from BacklashStepsOut with its
        /// own prefix.
        /// </summary>
        private void setStepsOUTMenuItem_Click(object sender, EventArgs e)
        {
            string eventname = "setStepsOUT: ";
            LogMessageToFile(eventname + " =START=========================================================");
            if (serialPort1.IsOpen)
            {
                LogMessageToFile("setStepsOUT: Serial Port is Open");
                if (ConnectedState == true)
                {
                    LogMessageToFile("setStepsOUT: ConnectedState is true");
                    StatusMsgBar.Text = "Set Steps OUT Backlash.";
                    StatusMsgBar.Update();

                    LogMessageToFile("setStepsOUT: Set Steps OUT Backlash");

                    string Command;
                    // The value is appended without formatting. For example, 25 gives ":7925#",
                    // and a negative value would carry its minus sign into the command.
                    Command = ":79" + Properties.Settings.Default.BacklashStepsOut + "#";

                    try
                    {
                        // The same mutex as the other handlers, so the step command cannot
                        // interleave with a status query on another thread.
                        sermutex.WaitOne();
                        serialPort1.DiscardInBuffer();

                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }

                        // The written text includes the step digits exactly as the setting's text
                        // form produces them.
                        serialPort1.Write(Command);

                        // Drops whatever has arrived so far, since the controller's reply is not
                        // read.
                        serialPort1.DiscardInBuffer();
                        if (Properties.Settings.Default.ControllerIsAMicro)
                        {
                            serialPort1.RtsEnable = false;
                        }
                        sermutex.ReleaseMutex();
                    }
                    catch (TimeoutException except)
                    {
                        // The mutex is released before the modal message box, so other holders are
                        // not kept waiting while the box is shown.
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        // The disconnect handler runs synchronously after the port has been closed
                        // above.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (IOException except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }
                    catch (Exception except)
                    {
                        sermutex.ReleaseMutex();
                        MessageBox.Show("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + Command);
                        LogMessageToFile(eventname + " Error message: " + except);

                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();

                        this.Invoke(new EventHandler(DisconnectBtn_Click));

                        return;
                    }

                    // Logged only when the command went out without an exception.
                    LogMessageToFile("setStepsOUT: Back from CommandString");

                }
                else // Connection is disabled
                {
                    // With ConnectedState false, nothing is written and the port stays open.
                    LogMessageToFile("setStepsOUT: ALERT FOCUSER NOT CONNECTED");
                    StatusMsgBar.Text = "Focuser is not connected.";
                    StatusMsgBar.Update();
                }
            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("setStepsOUT: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");

                // This branch runs the full disconnect handler even though no exchange was
                // attempted.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
            
            // This save is skipped after an exception, because each catch returns before reaching
            // it.
            Properties.Settings.Default.Save();

            LogMessageToFile(eventname + " =END===========================================================");

        }
        #endregion
    }
}
