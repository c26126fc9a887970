// Stand-in for the Gemini Focuser Pro controller, a device these machines lack. It reads the
// commands of ../shared/PROTOCOL.md on stdin and writes the replies on stdout; socat joins it to a
// pseudo-terminal (see ../controller.sh). A reply is one character, the value and '#', written after
// the delay a 9600-baud line would take. Moves step the position toward the target over time.
//
// Usage: mono FocuserController.exe [--log FILE] [--rate STEPS_PER_SECOND]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace FocuserController
{
    public class Controller
    {
        public long Position = 5000;
        public long Target = 5000;
        public bool Moving;
        public bool Jogging;
        public int JogDirection = 1;
        public double Rate = 1000;
        public string Firmware = "291";
        // Every value a query reads or a set command writes, keyed by its query code.
        public Dictionary<string, string> Values = NewValues();
        Dictionary<string, string> saved = NewValues();
        long savedPosition = 5000;
        double stepCarry;

        static Dictionary<string, string> NewValues()
        {
            return new Dictionary<string, string>
            {
                ["08"] = "10000", ["11"] = "0", ["13"] = "0", ["21"] = "9", ["26"] = "20", ["29"] = "1",
                ["32"] = "0", ["33"] = "0", ["34"] = "2", ["37"] = "1", ["62"] = "1", ["74"] = "0",
                ["76"] = "0", ["celsius"] = "1", ["tempcomp"] = "0", ["instep"] = "0", ["outstep"] = "0",
            };
        }

        // The query code that reads what each set command writes.
        static readonly Dictionary<string, string> SetToQuery = new Dictionary<string, string>
        {
            ["07"] = "08", ["12"] = "11", ["14"] = "13", ["18"] = "32", ["19"] = "33", ["20"] = "21",
            ["22"] = "26", ["23"] = "tempcomp", ["30"] = "29", ["35"] = "34", ["61"] = "62",
            ["75"] = "76", ["77"] = "instep", ["79"] = "outstep",
        };

        /// <summary>Carries out one command (':' and '#' stripped); returns the value of a query, or null.</summary>
        public string Execute(string command)
        {
            if (command.Length < 2)
                return null;
            string code = command.Substring(0, 2), arg = command.Substring(2);
            lock (this)
            {
                switch (code)
                {
                    case "00": return Position.ToString();
                    case "01": return Moving ? "1" : "0";
                    case "03": return Firmware;
                    case "05":
                        long target;
                        if (long.TryParse(arg, out target))
                        {
                            Target = Math.Max(0, Math.Min(target, long.Parse(Values["08"])));
                            Moving = Target != Position;
                            Jogging = false;
                        }
                        return null;
                    case "16": Values["celsius"] = "1"; return null;
                    case "17": Values["celsius"] = "0"; return null;
                    case "27": Moving = false; Jogging = false; Target = Position; return null;
                    case "31":
                        long position;
                        if (long.TryParse(arg, out position))
                            Position = Target = position;
                        return null;
                    case "40":
                        Values = new Dictionary<string, string>(saved);
                        Position = Target = savedPosition;
                        Moving = Jogging = false;
                        return null;
                    case "48": saved = new Dictionary<string, string>(Values); savedPosition = Position; return null;
                    case "65":
                        Jogging = arg == "1";
                        Moving = Jogging;
                        Target = Jogging ? (JogDirection > 0 ? long.Parse(Values["08"]) : 0) : Position;
                        return null;
                    case "67": JogDirection = arg == "0" ? -1 : 1; return null;
                }
                string query;
                if (SetToQuery.TryGetValue(code, out query))
                {
                    Values[query] = arg;
                    return null;
                }
                string value;
                return Values.TryGetValue(code, out value) ? value : null;
            }
        }

        /// <summary>Moves the position toward the target for the time that has passed.</summary>
        public void Step(double seconds)
        {
            lock (this)
            {
                if (!Moving)
                {
                    stepCarry = 0;
                    return;
                }
                stepCarry += Rate * seconds;
                long steps = (long)stepCarry;
                stepCarry -= steps;
                long distance = Math.Abs(Target - Position);
                Position += Math.Sign(Target - Position) * Math.Min(steps, distance);
                if (Position == Target)
                    Moving = Jogging = false;
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Controller controller = new Controller();
            string log = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--log")
                    log = args[i + 1];
                else if (args[i] == "--rate")
                    controller.Rate = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            }
            Thread mover = new Thread(() =>
            {
                DateTime last = DateTime.UtcNow;
                while (true)
                {
                    Thread.Sleep(10);
                    DateTime now = DateTime.UtcNow;
                    controller.Step((now - last).TotalSeconds);
                    last = now;
                }
            });
            mover.IsBackground = true;
            mover.Start();

            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            StringBuilder command = null;
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                char c = (char)b;
                if (c == ':')
                    command = new StringBuilder();
                else if (c == '#' && command != null)
                {
                    string text = command.ToString();
                    command = null;
                    if (log != null)
                        File.AppendAllText(log, ":" + text + "#" + Environment.NewLine);
                    string value = controller.Execute(text);
                    if (value == null)
                        continue;
                    byte[] reply = Encoding.ASCII.GetBytes("R" + value + "#");
                    // About a millisecond a character at 9600 baud, for the command and the reply.
                    Thread.Sleep(5 + text.Length + reply.Length);
                    output.Write(reply, 0, reply.Length);
                    output.Flush();
                }
                else if (command != null)
                    command.Append(c);
            }
        }
    }
}
