/*
 * Drives a focuser controller over a serial port using short text commands framed as ':' + code +
 * '#'. Connected opens the port with whatever SetupDialog last saved, waits the connect delay, and
 * can push position, travel, motor and backlash settings to the controller. The device queries and
 * commands all pass through Send, which requires the connected flag and holds a lock on the port
 * for each write and its reply. Move marks that a move has started, so the first IsMoving poll
 * that sees the motor stopped can add the settle delay. Position, MaxStep and StepSize parse the
 * controller's reply text as numbers.
 */
using ASCOM;
using ASCOM.Astrometry;
using ASCOM.Astrometry.AstroUtils;
using ASCOM.DeviceInterface;
using ASCOM.GeminiFocuserPro;
using ASCOM.GeminiFocuserPro.Properties;
using ASCOM.Utilities;
using ASCOM.Utilities.Exceptions;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Timers;

/// <summary>
/// The COM class ID and ProgId identify this driver to clients; changing either breaks existing
/// registrations.
/// </summary>
[Guid("2059d8af-a046-453c-aa9e-58b134bb4b34")]
[ClassInterface(ClassInterfaceType.None)]
[ProgId("ASCOM.GeminiFocuserPro.Focuser")]
[ServedClassName("ASCOM Gemini Focuser Pro")]
public class Focuser : IFocuserV2
{
	/// <summary>
	/// Becomes true only after the port has opened and the connect delay has passed.
	/// </summary>
	private bool connectedState;
	private static readonly string driverDescription = "ASCOM Gemini Focuser Pro";
	private readonly TraceLogger tl;
	private SerialPort serialPort;
	/// <summary>
	/// Raised by Move and cleared by the first IsMoving poll that finds the controller stopped.
	/// </summary>
	private bool moveInProgress;

	public Focuser()
	{
		tl = new TraceLogger("", "GeminiFocuserPro");
		tl.Enabled = true;
		tl.LogMessage("Focuser", "Driver created");
	}

	/// <summary>
	/// Shows the setup dialog; what it keeps in the settings is what Connected uses.
	/// </summary>
	public void SetupDialog()
	{
		using (SetupDialogForm form = new SetupDialogForm(tl))
		{
			form.ShowDialog();
		}
	}

	public bool Connected
	{
		get { return connectedState; }
		set
		{
			tl.LogMessage("Connected Set", value.ToString());
			if (value == connectedState)
				return;
			if (value)
			{
				Settings settings = Settings.Default;
				serialPort = new SerialPort(settings.MyComPort, settings.ComPortSpeed);
				// The setting is in seconds and ReadTimeout is in milliseconds, so a setting of 5
				// gives 5000.
				serialPort.ReadTimeout = settings.SerialPortReadTimeout * 1000;
				try
				{
					serialPort.Open();
				}
				catch (Exception ex)
				{
					// The port that failed to open is released and connectedState stays false, so
					// a later attempt builds a new port.
					serialPort.Dispose();
					throw new DriverException("Cannot open " + settings.MyComPort + ": " + ex.Message, ex);
				}
				// The delay is in seconds, so a setting of 3 blocks the caller for 3000 ms before
				// any command is sent.
				System.Threading.Thread.Sleep(settings.DelayOnConnect * 1000);
				// This must be set before the on-connect commands below, because Send refuses to
				// run while it is false.
				connectedState = true;
				if (settings.UpdateOnConnectMSPos)
				{
					Send(":31" + settings.FocuserPosition + "#", false);
					Send(":07" + settings.MaxStep + "#", false);
				}
				if (settings.UpdateMotorSpeedOnConnect)
				{
					Send(settings.Reversed ? ":141#" : ":140#", false);
					Send(settings.CoilPower ? ":121#" : ":120#", false);
				}
				if (settings.BacklashSendOnConnect)
				{
					Send(settings.BacklashEnabledOut ? ":751#" : ":750#", false);
					Send(":77" + settings.BacklashStepsIn + "#", false);
					Send(":79" + settings.BacklashStepsOut + "#", false);
				}
			}
			else
			{
				connectedState = false;
				// The flag is cleared before the port closes, so any later Send raises
				// NotConnectedException instead of touching a closed port.
				serialPort.Close();
				serialPort.Dispose();
			}
		}
	}

