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
	private bool connectedState;
}
