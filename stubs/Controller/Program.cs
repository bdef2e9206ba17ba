// Stand-in for the controllers: a device is not rebuilt here. This small console program sits on
// the controller's end of the serial line (a pseudo-terminal, see stubs/serial) and answers the
// requests that the program's jobs send, one protocol class per controller family. It keeps its
// own state (clock, IDs, settings, a few log records made up from that state), builds each reply
// from the request and that state with the checksum computed, and remembers what a write set.
//
// Usage: mono Controller.exe <family> <controller end of the line> [switches]
using System;
using System.Collections.Generic;

namespace Controller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Controller.exe <family> <controller end of the line> [switches]");
                return 2;
            }
            List<string> switches = new List<string>(args);
            switches.RemoveRange(0, 2);

            Family family = Create(args[0], switches);
            if (family == null)
            {
                Console.Error.WriteLine("Unknown family: " + args[0]);
                return 2;
            }
            using (Line line = new Line(args[1]))
            {
                Console.WriteLine("ready");
                family.Run(line);
            }
            return 0;
        }

        /// <summary>
        /// The family's stand-in, started with the given switches.
        /// </summary>
        private static Family Create(string name, List<string> switches)
        {
            switch (name)
            {
                case "ddmmcciiia": return new Iiia();
                case "syteto": return new Mlx(switches);
                case "ddupa": return new Upa();
                case "torromex": return new Upad(switches.Contains("--upd"), switches.Contains("--no-trips"));
                case "ddselveza": return new RCCU5(switches);
                case "dddorritor": return new DECOS(switches);
                case "ddmpxxxx": return new MPXXXX(switches);
                case "belletro": return new MP4000(switches);
                case "solvabex": return new SGPlus(switches);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// One controller family's stand-in.
    /// </summary>
    internal abstract class Family
    {
        /// <summary>
        /// Answers requests on the line until the program is stopped.
        /// </summary>
        public abstract void Run(Line line);
    }
}
