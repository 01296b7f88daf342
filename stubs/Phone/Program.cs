// The phone stand-in's start: what a head project does (platform init, services, new App(),
// start), then the screen and the finger as typed commands on standard input, one a line.
using System;
using System.Linq;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public static void Main()
        {
            using (var screen = new Screen())
            {
                Console.WriteLine("phone started; commands: screen, tap, type, enter, swipe, select, answer, wait, sleep, resume");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    try
                    {
                        run(screen, line);
                    }
                    catch (ArgumentException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// TEXT may hold spaces; the last word is the value where a command takes one (type: see
        /// below).
        /// </summary>
        static void run(Screen screen, string line)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string target = rest, value = "";
            int last = rest.LastIndexOf(' ');
            if (last > 0)
            {
                target = rest.Substring(0, last).Trim();
                value = rest.Substring(last + 1);
            }
            switch (command)
            {
                case "screen":
                    Console.WriteLine("== " + screen.CurrentPage?.GetType().Name);
                    foreach (var l in screen.Lines())
                        Console.WriteLine(l);
                    break;
                case "tap": screen.Tap(rest); break;
                case "type":
                    // The value may hold spaces too: the target is the shortest start of the rest
                    // that names something on screen.
                    var items = screen.Items();
                    for (int at = rest.IndexOf(' '); at > 0; at = rest.IndexOf(' ', at + 1))
                    {
                        string name = rest.Substring(0, at);
                        if (int.TryParse(name, out _) || items.Any(i => i.Names(name)))
                        {
                            target = name;
                            value = rest.Substring(at + 1);
                            break;
                        }
                    }
                    screen.Type(target, value);
                    break;
                case "enter": screen.Enter(rest); break;
                case "swipe": screen.Swipe(target, value); break;
                case "select": screen.Select(target, int.Parse(value)); break;
                case "answer": screen.Answer(rest); break;
                case "wait":
                    if (int.TryParse(rest, out int ms))
                        Thread.Sleep(ms);
                    else
                        Console.WriteLine(screen.Wait(rest) ?? "timeout");
                    break;
                case "sleep": screen.Sleep(); break;
                case "resume": screen.Resume(); break;
                default: Console.WriteLine("unknown command: " + command); break;
            }
        }
    }
}