	public bool Link
	{
		get { return Connected; }
		set { Connected = value; }
	}

	/// <summary>
	/// Sends a framed command; with a reply, returns it without its first character and the '#'.
	/// </summary>
	private string Send(string command, bool reply)
	{
		if (!connectedState)
			throw new NotConnectedException("The focuser is not connected");
		// Locking on the port object keeps each write and its reply from interleaving with another
		// caller's command.
		lock (serialPort)
		{
			try
			{
				// Stale bytes are dropped so that ReadTo sees only this command's reply.
				serialPort.DiscardInBuffer();
				serialPort.Write(command);
				string answer = reply ? serialPort.ReadTo("#") : "";
				serialPort.DiscardInBuffer();
				tl.LogMessage("Send", command + " " + answer);
				// A reply read as "X1234" comes back as "1234". An empty answer, which is what
				// reply == false gives, stays empty.
				return answer.Length > 0 ? answer.Substring(1) : answer;
			}
			catch (Exception ex) when (ex is TimeoutException || ex is System.IO.IOException || ex is InvalidOperationException)
			{
				throw new DriverException("No answer from the controller to " + command, ex);
			}
		}
	}

	public void Move(int Position)
	{
		tl.LogMessage("Move", Position.ToString());
		// MaxStep is itself a query to the controller. With MaxStep 10000, a request for 12000
		// sends 10000 and a request for -5 sends 0.
		int target = Math.Max(0, Math.Min(Position, MaxStep));
		Send(":05" + target + "#", false);
		moveInProgress = true;
	}

	/// <summary>
	/// True while the controller moves; once a move has ended it waits DelayAfterMove
	/// milliseconds before it first answers false.
	/// </summary>
	public bool IsMoving
	{
		get
		{
			// Any reply other than "0" counts as moving.
			bool moving = Send(":01#", true) != "0";
			if (!moving && moveInProgress)
			{
				moveInProgress = false;
				System.Threading.Thread.Sleep(Settings.Default.DelayAfterMove);
			}
			return moving;
		}
	}

	public int Position
	{
		get { return int.Parse(Send(":00#", true)); }
	}

	public void Halt()
	{
		tl.LogMessage("Halt", "");
		Send(":27#", false);
	}

	public int MaxStep
	{
		get { return int.Parse(Send(":08#", true)); }
	}

	public int MaxIncrement
	{
		// The whole travel is reported as the largest single move.
		get { return MaxStep; }
	}

	public double StepSize
	{
		// Invariant culture lets a '.' decimal point parse the same way on every locale.
		get { return double.Parse(Send(":33#", true), System.Globalization.CultureInfo.InvariantCulture); }
	}

	public bool Absolute
	{
		get { return true; }
	}

	public bool TempCompAvailable
	{
		get { return false; }
	}

	public bool TempComp
	{
		get { return false; }
		set { throw new PropertyNotImplementedException("TempComp", true); }
	}

	public double Temperature
	{
		get { throw new PropertyNotImplementedException("Temperature", false); }
	}

	public string Name
	{
		get { return driverDescription; }
	}

	public string Description
	{
		get { return driverDescription; }
	}

	public string DriverInfo
	{
		get { return "Gemini Focuser Pro ASCOM driver, version " + DriverVersion; }
	}

	public string DriverVersion
	{
		get
		{
			Version version = typeof(Focuser).Assembly.GetName().Version;
			return version.Major + "." + version.Minor;
		}
	}

	public short InterfaceVersion
	{
		get { return 2; }
	}

	public System.Collections.ArrayList SupportedActions
	{
		get { return new System.Collections.ArrayList(); }
	}

	/// <summary>
	/// A raw command goes to the controller as it is; otherwise it is framed as ":" + command + "#".
	/// </summary>
	public void CommandBlind(string command, bool raw = false)
	{
		Send(raw ? command : ":" + command + "#", false);
	}

	public string CommandString(string command, bool raw = false)
	{
		return Send(raw ? command : ":" + command + "#", true);
	}

	public void Dispose()
	{
		// Disconnecting comes before tl is disposed, because the Connected setter logs through tl.
		if (connectedState)
			Connected = false;
		tl.Dispose();
	}
}
