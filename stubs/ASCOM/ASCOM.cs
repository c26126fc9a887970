// Stand-in for the parts of the ASCOM Platform that the Gemini Focuser Pro driver uses. The
// Platform is the host that astronomy programs load drivers through; no package of it is served
// here. It holds the focuser interface the driver implements, the trace logger, the exceptions the
// driver throws, and one type in each namespace the driver imports.
using System;
using System.Collections;
using System.IO;

namespace ASCOM
{
    /// <summary>The base of the errors a driver reports.</summary>
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message) { }
        public DriverException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A member that needs the link to the device was called while it is down.</summary>
    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message) { }
    }

    /// <summary>The device has no such property.</summary>
    public class PropertyNotImplementedException : DriverException
    {
        public PropertyNotImplementedException(string property, bool accessorSet)
            : base("Property " + property + (accessorSet ? " write" : " read") + " is not implemented in this driver.")
        {
            Property = property;
            AccessorSet = accessorSet;
        }

        public string Property { get; private set; }
        public bool AccessorSet { get; private set; }
    }
}

namespace ASCOM.DeviceInterface
{
    /// <summary>The focuser interface, version 2, as the driver implements it.</summary>
    public interface IFocuserV2 : IDisposable
    {
        bool Connected { get; set; }
        bool Link { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        void SetupDialog();
        void CommandBlind(string command, bool raw = false);
        string CommandString(string command, bool raw = false);
        bool Absolute { get; }
        bool IsMoving { get; }
        int MaxIncrement { get; }
        int MaxStep { get; }
        int Position { get; }
        double StepSize { get; }
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }
        double Temperature { get; }
        void Halt();
        void Move(int position);
    }
}

namespace ASCOM.Utilities
{
    /// <summary>
    /// Writes time-stamped lines to a log file while Enabled. With no file name the file is made
    /// in the temp folder's ASCOM/Logs, named after the log type and the time it was opened.
    /// </summary>
    public class TraceLogger : IDisposable
    {
        private readonly string logFileName;
        private readonly string logFileType;
        private StreamWriter writer;

        public TraceLogger(string logFileName, string logFileType)
        {
            this.logFileName = logFileName;
            this.logFileType = logFileType;
        }

        public bool Enabled { get; set; }

        public string LogFileName
        {
            get { return writer == null ? logFileName : ((FileStream)writer.BaseStream).Name; }
        }

        public void LogMessage(string identifier, string message)
        {
            if (!Enabled)
                return;
            lock (this)
            {
                if (writer == null)
                {
                    string path = logFileName;
                    if (string.IsNullOrEmpty(path))
                    {
                        string folder = Path.Combine(Path.GetTempPath(), "ASCOM", "Logs");
                        Directory.CreateDirectory(folder);
                        path = Path.Combine(folder, logFileType + "." + DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + ".txt");
                    }
                    writer = new StreamWriter(path, true) { AutoFlush = true };
                }
                writer.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + identifier.PadRight(25) + " " + message);
            }
        }

        public void Dispose()
        {
            if (writer != null)
                writer.Dispose();
            writer = null;
        }
    }
}

namespace ASCOM.Utilities.Exceptions
{
    /// <summary>An error inside one of the Platform's helpers.</summary>
    public class HelperException : Exception
    {
        public HelperException(string message) : base(message) { }
    }
}

namespace ASCOM.Astrometry
{
    /// <summary>How precisely astrometric results are computed.</summary>
    public enum Accuracy
    {
        Full = 0,
        Reduced = 1,
    }
}

namespace ASCOM.Astrometry.AstroUtils
{
    /// <summary>The Platform's astronomy helpers; the driver calls none of them.</summary>
    public class AstroUtils
    {
    }
}
