/*
 * Restores focuser settings from a text file the user picks. Keys in the controller section are
 * sent to the controller over serialPort1, and keys in the application section are copied into
 * Settings.Default. The one click handler first writes ':27#' and queries ':01#' to check that the
 * focuser is not moving, asks twice for confirmation, then reads the file line by line, switching
 * sections on lines that start with '--'. Every serial exchange holds sermutex, and any serial
 * exception closes the port and runs DisconnectBtn_Click. After a complete read it writes ':48#'
 * and ':40#', saves Settings.Default and closes the form.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using System.Diagnostics;
using VelviFen.Properties;

namespace VelviFen
{
    public partial class Focuser : Form
    {
        /// <summary>
        /// Runs the whole restore as one sequence on the calling UI thread: the ':27#' write, the
        /// ':01#' moving query, two confirmations, the file dialog, the line-by-line restore, the
        /// ':48#' and ':40#' writes, then Settings.Default.Save and Close. Each step depends on the
        /// one before it. Every early return stops the sequence where it stands, so controller
        /// commands already sent and Settings.Default values already assigned in memory stay in
        /// effect, while the later save, reset and close are skipped. The MessageBox and
        /// PauseForTime calls block this thread while they last.
        /// </summary>
        private void restoreFromFileMenuItem_Click(object sender, System.EventArgs e)
        {
            // eventname prefixes the log lines written by the serial error handlers throughout this
            // method.
            string eventname;
            eventname = "restoreFromFile:";
            // The outer test needs the port to be open. When it is closed, the final else logs,
            // shows 'Serial Port Not Open' and invokes DisconnectBtn_Click, without writing to the
            // port or opening a file.
            if (serialPort1.IsOpen)
            {
                // The inner test also needs ConnectedState. An open port with ConnectedState false
                // only gets a log line and a 'Controller Not Connected' box, and nothing is
                // written to the controller.
                if (ConnectedState)
                {
                    string command;
                    // This command is written with no reply read. It goes out before the ':01#'
                    // query, so the moving state tested below is read after the controller has
                    // received it.
                    command = ":27#";
                    LogMessageToFile("restoreFromFile: Calling CommandString(" + command + ")");
                    try
                    {
                        // sermutex serialises use of serialPort1. WaitOne blocks until no other
                        // holder has it. Each way out of this try releases it once: at the end of
                        // the try on success, or first thing in whichever catch runs.
                        sermutex.WaitOne(); // Acquire serial mutex
                        // Clearing the input buffer before the write drops bytes left over from
                        // any earlier exchange, so they cannot be read as a reply to this command.
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                        {
                            // For some reason micros seem to want a pause after open before they would receive transmission
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        // No reply is read for this command. The discard right after the write
                        // drops whatever has arrived by then, and anything that arrives later is
                        // dropped by the discard at the start of the next exchange.
                        serialPort1.DiscardInBuffer();
                        // On a micro only RTS is dropped again after the write. DTR stays enabled
                        // once it has been set.
                        if (Settings.Default.ControllerIsAMicro)
                            serialPort1.RtsEnable = false;
                        sermutex.ReleaseMutex(); // Release mutex
                    }
                    catch (System.TimeoutException ex)
                    {
                        // The mutex is released before the modal box is shown, so other code
                        // waiting on sermutex is not held up while the user reads the message.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // Each catch logs with the eventname prefix, the command string that was
                        // being written, and the exception concatenated into the text, which calls
                        // its ToString and so includes the type, message and stack trace.
                        LogMessageToFile(eventname + " Timeout Exception for command :" + command);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
                        StatusMsgBar.Update();
                        // The port is closed here, before DisconnectBtn_Click runs, so that
                        // handler finds it already closed.
                        serialPort1.Close();
                        // Control.Invoke with an EventHandler and no arguments calls it with this
                        // form as sender and EventArgs.Empty. Called from the UI thread, it runs
                        // synchronously before the return below.
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        // Returning here abandons the restore before any confirmation or file is
                        // involved. The same close, disconnect and return pattern ends every later
                        // serial failure in this method.
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // An IOException from the port gets the same close-and-disconnect handling
                        // as the timeout, with its own box text and status text.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                        // The general catch takes every other exception from the try, for example
                        // the InvalidOperationException that SerialPort members throw when the
                        // port is not open. It has to come after the two specific catches, because
                        // C# rejects a catch that an earlier catch already covers.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + command);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    // A pause separates the first write from the moving query.
                    PauseForTime(0, 200);
                    LogMessageToFile("restoreFromFile: Check if focuser is moving");
                    // This is the only exchange in the method whose reply is read, and the reply
                    // decides whether the restore may go on.
                    command = ":01#";
                    try
                    {
                        // The locking is the same as in the first exchange, but here the mutex
                        // also covers the blocking ReadTo, so no other user of sermutex can read
                        // this reply first.
                        sermutex.WaitOne(); // Acquire serial mutex
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                        {
                            // For some reason micros seem to want a pause after open before they would receive transmission
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        // ReadTo returns the text before the first '#' and removes both that text
                        // and the '#' from the buffer. If no '#' arrives within the port's
                        // ReadTimeout it throws TimeoutException, which the first catch below
                        // handles. The reply is kept in the shared field RecString.
                        RecString = serialPort1.ReadTo("#");
                        // Anything received after the '#' is dropped here, so trailing bytes
                        // cannot carry over into the next exchange.
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                            serialPort1.RtsEnable = false;
                        sermutex.ReleaseMutex(); // Release mutex
                    }
                    catch (System.TimeoutException ex)
                    {
                        // In this exchange a TimeoutException can come either from Write or from
                        // ReadTo waiting for the '#'. Both get the same handling and end the
                        // handler.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + command);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    string response;
                    // RecString is empty when '#' was the first byte read. In that case ismoving
                    // is not assigned and keeps whatever value it already had.
                    if (RecString != "")
                    {
                        RecString = RecString + "#";
                        LogMessageToFile("restoreFromFile: response = " + RecString);
                        // ReadTo consumed the '#' terminator and left it out of RecString, so the
                        // terminator is appended back and then both the first character and that
                        // '#' are cut off. For a reply read as "A12", RecString becomes "A12#" and
                        // response becomes "12". A one-character reply leaves response empty, which
                        // Convert.ToInt32 rejects with a FormatException that the catch below
                        // handles.
                        response = RecString.Substring(1, RecString.Length - 2);
                        try
                        {
                            // Any nonzero number counts as moving. A response of '1' sets ismoving
                            // true, '0' sets it false, and '-1' also counts as moving.
                            ismoving = (Convert.ToInt32(response) != 0);
                        }
                        catch (System.FormatException)
                        {
                            // After a format error ismoving is not assigned, so the test below
                            // uses its earlier value.
                            StatusMsgBar.Text = "Conversion error for is moving";
                            StatusMsgBar.Update();
                            LogMessageToFile("restoreFromFile: Error converting ismoving : " + response);
                        }
                    }
                    else
                    {
                        // On an empty reply only the status bar and the log record it. ismoving
                        // again keeps its earlier value for the test below.
                        StatusMsgBar.Text = "Is moving - No response from controller";
                        StatusMsgBar.Update();
                        LogMessageToFile("restoreFromFile: No response from controller");
                    }

                    // Nothing is restored while the focuser still moves after the halt above.
                    if (ismoving)
                    {
                        // At this point only the ':27#' and ':01#' commands have been sent. No
                        // prompt has been shown, no file opened and no setting changed.
                        LogMessageToFile("restoreFromFile: ERROR Focuser is moving");
                        StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
                        StatusMsgBar.Update();
                        return;
                    }

                    LogMessageToFile("restoreFromFile: Focuser is not moving");

                    // First confirmation. With OKCancel, the Cancel button, Escape and the close
                    // box all return Cancel, and any of them ends the handler with nothing
                    // restored.
                    if (MessageBox.Show("Are you really sure you want to do this?",
                                   "StarFocuserPro", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {

                        LogMessageToFile("restoreFromFile: User has cancelled restore request");
                        return;
                    }

                    // Second confirmation, which describes the save, reset and exit that follow a
                    // completed restore. Cancel again returns with nothing restored.
                    if (MessageBox.Show("After restoring the settings this application will save the controller settings to EEPROM, reset the Arduino Controller, and exit this aplication. \n\nShall we continue?",
                                  "StarFocuserPro", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    {
                        LogMessageToFile("restoreFromFile: User has cancelled request");
                        return;
                    }

                    LogMessageToFile("restoreFromFile: User has requested a restore");



                    LogMessageToFile("restoreFromFile: Get the restore file");

                    // The filter lets the dialog offer only .txt files.
                    ofd.Filter = "TXT|*.txt";
                    // The dialog opens in the folder held by Settings.Default.errorlogpath. That
                    // is the same setting whose key the application section skips when it appears
                    // in the file.
                    ofd.InitialDirectory = Settings.Default.errorlogpath;
                    ofd.Title = "Select File";
                    DialogResult dr;
                    // ShowDialog blocks until the user picks a file or cancels. Its result chooses
                    // between the restore loop and the cancel branch further down.
                    dr = ofd.ShowDialog();

                    // key and value are declared once and reassigned for every data line. key is
                    // set to an empty string before each split, so a line without a usable key
                    // never keeps the previous line's key.
                    string value, key;

                    if (dr == DialogResult.OK)
                    {
                        // endoffile is never set to true inside the loop. The loop ends only
                        // through the break on an empty or missing line, or through a return.
                        bool endoffile = false;
                        // applicationsection starts false, so data lines that come before any
                        // section header go to the Settings.Default branch. True sends data lines
                        // to the branch that writes serial commands; false sends them to
                        // Settings.Default.
                        bool applicationsection = false;
                        // The file is read line by line as text. It is closed explicitly both
                        // after the loop and on the wrong-format return, and on every other way
                        // out of this block, a serial error or an exception, by the using.
                        using System.IO.StreamReader sr = new System.IO.StreamReader(ofd.FileName);
                        LogMessageToFile("restoreFromFile: File = " + ofd.FileName);
                        while (endoffile == false)
                        {
                            // ReadLine returns null at the end of the stream and strips the line
                            // terminator, so each line holds either one header or one key=value
                            // pair.
                            string line = sr.ReadLine();
                            // A blank line ends reading just as the end of the file does. Lines
                            // after the first empty one are never read, and the restore goes on to
                            // the save and reset with what has been applied so far.
                            if (line == "" || line == null)
                            {
                                break; // end o fthe file
                            }

                            // Lines that start with '--' are section headers or information lines.
                            // They never reach the key=value split below, because the data branch
                            // tests for the opposite condition.
                            if (line.StartsWith("--"))
                            {
                                // The exact line '--myFocuserPro2=1' is accepted and ignored.
                                // Because of its '--' prefix it is not split into a key and a
                                // value.
                                if (line == "--myFocuserPro2=1")
                                {
                                }

                                else if (line == "--myFocuserPro2 Controller Settings")
                                {
                                    // From here on every data line is written to the controller,
                                    // until '--Windows Application Settings' switches the flag
                                    // back.
                                    applicationsection = true;
                                    StatusMsgBar.Text = line;
                                    StatusMsgBar.Update();
                                    // The pause keeps the header text in the status bar before the
                                    // next status text replaces it.
                                    PauseForTime(1, 0);

                                }
                                else if (line == "--Windows Application Settings")
                                {
                                    // Switches data lines to the Settings.Default branch. A file
                                    // may switch back and forth any number of times, since each
                                    // header only sets the flag.
                                    applicationsection = false;
                                    StatusMsgBar.Text = line;
                                    StatusMsgBar.Update();
                                    PauseForTime(1, 0);


                                }
                                else if (line.StartsWith("--Controller Firmware:"))
                                {
                                    // Firmware and version lines are matched by prefix and only
                                    // displayed. Their text is not compared with the connected
                                    // controller or with this application.
                                    StatusMsgBar.Text = line;
                                    StatusMsgBar.Update();
                                    PauseForTime(1, 0);

                                }
                                else if (line.StartsWith("--Application Version:"))
                                {
                                    StatusMsgBar.Text = line;
                                    StatusMsgBar.Update();
                                    PauseForTime(1, 0);

                                }
                                else
                                {
                                    // Any other '--' line aborts the restore. Commands already
                                    // written to the controller and Settings.Default values
                                    // already assigned in memory stay as they are, while the
                                    // EEPROM write, the controller reset, Settings.Default.Save
                                    // and Close at the end are all skipped.
                                    LogMessageToFile("restoreFromFile: Wrong file format - maybe wrong file selected");
                                    LogMessageToFile("restoreFromFile: Exiting restore now");
                                    System.Windows.Forms.MessageBox.Show("Wrong file format for myFocuserPro2 - Exiting restore now",
                                                     "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                                    // The reader and the dialog are released before the status
                                    // message. The using declaration disposes the reader again on
                                    // return, which StreamReader accepts without error.
                                    sr.Close();
                                    ofd.Dispose();
                                    StatusMsgBar.Text = "Wrong file format for myFocuserPro2 - Exiting restore now";
                                    StatusMsgBar.Update();
                                    PauseForTime(1, 0);
                                    return;
                                }

                            }


                            // Every line that does not start with '--' is a data line. It is split
                            // at '=' into key and value, then dispatched by key within the current
                            // section.
                            if (!line.StartsWith("--"))
                            {

                                // One log entry is written per data line before the split, so the
                                // log shows how many data lines were processed before any stop.
                                LogMessageToFile("restoreFromFile: Process the line, split into setting and value");
                                key = "";
                                int index;
                                // key is the text before the first '=', and only when that '=' is
                                // not the first character. 'Position=12000' gives the key
                                // 'Position', while '=5' or a line with no '=' leaves key empty.
                                index = line.IndexOf("=");
                                if (index > 0)
                                {
                                    key = line.Substring(0, index);
                                }

                                // value is the text after the last '='. So 'Position=12000' gives
                                // '12000', 'Preset1Label=A=B' gives 'B', and a line with no '='
                                // gives the whole line, because LastIndexOf returns -1 and -1 + 1
                                // is 0.
                                value = line.Substring(line.LastIndexOf("=") + 1);
                                // A short pause follows every data line, whichever section it
                                // belongs to. Controller lines get a second pause just below.
                                PauseForTime(0, 30);

                                // Keys are matched by exact, case-sensitive string equality. The
                                // same key name can lead to different actions in the two sections,
                                // as StepSize and CoilPower do.
                                if (applicationsection == true)
                                {
                                    LogMessageToFile("restoreFromFile: It is a controller section");
                                    PauseForTime(0, 30);
                                    // Position is sent as ':31' + value + '#', so 'Position=12000'
                                    // becomes ':3112000#'. value goes into the command exactly as
                                    // read, with no numeric check.
                                    if (key == "Position")
                                    {
                                        command = ":31" + value + "#";
                                        StatusMsgBar.Text = "Set focuser position to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            // The mutex is taken and released around each single
                                            // key, so other users of sermutex can reach the port
                                            // between keys.
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            // A serial failure here stops the restore partway
                                            // through the file. Keys earlier in the file stay
                                            // applied, later keys are never read, and none of the
                                            // save, reset or close steps at the end run.
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        // A pause follows each controller write before the next
                                        // file line is read.
                                        PauseForTime(0, 100);

                                    }


                                    else if (key == "MaxSteps")
                                    {
                                        // MaxSteps uses ':07' + value + '#', so 'MaxSteps=50000'
                                        // is sent as ':0750000#'.
                                        command = ":07" + value + "#";
                                        StatusMsgBar.Text = "Set Maximum Position to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            // No read is made for this command, so a
                                            // TimeoutException here comes from Write, which throws
                                            // it when the bytes cannot be sent within the port's
                                            // WriteTimeout.
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }

                                    else if (key == "StepMode")
                                    {
                                        // StepMode uses ':30' + value + '#', so 'StepMode=4' is
                                        // sent as ':304#'.
                                        command = ":30" + value + "#";
                                        StatusMsgBar.Text = "Set stepmode to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }

                                    else if (key == "ReverseDirection")
                                    {
                                        // Only the exact text 'True' selects ':141#'. 'False',
                                        // 'true', an empty value or any other text selects
                                        // ':140#', while the status text shows the value as it was
                                        // read.
                                        if (value == "True")
                                            command = ":141#";
                                        else
                                            command = ":140#";
                                        StatusMsgBar.Text = "Set Reverse Direction to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }

                                    else if (key == "CoilPower")
                                    {
                                        // CoilPower follows the same two-string rule: 'True' sends
                                        // ':121#' and every other value sends ':120#'. The
                                        // application section has its own CoilPower key, which is
                                        // used only while the section flag is false.
                                        if (value == "True")
                                            command = ":121#";
                                        else
                                            command = ":120#";
                                        StatusMsgBar.Text = "Set Coil Power to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }

                                    else if (key == "DisplayMode")
                                    {

                                        // This command carries no value. The choice between the
                                        // two fixed strings alone sets the state: the save
                                        // handler writes C for Celsius and F for Fahrenheit.
                                        if (value == "C")
                                            command = ":16#";
                                        else
                                            command = ":17#";
                                        StatusMsgBar.Text = "Set Display Mode to " + value;

                                        // Any value other than exactly 'C', including 'c' or an
                                        // empty value, takes the ':17#' path chosen above.
                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);



                                    }

                                    else if (key == "LCDPageDisplayTime")
                                    {

                                        // LCDPageDisplayTime uses ':35' + value + '#', so
                                        // 'LCDPageDisplayTime=5' is sent as ':355#'.
                                        command = ":35" + value + "#";
                                        StatusMsgBar.Text = "Set LCD Page Display time to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }
                                    else if (key == "StepSizeEnabled")
                                    {
                                        // 'True' sends ':181#' and any other value sends ':180#',
                                        // the same exact-match rule as the other true/false
                                        // controller keys.
                                        if (value == "True")
                                        {

                                            command = ":181#";

                                        }

                                        else
                                            command = ":180#";
                                        StatusMsgBar.Text = "Set StepSize Enabled to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }
                                    else if (key == "StepSize")
                                    {
                                        // StepSize uses ':19' + value + '#'. A decimal such as
                                        // '2.5' goes out unchanged as ':192.5#', since no parsing
                                        // happens here.
                                        command = ":19" + value + "#";
                                        StatusMsgBar.Clear();
                                        StatusMsgBar.Text = "Set Step Size to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }
                                    else if (key == "TempResolution")
                                    {
                                        // TempResolution uses ':20' + value + '#', so
                                        // 'TempResolution=10' is sent as ':2010#'.
                                        command = ":20" + value + "#";
                                        StatusMsgBar.Text = "Set Temperature Resolution to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }
                                    else if (key == "UpdateLCDWhenMoving")
                                    {
                                        // 'True' sends ':611#' and any other value sends ':610#'.
                                        if (value == "True")
                                            command = ":611#";
                                        else
                                            command = ":610#";
                                        StatusMsgBar.Text = "Set UpdateLCD When Moving to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);





                                    }

                                    else if (key == "TempCompEnabled")
                                    {

                                        command = ":230#";
                                        StatusMsgBar.Text = "Set Temperature Compensation state to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }

                                    else if (key == "TempCompValue")
                                    {
                                        // TempCompValue uses ':22' + value + '#', so
                                        // 'TempCompValue=20' is sent as ':2220#'.
                                        command = ":22" + value + "#";
                                        StatusMsgBar.Text = "Set Temperature Compensation value to " + value;
                                        StatusMsgBar.Update();

                                        try
                                        {
                                            sermutex.WaitOne(); // Acquire serial mutex
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                            {
                                                // For some reason micros seem to want a pause after open before they would receive transmission
                                                serialPort1.DtrEnable = true;
                                                serialPort1.RtsEnable = true;
                                            }
                                            serialPort1.Write(command);
                                            serialPort1.DiscardInBuffer();
                                            if (Settings.Default.ControllerIsAMicro)
                                                serialPort1.RtsEnable = false;
                                            sermutex.ReleaseMutex(); // Release mutex
                                        }
                                        catch (System.TimeoutException ex)
                                        {
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                                            sermutex.ReleaseMutex(); // Release mutex
                                            System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                                       "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            LogMessageToFile(eventname + " Exception for command :" + command);
                                            LogMessageToFile(eventname + " Error message: " + ex);
                                            LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                                            LogMessageToFile(eventname + " Comport will be disconnected");
                                            StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                                            StatusMsgBar.Update();
                                            serialPort1.Close();
                                            this.Invoke(new EventHandler(DisconnectBtn_Click));
                                            return;
                                        }
                                        PauseForTime(0, 100);

                                    }
                                    else
                                    {
                                        // An unrecognised controller key shows a warning box,
                                        // nothing is sent for it, and the loop goes on with the
                                        // next line. Because keys are compared exactly, 'position'
                                        // ends up here, as does the empty key from a line with no
                                        // '='.
                                        System.Windows.Forms.MessageBox.Show("Error: Unknown KeySetting: " + key,
                                                    "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }

                                }

                                else
                                {
                                    // This branch writes only to Settings.Default and to form
                                    // controls. Nothing is sent to the controller, and within this
                                    // method the values are persisted only by the
                                    // Settings.Default.Save call at the end of a completed
                                    // restore.
                                    LogMessageToFile("restoreFromFile: It is a application section");

                                    PauseForTime(0, 30);
                                    if (key == "ReverseDirSetting")
                                    {
                                        try
                                        {
                                            ReverseDirectionChkBox.Enabled = false;
                                            // Convert.ToBoolean accepts 'True' or 'False' in any
                                            // letter case and ignores surrounding white space. Any
                                            // other text throws FormatException, which is logged
                                            // and leaves the setting unchanged.
                                            Settings.Default.ReverseDirSetting = System.Convert.ToBoolean(value);
                                            ReverseDirectionChkBox.Enabled = true;
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING REVERSEDIRSETTING");
                                        }
                                    }
                                    else if (key == "SteppingMode")
                                    {
                                        try
                                        {
                                            // '2' stores 2. 'abc' throws FormatException and
                                            // '99999999999' throws OverflowException; both are
                                            // logged and leave the setting as it was.
                                            Settings.Default.SteppingMode = System.Convert.ToInt32(value);
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING STEPPINGMODE IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING STEPPINGMODE");
                                        }
                                    }
                                    else if (key == "CoilPower")
                                    {
                                        try
                                        {
                                            CoilPwrChkBox.Enabled = false;
                                            Settings.Default.CoilPower = System.Convert.ToBoolean(value);
                                            CoilPwrChkBox.Enabled = true;
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING COILPOWER");
                                        }
                                    }
                                    else if (key == "ComPortString")
                                    {
                                        // The port name is stored as the raw text after the last
                                        // '='. No check is made that such a port exists.
                                        Settings.Default.ComPortString = value;
                                    }
                                    else if (key == "TempOffset")
                                    {
                                        try
                                        {
                                            // The value is assigned as read, with no parsing in
                                            // this branch.
                                            Settings.Default.TempOffset = value;
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING TEMPOFFSET IS OUTSIDE THE RANGE OF THE DOUBLE TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING TEMPOFFSET");
                                        }
                                    }
                                    else if (key == "CustomForeColor")
                                    {
                                        Color CustomForeColor;
                                        // value is expected in the form that Color.ToString
                                        // produces. 'Color [Red]' has length 11, so Substring(7,
                                        // 3) yields 'Red'. A value shorter than eight characters
                                        // makes Substring throw ArgumentOutOfRangeException.
                                        CustomForeColor = Color.FromName(value.Substring(7, value.Length - 8));
                                    }
                                    else if (key == "CustomBackColor")
                                    {
                                        Color CustomBackColor;

                                        // Same slicing as for CustomForeColor: 'Color [Black]' has
                                        // length 13, so Substring(7, 5) yields 'Black'.
                                        CustomBackColor = Color.FromName(value.Substring(7, value.Length - 8));
                                    }
                                    else if (key == "CustomColors")
                                    {   //Do nothing
                                    }
                                    else if (key == "CustomTxtBoxForeColor")
                                    {
                                        Color CustomTxtBoxForeColor;

                                        // 'Color [White]' yields 'White' in the same way. For a
                                        // name it does not know, Color.FromName returns a color
                                        // whose IsKnownColor is false.
                                        CustomTxtBoxForeColor = Color.FromName(value.Substring(7, value.Length - 8));
                                    }
                                    else if (key == "CustomTxtBoxBackColor")
                                    {
                                        Color CustomTxtBoxBackColor;

                                        // 'Color [Window]' yields 'Window', a system color name
                                        // that Color.FromName also accepts.
                                        CustomTxtBoxBackColor = Color.FromName(value.Substring(7, value.Length - 8));

                                    }
                                    else if (key == "UseTFTDisplay")
                                    {
                                        try
                                        {
                                            // Same Convert.ToBoolean rule: 'false', ' TRUE ' and
                                            // 'True' all parse, while an empty value throws
                                            // FormatException and is logged.
                                            Settings.Default.UseTFTDisplay = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING USETFTDISPLAY");
                                        }
                                    }
                                    else if (key == "DelayOnConnect")
                                    {
                                        try
                                        {
                                            // Stored as text without parsing.
                                            Settings.Default.DelayOnConnect = value;
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING DELAYONCONNECT: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING DELAYONCONNECT");
                                        }
                                    }
                                    else if (key == "PresetPosition1")
                                    {
                                        // PresetPosition1 to PresetPosition8 are stored as text
                                        // exactly as read. An empty value after the '=' stores an
                                        // empty string.
                                        Settings.Default.PresetPosition1 = value;
                                    }
                                    else if (key == "PresetPosition2")
                                    {
                                        Settings.Default.PresetPosition2 = value;
                                    }
                                    else if (key == "PresetPosition3")
                                    {
                                        Settings.Default.PresetPosition3 = value;
                                    }
                                    else if (key == "PresetPosition4")
                                    {
                                        Settings.Default.PresetPosition4 = value;
                                    }
                                    else if (key == "PresetPosition5")
                                    {
                                        Settings.Default.PresetPosition5 = value;
                                    }
                                    else if (key == "PresetPosition6")
                                    {
                                        Settings.Default.PresetPosition6 = value;
                                    }
                                    else if (key == "PresetPosition7")
                                    {
                                        Settings.Default.PresetPosition7 = value;
                                    }
                                    else if (key == "PresetPosition8")
                                    {
                                        Settings.Default.PresetPosition8 = value;
                                    }
                                    else if (key == "Preset1Label")
                                    {
                                        // Because value starts after the last '=', a label that
                                        // itself contains '=' keeps only its last part:
                                        // 'Preset1Label=f=100' stores '100'.
                                        Settings.Default.Preset1Label = value;
                                    }
                                    else if (key == "Preset2Label")
                                    {
                                        Settings.Default.Preset2Label = value;
                                    }
                                    else if (key == "Preset3Label")
                                    {
                                        Settings.Default.Preset3Label = value;
                                    }
                                    else if (key == "Preset4Label")
                                    {
                                        Settings.Default.Preset4Label = value;
                                    }
                                    else if (key == "Preset5Label")
                                    {
                                        Settings.Default.Preset5Label = value;
                                    }
                                    else if (key == "Preset6Label")
                                    {
                                        Settings.Default.Preset6Label = value;
                                    }
                                    else if (key == "Preset7Label")
                                    {
                                        Settings.Default.Preset7Label = value;
                                    }
                                    else if (key == "Preset8Label")
                                    {
                                        Settings.Default.Preset8Label = value;
                                    }
                                    else if (key == "FocuserPosition")
                                    {
                                        // FocuserPosition is stored as text in Settings.Default
                                        // only. The controller gets a position only from a
                                        // Position key in the controller section.
                                        Settings.Default.FocuserPosition = value;
                                    }
                                    else if (key == "errorlogpath")
                                    {  //Do nothing
                                    }
                                    else if (key == "loggingerrors")
                                    {  //Do nothing
                                    }

                                    else if (key == "DelayTempCalls")
                                    {
                                        try
                                        {
                                            // Parsed as a 64-bit integer, so '3000' stores 3000. A
                                            // value above long.MaxValue throws OverflowException
                                            // and is logged.
                                            Settings.Default.DelayTempCalls = System.Convert.ToInt64(value);

                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING DELAYTEMPCALLS: IS OUTSIDE THE RANGE OF THE INT64 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING DELAYTEMPCALLS");
                                        }
                                    }
                                    else if (key == "ReadTimeOutWait")
                                    {
                                        try
                                        {
                                            // Stored as text; no parsing happens here.
                                            Settings.Default.ReadTimeOutWait = value;

                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING READTIMEOUTWAIT: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING READTIMEOUTWAIT");
                                        }
                                    }
                                    else if (key == "DisplayInCelsius")
                                    {
                                        try
                                        {
                                            // DisplayInCelsius is the application-side setting.
                                            // The controller gets its display choice separately,
                                            // from the DisplayMode key.
                                            Settings.Default.DisplayInCelsius = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING DISPLAYINCELSIUS");
                                        }
                                    }
                                    else if (key == "MotorSpeed")
                                    {
                                        try
                                        {
                                            // MotorSpeed has to parse as a 32-bit integer: '2'
                                            // stores 2, while '2.0' throws FormatException and is
                                            // logged.
                                            Settings.Default.MotorSpeed = System.Convert.ToInt32(value);
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING MOTORSPEED: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING MOTORSPEED");
                                        }
                                    }
                                    else if (key == "CheckChangeInSteppingMode")
                                    {
                                        try
                                        {
                                            // Parsed with Convert.ToBoolean like the other flags
                                            // in this section.
                                            Settings.Default.CheckChangeInSteppingMode = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING CHECKCHANGEINSTEPPINGMODE");
                                        }
                                    }
                                    else if (key == "templogging")
                                    {  //do nothing
                                    }
                                    else if (key == "EnableStepSize")
                                    {
                                        try
                                        {
                                            // EnableStepSize is the application-side flag.
                                            // StepSizeEnabled in the controller section writes
                                            // ':181#' or ':180#' instead.
                                            Settings.Default.EnableStepSize = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING ENABLESTEPSIZE");
                                        }
                                    }
                                    else if (key == "StepSize")
                                    {
                                        // In this section StepSize is only stored as text. The
                                        // controller receives a step size only when the key
                                        // appears in the controller section.
                                        Settings.Default.StepSize = value;
                                    }
                                    else if (key == "ComPortSpeed")
                                    {
                                        try
                                        {
                                            // '9600' stores 9600. The port that is open now keeps
                                            // its current speed, because serialPort1 is not
                                            // reconfigured in this method.
                                            Settings.Default.ComPortSpeed = System.Convert.ToInt32(value);
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING COMPORTSPEED: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING COMPORTSPEED");
                                        }
                                    }
                                    else if (key == "TempCStepsPerDegree")
                                    {
                                        // Stored as text without parsing.
                                        Settings.Default.TempCStepsPerDegree = value;
                                    }
                                    else if (key == "TempCEnabled")
                                    {
                                        // TempCEnabled is stored as false whatever the file says,
                                        // so a restore never leaves this setting on.
                                        Settings.Default.TempCEnabled = false;
                                    }
                                    else if (key == "TempTimerRunning")
                                    {
                                        // TempTimerRunning and RefreshTimerTickBox both clear
                                        // TimerTempRefreshEnable whatever their values are. The
                                        // end of a completed restore clears it once more before
                                        // saving.
                                        Settings.Default.TimerTempRefreshEnable = false;
                                    }

                                    else if (key == "TempCompRecording")
                                    {
                                        // Forced to false regardless of value, and TempReFocusNow
                                        // below is handled the same way.
                                        Settings.Default.TempCompRecording = false;
                                    }
                                    else if (key == "TempReFocusNow")
                                    {
                                        Settings.Default.TempReFocusNow = false;
                                    }
                                    else if (key == "RefreshTimerTickBox")
                                    {
                                        Settings.Default.TimerTempRefreshEnable = false;
                                    }
                                    else if (key == "TimerRefreshRate")
                                    {
                                        try
                                        {
                                            // The file key TimerRefreshRate is stored in the
                                            // setting TimerTempRefreshRate, so '5000' stores 5000.
                                            Settings.Default.TimerTempRefreshRate = System.Convert.ToInt32(value);
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING TIMERREFRESHRATE: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING TIMERREFRESHRATE");
                                        }
                                    }
                                    else if (key == "StepSizeUpdateOnConnect")
                                    {
                                        try
                                        {
                                            Settings.Default.StepSizeUpdateOnConnect = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING STEPSIZEUPDATEONCONNECT");
                                        }
                                    }
                                    else if (key == "StatusMsgClearDelay")
                                    {
                                        try
                                        {
                                            Settings.Default.StatusMsgClearDelay = value;
                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING STATUSMSGCLEARDELAY: IS OUTSIDE THE RANGE OF THE INT32 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING STATUSMSGCLEARDELAY");
                                        }
                                    }

                                    else if (key == "MaxFLimit")
                                    {
                                        try
                                        {
                                            // Convert.ToUInt64 rejects negative text such as "-5"
                                            // with an OverflowException. Values above
                                            // long.MaxValue pass the conversion and then wrap on
                                            // the cast in the default unchecked context, so
                                            // 18446744073709551615 is stored as -1.
                                            Settings.Default.MaxFLimit = (long)Convert.ToUInt64(value);

                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING MAXFLIMIT: IS OUTSIDE THE RANGE OF THE UINT64 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING MAXFLIMIT");
                                        }
                                    }
                                    else if (key == "MaxFocuserPosition")
                                    {

                                        try
                                        {
                                            // Stored as text without parsing.
                                            Settings.Default.MaxFocuserPosition = value;

                                        }
                                        catch (System.OverflowException)
                                        {
                                            LogMessageToFile("restoreFromFile: ERROR CONVERTING MAXFOCUSERPOSITION: IS OUTSIDE THE RANGE OF THE UINT64 TYPE.");
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING MAXFOCUSERPOSITION");
                                        }
                                    }
                                    else if (key == "LCDEnabled")
                                    {
                                        try
                                        {
                                            Settings.Default.LCDEnabled = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING LCDENABLED");
                                        }
                                    }
                                    else if (key == "UpdateFPosWhenMoving")
                                    {
                                        try
                                        {
                                            // The file key UpdateFPosWhenMoving fills the setting
                                            // UpdatePosOnControllerWhenMoving. Because the names
                                            // differ, a file line that uses the setting's own name
                                            // reaches only the unknown-key log.
                                            Settings.Default.UpdatePosOnControllerWhenMoving = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING UPDATEPOSWHENMOVING");
                                        }
                                    }
                                    else if (key == "ConfirmDialogSetPosSetMaxPos")
                                    {
                                        try
                                        {
                                            Settings.Default.ConfirmDialogSetPosSetMaxPos = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING ConfirmDialogSetPosSetMaxPos");
                                        }
                                    }
                                    else if (key == "ResetSerialPort")
                                    {
                                        try
                                        {
                                            Settings.Default.ResetSerialPort = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING ResetSerialPort");
                                        }
                                    }
                                    else if (key == "StatusMsgClearDelay")
                                    {
                                        try
                                        {
                                            Settings.Default.StatusMsgClearDelay = value;
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING StatusMsgClearDelay");
                                        }
                                    }
                                    else if (key == "DelayAfterMove")
                                    {
                                        try
                                        {
                                            // '500' stores 500. A non-numeric value is logged as a
                                            // format error and leaves the setting unchanged.
                                            Settings.Default.DelayAfterMove = System.Convert.ToInt32(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING DelayAfterMove");
                                        }
                                    }
                                    else if (key == "BacklashEnabledIn")
                                    {
                                        try
                                        {
                                            // Each backlash flag and step count has its own key.
                                            // The flags go through Convert.ToBoolean, while the
                                            // step counts below are stored as text.
                                            Settings.Default.BacklashEnabledIn = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING BacklashEnabledIn");
                                        }
                                    }
                                    else if (key == "BacklashEnabledOut")
                                    {
                                        try
                                        {
                                            Settings.Default.BacklashEnabledOut = System.Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING BacklashEnabledOut");
                                        }
                                    }
                                    else if (key == "BacklashStepsIn")
                                    {


                                        Settings.Default.BacklashStepsIn = value;

                                    }
                                    else if (key == "BacklashStepsOut")
                                    {


                                        Settings.Default.BacklashStepsOut = value;

                                    }
                                    else if (key == "BacklashSendOnConnect")
                                    {
                                        try
                                        {
                                            Settings.Default.BacklashSendOnConnect = Convert.ToBoolean(value);
                                        }
                                        catch (System.FormatException)
                                        {
                                            LogMessageToFile("restoreFromFile: FORMAT EXCEPTION ERROR ASSIGNING BacklashSendOnConnect");
                                        }

                                    }

                                    else
                                    {
                                        // An unknown key in this section is only logged together
                                        // with its value, with no message box, unlike the
                                        // controller section.
                                        LogMessageToFile("restoreFromFile: UNKNOWN SETTING IN FILE: " + key + ", Value=" + value);
                                    }

                                }
                            }



                        }


                        // Both the reader and the dialog are released here on the path where a
                        // file was chosen and read through to the end or to a blank line.
                        sr.Close();
                        ofd.Dispose();
                    }
                    else
                    {
                        // No file was chosen: nothing was restored, so nothing is saved to EEPROM,
                        // the controller is not reset and the application stays open.
                        LogMessageToFile("restoreFromFile: User has cancelled the file selection");
                        return;
                    }

                    LogMessageToFile("restoreFromFile: File closed");


                    // From here the method continues with the save, the reset and the close,
                    // unless a serial error ends it first.
                    LogMessageToFile("restoreFromFile: Step2: Save Controller Settings and Reboot Controller");
                    // This box offers only OK, so once a file has been read through, the user
                    // cannot cancel the ':48#' and ':40#' writes that follow.
                    System.Windows.Forms.MessageBox.Show("Settings have been applied, Click OK to save to EEPROM and Reboot Controller",
                                      "myFocuser2Pro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);



                    // ':48#' is written with no reply read. The status text labels this step as
                    // the EEPROM save.
                    command = ":48#";
                    StatusMsgBar.Text = "Save settings in EEPROM";
                    StatusMsgBar.Update();

                    try
                    {
                        // Same single-exchange locking as every other write in this method.
                        sermutex.WaitOne(); // Acquire serial mutex
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                        {
                            // For some reason micros seem to want a pause after open before they would receive transmission
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                            serialPort1.RtsEnable = false;
                        sermutex.ReleaseMutex(); // Release mutex
                    }
                    catch (System.TimeoutException ex)
                    {
                        // A failure on this write skips the reset, Settings.Default.Save and
                        // Close, even though the restored controller keys have already been sent.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + command);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }

                    // A pause follows the write before the status text reports the values as
                    // written.
                    PauseForTime(0, 100);
                    StatusMsgBar.Clear();
                    StatusMsgBar.Text = "Values written to EEPROM";
                    StatusMsgBar.Update();

                    // A longer wait between the save and the reset.
                    PauseForTime(2, 0);


                    StatusMsgBar.Text = "Reset controller";
                    StatusMsgBar.Update();
                    LogMessageToFile("restoreFromFile: Reset arduino controller");
                    // ':40#' is written without reading a reply. The log line above labels this
                    // step as the controller reset.
                    command = ":40#";

                    try
                    {
                        sermutex.WaitOne(); // Acquire serial mutex
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                        {
                            // For some reason micros seem to want a pause after open before they would receive transmission
                            serialPort1.DtrEnable = true;
                            serialPort1.RtsEnable = true;
                        }
                        serialPort1.Write(command);
                        serialPort1.DiscardInBuffer();
                        if (Settings.Default.ControllerIsAMicro)
                            serialPort1.RtsEnable = false;
                        sermutex.ReleaseMutex(); // Release mutex
                    }
                    catch (System.TimeoutException ex)
                    {
                        // A failure here comes after ':48#' has already been sent.
                        // Settings.Default.Save and Close are still skipped.
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Timeout Exception: No response from controller.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Timeout Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("IO Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " IO Exception for command :" + command);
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
                        sermutex.ReleaseMutex(); // Release mutex
                        System.Windows.Forms.MessageBox.Show("Exception: There is an issue with the serial port.",
                                   "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        LogMessageToFile(eventname + " Exception for command :" + command);
                        LogMessageToFile(eventname + " Error message: " + ex);
                        LogMessageToFile(eventname + " Closing and disconnecting ComPort:" + ComPortName);
                        LogMessageToFile(eventname + " Comport will be disconnected");
                        StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
                        StatusMsgBar.Update();
                        serialPort1.Close();
                        this.Invoke(new EventHandler(DisconnectBtn_Click));
                        return;
                    }
                    PauseForTime(1, 0);
                    LogMessageToFile("restoreFromFile: Step 3: Closing Application");
                    // Final OK-only box. The steps after it stop the temperature refresh, close
                    // the port, save the settings and close the form.
                    System.Windows.Forms.MessageBox.Show("Click OK to finish the last required steps.",
                                          "myFocuser2Pro", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    LogMessageToFile("restoreFromFile: Stopping timer");
                    // The refresh flag is cleared before Settings.Default.Save below, so it is
                    // saved as false.
                    Settings.Default.TimerTempRefreshEnable = false;
                    // The form's timer is stopped as well, so it does not tick while the port is
                    // being closed.
                    TempRefreshTimer.Enabled = false;
                    LogMessageToFile("restoreFromFile: Close Serial Port");
                    // The port is closed and disposed only if it is still open. serialPort1 keeps
                    // referring to the disposed object afterwards.
                    if (serialPort1.IsOpen)
                    {
                        serialPort1.Close();
                        serialPort1.Dispose();
                    }
                    // ConnectedState is cleared to match the closed port before the form closes.
                    ConnectedState = false;
                    // Persists every Settings.Default value assigned from the application section,
                    // plus the cleared refresh flag. None of the early returns in this method
                    // reach this call.
                    Settings.Default.Save();
                    // Form.Close raises the form's closing events and closes it. This is the last
                    // step of a completed restore.
                    Close();

                }
                else
                {
                    // Reached with the port open but ConnectedState false. Nothing is written, and
                    // DisconnectBtn_Click is not invoked on this path.
                    LogMessageToFile("restoreFromFile: Controller Not Connected");
                    System.Windows.Forms.MessageBox.Show("Controller Not Connected",
                               "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

            }
            else
            {
                LogMessageToFile("---------------------------------------------------------------------");
                LogMessageToFile("RestoreFromFile: ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
                LogMessageToFile("---------------------------------------------------------------------");
                System.Windows.Forms.MessageBox.Show("Serial Port Not Open",
                           "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // DisconnectBtn_Click is invoked even though the port is already closed, through
                // the same Invoke call that the catches use.
                this.Invoke(new EventHandler(DisconnectBtn_Click));
            }
        }
    }
}
