using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace VelviFen
{
	public partial class Focuser : Form
	{

		private void gotoPreset5MenuItem_Click(object sender, EventArgs e)
		{
			string strFunction = "gotoPreset5";
			// Handles the fifth preset. It runs only when the port is open, ConnectedState is
			// true, temperature compensation is off and the focuser reports it is idle. Then it
			// sends the clamped target, polls until motion stops and shows the final position.
			// Every serial failure closes the port, runs the disconnect handler and leaves the
			// method.
			LogMessageToFile(strFunction + " =START=========================================================");

			StatusMsgBar.Clear();
			StatusMsgBar.Update ();

			if (serialPort1.IsOpen) {
				LogMessageToFile (strFunction + ": Serial Port is Open");
				if (ConnectedState) {
					LogMessageToFile (strFunction + ": ConnectedState is true");

					LogMessageToFile(strFunction + ": Check if TC is ON");
					if (!Properties.Settings.Default.TempCEnabled) {			// Check if TC is OFF or ON
						LogMessageToFile(strFunction + ": Temperature compensation is OFF");

						LogMessageToFile(strFunction + ": Get is moving status");
						// 1st time Check if focuser is moving
						StatusMsgBar.Text = "Get is moving status";
						StatusMsgBar.Update ();
						String strCommand = ":01#";
						try {
							// Every exchange holds sermutex from the discard to the read, so other
							// code that takes the same mutex cannot mix its bytes into this
							// command and reply.
							sermutex.WaitOne ();
							// Stale bytes are dropped before writing, so ReadTo only sees the
							// reply to this command.
							serialPort1.DiscardInBuffer ();
							// With a micro controller, DTR and RTS are raised before the write.
							// Only RTS is dropped afterwards; DTR stays set.
							if (Properties.Settings.Default.ControllerIsAMicro) {
								serialPort1.DtrEnable = true;
								serialPort1.RtsEnable = true;
							}
							serialPort1.Write (strCommand);
							// ReadTo blocks until '#' arrives or the port's read timeout expires.
							// The '#' itself is not included in RecString.
							RecString = serialPort1.ReadTo ("#");
							// Bytes after the first '#' are discarded, so they never reach the
							// next command.
							serialPort1.DiscardInBuffer ();
							if (Properties.Settings.Default.ControllerIsAMicro)
								serialPort1.RtsEnable = false;
							sermutex.ReleaseMutex ();
						} catch (TimeoutException ex) {		// Serial port timeout occured. Display message then close and reopen port
							// The mutex is released before the message box, because the box blocks
							// until the user closes it.
							sermutex.ReleaseMutex ();
							MessageBox.Show ("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
							LogMessageToFile (strFunction + " Timeout Exception for command :" + strCommand);
							LogMessageToFile (strFunction + " Error message: " + ex);
							LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
							LogMessageToFile (strFunction + " Comport will be disconnected");
							StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
							StatusMsgBar.Update ();
							// Then disconnect the serial port
							serialPort1.Close ();
							this.Invoke (new EventHandler (DisconnectBtn_Click));
							return;
						} catch (IOException ex) {	// Serial port IO exception occured. Display message then close and reopen port
							sermutex.ReleaseMutex ();
							MessageBox.Show ("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
							LogMessageToFile (strFunction + " IO Exception for command :" + strCommand);
							LogMessageToFile (strFunction + " Error message: " + ex);
							LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
							LogMessageToFile (strFunction + " Comport will be disconnected");
							StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
							StatusMsgBar.Update ();
							// Then disconnect the serial port
							serialPort1.Close ();
							this.Invoke (new EventHandler (DisconnectBtn_Click));
							return;
						} catch (Exception ex) {					// Serial port exception occured. Display message then close and reopen port
							sermutex.ReleaseMutex ();
							MessageBox.Show ("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
							LogMessageToFile (strFunction + " Exception for command :" + strCommand);
							LogMessageToFile (strFunction + " Error message: " + ex);
							LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
							LogMessageToFile (strFunction + " Comport will be disconnected");
							StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
							StatusMsgBar.Update ();
							// Then disconnect the serial port
							serialPort1.Close ();
							this.Invoke (new EventHandler (DisconnectBtn_Click));
							return;
						}
						if (RecString != "") {
							RecString = RecString + "#";
							LogMessageToFile (strFunction + ": response = " + RecString);

							// because result has a trailing "#" need to extract the numbers from prev result
							String strResponse = RecString.Substring (1, RecString.Length - 2);

							// The reply loses its first character and the '#' that was added back.
							// For example, ReadTo returns "M1", which becomes "M1#", and
							// Substring(1, 1) gives "1". A one-character reply gives an empty
							// string, which fails conversion and lands in the FormatException
							// branch.
							try {
								Int32 intismoving = (Convert.ToInt32 (strResponse));
								// Any non-zero value counts as moving. On a conversion error or an
								// empty reply, ismoving keeps whatever value it already had, so an
								// earlier true can block the move.
								if (intismoving != 0)
									ismoving = true;
								else
									ismoving = false;
							} catch (FormatException) {
								StatusMsgBar.Text = "Conversion error for is moving";
								StatusMsgBar.Update ();
								LogMessageToFile (strFunction + ": Error converting ismoving : " + strResponse);
							}
						} else {
							StatusMsgBar.Text = "Is moving - No response from controller";
							StatusMsgBar.Update ();
						}

						// Now proceed
						if (ismoving == false) {
							LogMessageToFile(strFunction + ": Focuser is NOT moving");
							StatusMsgBar.Text = "Focuser is NOT moving";
							StatusMsgBar.Update ();
							// Proceed to send the target position

							// Make sure that value is a long between 0 and maxsteps
							targetposition = Convert.ToInt64 (Properties.Settings.Default.PresetPosition5);
							// The target is clamped to the range 0 to maxSteps. For example, with
							// maxSteps 10000, a preset of -5 is sent as 0 and 12000 is sent as
							// 10000. The out-of-range value is logged before it is replaced.
							if (targetposition < 0)
							{
								LogMessageToFile (strFunction + ": Target position cannot be negative: " + targetposition);
								StatusMsgBar.Text = "Target position cannot be negative: " + targetposition;
								StatusMsgBar.Update ();
								targetposition = 0;
							}
							if (targetposition > maxSteps)
							{
								LogMessageToFile (strFunction + ": Target position cannot be > maxsteps: " + targetposition);
								StatusMsgBar.Text = "Target position cannot be > maxsteps: " + targetposition;
								StatusMsgBar.Update ();
								targetposition = maxSteps;
							}

							LogMessageToFile(strFunction + ": Send target position: " + targetposition);
							// The move command is ":05" followed by the decimal target and '#'.
							// For example, a target of 1500 gives ":051500#".
							String strSendCommand = ":05" + targetposition.ToString() + "#";
							try {
								sermutex.WaitOne ();
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro) {
									serialPort1.DtrEnable = true;
									serialPort1.RtsEnable = true;
								}
								// No reply is read for the move command. The buffer is cleared
								// right after the write, so any reply from the controller is
								// dropped.
								serialPort1.Write (strSendCommand);
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro)
									serialPort1.RtsEnable = false;
								sermutex.ReleaseMutex ();
							} catch (TimeoutException ex) {	// Serial port timeout occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Timeout Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (IOException ex) {	// Serial port IO exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " IO Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (Exception ex) {				// Serial port exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							}
							// Give the focuser some time to start moving before attempting is moving check
							// normal response time is 125mS so give 250mS
							haltbtn.Focus ();
							PauseForTime (0, 250);
							// The move has been sent, so it counts as moving until a reply says it has stopped.
							ismoving = true;

							LogMessageToFile (strFunction + ": Get if focuser is moving");
							// 1st time Check if focuser is moving
							try {
								// This first poll after the move decides whether the wait loop
								// runs at all. If it reports 0, or the focuser finished within 250
								// ms, the loop is skipped.
								strSendCommand = ":01#";		// :01# is moving
								sermutex.WaitOne ();
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro) {
									serialPort1.DtrEnable = true;
									serialPort1.RtsEnable = true;
								}
								serialPort1.Write (strSendCommand);	// get is moving status
								RecString = serialPort1.ReadTo ("#");
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro)
									serialPort1.RtsEnable = false;
								sermutex.ReleaseMutex ();
							} catch (TimeoutException ex) {		// Serial port timeout occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Timeout Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (IOException ex) {	// Serial port IO exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " IO Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (Exception ex) {				// Serial port exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Exception for command :" + strSendCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							}

							if (RecString != "") {
								RecString = RecString + "#";
								LogMessageToFile (strFunction + ": response = " + RecString);

								// because result has a trailing "#" need to extract the numbers from prev result
								String strResponse = RecString.Substring (1, RecString.Length - 2);

								try {
									Int32 intismoving = Convert.ToInt32 (strResponse);

									if (intismoving != 0)
										ismoving = true;
									else
										ismoving = false;
								} catch (FormatException) { 
									StatusMsgBar.Text = "Conversion error for is moving";
									StatusMsgBar.Update ();
									LogMessageToFile (strFunction + ": Error converting ismoving : " + strResponse);
								}
							} else {
								// Stop can cause no response
								// May need to resend move to set pos, speed etc
								StatusMsgBar.Text = "Is moving - No response from controller";
								StatusMsgBar.Update ();
								LogMessageToFile(strFunction + ": No response from controller");
							}

							LogMessageToFile(strFunction + ": Wait whilst focuser is moving");
							// The loop ends only when a reply parses to 0. Empty or unparsable
							// replies keep ismoving true, so it keeps polling once a second.
							// Serial exceptions are the only other way out, and they return from
							// the method.
							while (ismoving == true)
							{
								StatusMsgBar.Text = "Please wait. Focuser is moving";
								StatusMsgBar.Update ();

								// Waits one second between status polls, so the controller is
								// queried about once per second while it moves.
								PauseForTime (1, 0);

								// if not Get if moving again.
								String strIsMovingCommand = ":01#";	// :01 Focuser is moving
								// This uses the same exchange pattern as above, and any exception
								// disconnects and returns without showing a final position.
								try {
									sermutex.WaitOne ();
									serialPort1.DiscardInBuffer ();
									if (Properties.Settings.Default.ControllerIsAMicro) {
										serialPort1.DtrEnable = true;
										serialPort1.RtsEnable = true;
									}
									serialPort1.Write (strIsMovingCommand);	// get is moving status
									RecString = serialPort1.ReadTo ("#");
									serialPort1.DiscardInBuffer ();
									if (Properties.Settings.Default.ControllerIsAMicro)
										serialPort1.RtsEnable = false;
									sermutex.ReleaseMutex ();
								} catch (TimeoutException ex) {	// Serial port timeout occured. Display message then close and reopen port
									sermutex.ReleaseMutex ();
									MessageBox.Show ("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
									LogMessageToFile (strFunction + " Timeout Exception for command :" + strIsMovingCommand);
									LogMessageToFile (strFunction + " Error message: " + ex);
									LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
									LogMessageToFile (strFunction + " Comport will be disconnected");
									StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
									StatusMsgBar.Update ();
									// Then disconnect the serial port
									serialPort1.Close ();
									this.Invoke (new EventHandler (DisconnectBtn_Click));
									return;
								} catch (IOException ex) {	// Serial port IO exception occured. Display message then close and reopen port
									sermutex.ReleaseMutex ();
									MessageBox.Show ("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
									LogMessageToFile (strFunction + " IO Exception for command :" + strIsMovingCommand);
									LogMessageToFile (strFunction + " Error message: " + ex);
									LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
									LogMessageToFile (strFunction + " Comport will be disconnected");
									StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
									StatusMsgBar.Update ();
									// Then disconnect the serial port
									serialPort1.Close ();
									this.Invoke (new EventHandler (DisconnectBtn_Click));
									return;
								} catch (Exception ex) {				// Serial port exception occured. Display message then close and reopen port
									sermutex.ReleaseMutex ();
									MessageBox.Show ("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
									LogMessageToFile (strFunction + " Exception for command :" + strIsMovingCommand);
									LogMessageToFile (strFunction + " Error message: " + ex);
									LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
									LogMessageToFile (strFunction + " Comport will be disconnected");
									StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
									StatusMsgBar.Update ();
									// Then disconnect the serial port
									serialPort1.Close ();
									this.Invoke (new EventHandler (DisconnectBtn_Click));
									return;
								}
								if (RecString != "") {
									RecString = RecString + "#";
									LogMessageToFile (strFunction + ": response = " + RecString);

									// because result has a trailing "#" need to extract the numbers from prev result
									String strResponse = RecString.Substring (1, RecString.Length - 2);

									try {
										Int32 intismoving = (Convert.ToInt32 (strResponse));
										if (intismoving != 0)
											ismoving = true;
										else
											ismoving = false;
									} catch (FormatException) {
										StatusMsgBar.Text = "Conversion error for is moving";
										StatusMsgBar.Update ();
										LogMessageToFile (strFunction + ": Error converting ismoving : " + strResponse);
									}
								} else {
									// Stop can cause no response
									// May need to resend move to set pos, speed etc
									StatusMsgBar.Text = "Is moving - No response from controller";
									StatusMsgBar.Update ();
									LogMessageToFile(strFunction + ": No response from controller");
								}
							}	// end while
							StatusMsgBar.Text = "Focuser has stopped";
							StatusMsgBar.Update ();
							LogMessageToFile(strFunction + ": focuser has stopped");

							// get position
							LogMessageToFile(strFunction + ": Get Position");
							// The position is only requested after the loop has seen the focuser
							// stop, so it reflects where the move ended.
							String strGetPositionCommand = ":00#";		// :00# Focuser position
							try {
								sermutex.WaitOne ();
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro) {
									serialPort1.DtrEnable = true;
									serialPort1.RtsEnable = true;
								}
								serialPort1.Write (strGetPositionCommand);	// get the current focuser position
								RecString = serialPort1.ReadTo ("#");
								serialPort1.DiscardInBuffer ();
								if (Properties.Settings.Default.ControllerIsAMicro)
									serialPort1.RtsEnable = false;
								sermutex.ReleaseMutex ();
							} catch (TimeoutException ex) {	// Serial port timeout occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Timeout Exception: No response from controller.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Timeout Exception for command :" + strGetPositionCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Serial Port timeout - Controller did not respond\nDisconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (IOException ex) {	// Serial port IO exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("IO Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " IO Exception for command :" + strGetPositionCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: IO Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							} catch (Exception ex) {				// Serial port exception occured. Display message then close and reopen port
								sermutex.ReleaseMutex ();
								MessageBox.Show ("Exception: There is an issue with the serial port.", "StarFocuserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
								LogMessageToFile (strFunction + " Exception for command :" + strGetPositionCommand);
								LogMessageToFile (strFunction + " Error message: " + ex);
								LogMessageToFile (strFunction + " Closing and disconnecting ComPort:" + ComPortName);
								LogMessageToFile (strFunction + " Comport will be disconnected");
								StatusMsgBar.Text = "Error: Exception for Serial Port - Disconnecting";
								StatusMsgBar.Update ();
								// Then disconnect the serial port
								serialPort1.Close ();
								this.Invoke (new EventHandler (DisconnectBtn_Click));
								return;
							}
							if (RecString != "") {
								RecString = RecString + "#";
								LogMessageToFile (strFunction + ": response = " + RecString);

								// because result has a trailing "#" need to extract the numbers from prev result
								String strResponse = RecString.Substring (1, RecString.Length - 2);
								try {
									// The position is parsed as Int64, matching targetposition.
									// The text box is updated only on a successful parse.
									// Otherwise it keeps its old value and the status bar shows
									// the conversion error.
									focuserpos = (Convert.ToInt64 (strResponse));

									PositionTxtBx.Text = focuserpos.ToString ();
									PositionTxtBx.Update ();

									StatusMsgBar.Text = "Move completed";
									StatusMsgBar.Update ();
									LogMessageToFile (strFunction + ": Move completed: Position = " + focuserpos);
								} catch (FormatException) { 
									StatusMsgBar.Text = "Conversion error for Get Position";
									StatusMsgBar.Update ();
									LogMessageToFile (strFunction + ": Error converting focuser position : " + strResponse);
								}
							} else {
								// Stop can cause no response
								// May need to resend move to set pos, speed etc
								StatusMsgBar.Text = "Get Position - No response from controller";
								StatusMsgBar.Update ();
								LogMessageToFile(strFunction + ": No response from controller");
							}
							
						} else { 
							// No command is sent when the focuser is already moving, so the user
							// must retry the preset after it stops.
							LogMessageToFile(strFunction + ": ERROR Focuser is moving");
							StatusMsgBar.Text = "Please wait till the focuser has stopped moving";
							StatusMsgBar.Update ();
						}
					} else { 
						LogMessageToFile(strFunction + ": ERROR CANNOT SET POSITION WHEN TC IS ON");
						StatusMsgBar.Text = "Cannot set focuser Position when TC is ON";
						StatusMsgBar.Update ();
						// With temperature compensation on, no command is sent, and the box is
						// reset to the last known focuserpos.
						PositionTxtBx.Text = focuserpos.ToString();
						PositionTxtBx.Update ();
						return;
					}		// Check if TC is OFF or ON
				}else {
					LogMessageToFile(strFunction + ": ALERT FOCUSER NOT CONNECTED");
					StatusMsgBar.Text = "The focuser is not connected.";
					StatusMsgBar.Update ();
				}
			} else {
				LogMessageToFile ("---------------------------------------------------------------------");
				LogMessageToFile (strFunction + ": ERROR: SERIAL PORT IS CLOSED: INVOKING DISCONNECT EVENT HANDLER");
				LogMessageToFile ("---------------------------------------------------------------------");
				StatusMsgBar.Text = "Error: Serial port not open.";
				StatusMsgBar.Update ();
				// A closed port takes the same disconnect path as a serial failure, so the UI ends
				// up in the disconnected state.
				this.Invoke(new EventHandler(DisconnectBtn_Click));
			}

			LogMessageToFile(strFunction + " =END===========================================================");
		}

	}
}
