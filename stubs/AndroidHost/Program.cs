// The phone program's start: reads its options, starts the app as Android would, then reads one command a line
// from standard input and prints the screen after each. README.md lists the options and commands.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidHost
{
    /// <summary>
    /// Device options reach SetDevice, as their name without dashes plus value, before Start;
    /// --reset wipes the data folder first; a failing command prints a line beginning "!" and the
    /// loop continues; unknown options return 2.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GardaRiaPhone");
            string assetsDir = null;
            var deviceSettings = new List<string>();
            var reset = false;

            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data-dir": dataDir = args[++i]; break;
                    case "--assets": assetsDir = args[++i]; break;
                    case "--reset": reset = true; break;
                    case "--facebook-token":
                    case "--deny":
                    case "--without-app":
                    case "--sdk":
                        deviceSettings.Add(args[i].Substring(2) + " " + args[++i]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: AndroidHost [--data-dir DIR] [--reset] [--assets DIR] [--facebook-token T] [--deny PERMISSION] [--without-app PACKAGE] [--sdk N]");
                        return 2;
                }
            }

            if (reset && Directory.Exists(dataDir))
            {
                Directory.Delete(dataDir, true);
            }

            var screen = Console.Out;

            using (var host = new PhoneHost(dataDir, assetsDir))
            {
                deviceSettings.ForEach(host.SetDevice);
                screen.Write(host.Start());

                string line;

                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        screen.Write(host.Execute(line));
                    }
                    catch (HostException ex)
                    {
                        screen.WriteLine("! " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        screen.WriteLine("! the app failed: " + (ex.InnerException ?? ex));
                    }
                }
            }

            return 0;
        }
    }
}
