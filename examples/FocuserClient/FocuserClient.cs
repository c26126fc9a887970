// Does the host's part for the ASCOM driver, as an astronomy program would: creates the focuser
// by its ProgId, optionally shows its setup dialog, connects, moves, halts a second move and
// disconnects.
//
// Usage: mono FocuserClient.exe [--setup] POSITION
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ASCOM.DeviceInterface;

public static class FocuserClient
{
    /// <summary>Finds the installed driver class registered under the ProgId and creates it.</summary>
    static IFocuserV2 Create(string progId)
    {
        Type type = Assembly.Load("ASCOM.GeminiFocuserPro").GetTypes()
            .First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == progId));
        return (IFocuserV2)Activator.CreateInstance(type);
    }

    static void WaitForStop(IFocuserV2 focuser)
    {
        while (focuser.IsMoving)
            Thread.Sleep(100);
    }

    [STAThread]
    public static int Main(string[] args)
    {
        int position;
        if (args.Length == 0 || !int.TryParse(args[args.Length - 1], out position))
        {
            Console.Error.WriteLine("usage: FocuserClient.exe [--setup] POSITION");
            return 2;
        }
        using (IFocuserV2 focuser = Create("ASCOM.GeminiFocuserPro.Focuser"))
        {
            Console.WriteLine(focuser.Description + ": " + focuser.DriverInfo);
            if (args.Contains("--setup"))
                focuser.SetupDialog();
            focuser.Connected = true;
            Console.WriteLine("Connected, at " + focuser.Position + " of " + focuser.MaxStep);

            focuser.Move(position);
            WaitForStop(focuser);
            Console.WriteLine("Moved to " + focuser.Position);

            focuser.Move(position > focuser.MaxStep / 2 ? 0 : focuser.MaxStep);
            Thread.Sleep(300);
            focuser.Halt();
            WaitForStop(focuser);
            Console.WriteLine("Halted at " + focuser.Position);

            focuser.Connected = false;
            Console.WriteLine("Disconnected");
        }
        return 0;
    }
}
