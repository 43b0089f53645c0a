// Stand-in for the phone (not a real one): makes the data and sdcard folders and the simulated Bluetooth
// peripherals, starts the app's MainLauncher activity on the Android stand-in, then reads commands from stdin:
//   screen | tap NAME | wheel NAME INDEX | back | wait MS | until TEXT [MS] | device off NAME | device on NAME | quit
// Options: --data DIR  --sdcard DIR  --device NAME=MAC (repeatable)  --grant  --gps-off  --bt-off  --sdk N  --demo
// The screen goes to stdout; the app's own console output and Log go to stderr (as to logcat on a phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Sim;
using MelsaZo.Device;

namespace MelsaZo.Host
{
    public static class Program
    {
        private static TextWriter sScreen;
        private static bool sFailed;

        public static int Main(string[] args)
        {
            string home = Path.Combine(Path.GetTempPath(), "melsazo-phone");
            string data = Path.Combine(home, "data");
            string sdcard = Path.Combine(home, "sdcard");
            var devices = new List<string>();
            bool grant = false, gpsOn = true, btOn = true;
            int sdk = 28;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--sdcard": sdcard = args[++i]; break;
                    case "--device": devices.Add(args[++i]); break;
                    case "--grant": grant = true; break;
                    case "--gps-off": gpsOn = false; break;
                    case "--bt-off": btOn = false; break;
                    case "--sdk": sdk = int.Parse(args[++i]); break;
                    case "--demo": MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.APP_RUNNING_MODE = MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.RunningMode.Demo; break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }

            sScreen = Console.Out;
            Console.SetOut(Console.Error);

            Assembly app = Assembly.Load("MonoAndroid_MelsaZo");
            Type resource = app.GetType("MonoAndroid_MelsaZo.Resource");
            Type mainActivity = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            string dir = AppContext.BaseDirectory;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // With --grant, every uses-permission in the built AndroidManifest.xml counts as
            // granted from the start. On current Android versions, dangerous permissions are
            // granted only when the user accepts them at run time.
            IEnumerable<string> granted = grant
                ? XDocument.Load(Path.Combine(dir, "AndroidManifest.xml")).Root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name"))
                : new string[0];
            Phone.Configure(resource, Path.Combine(dir, "Resources"), Path.Combine(dir, "Assets"), data, sdcard, granted, gpsOn, sdk);

            SimRadio.AdapterEnabled = btOn;
            foreach (string device in devices.Count > 0 ? devices : new List<string> { "ASTronic_01=00:11:22:33:44:01" })
            {
                string[] nameMac = device.Split('=');
                SimRadio.Add(new MelsaZoController(nameMac[0], nameMac[1], data));
            }

            Phone.Exited += how =>
            {
                sScreen.WriteLine("app exited: " + how);
                Environment.Exit(sFailed || how.StartsWith("crash") ? 1 : 0);
            };
            Phone.Start(mainActivity);

            string line;
            while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                {
                    sScreen.WriteLine("> " + line.Trim());
                    string error = Command(line.Trim());
                    if (error != null)
                    {
                        sScreen.WriteLine("error: " + error);
                        sFailed = true;
                    }
                }
            }
            return sFailed ? 1 : 0;
        }

        /// <summary>Runs one command; returns null, or what went wrong.</summary>
        private static string Command(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "screen":
                    sScreen.Write(Phone.Screen(true));
                    return null;
                case "tap":
                    return Phone.Tap(rest);
                case "wheel":
                    return Phone.Wheel(words[1], int.Parse(words[2]));
                case "back":
                    Phone.Back();
                    return null;
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    return null;
                case "until":
                    return Until(rest);
                case "device":
                    SimPeripheral peripheral = SimRadio.Peripherals.FirstOrDefault(p => p.Name == words[2]);
                    if (peripheral == null)
                    {
                        return "no device " + words[2];
                    }
                    if (words[1] == "off")
                    {
                        peripheral.TakeAway();
                    }
                    else
                    {
                        peripheral.BringBack();
                    }
                    return null;
                default:
                    return "unknown command " + words[0];
            }
        }

        /// <summary>until TEXT [MS]: waits (10 s unless given) until the screen shows TEXT, then prints the screen.</summary>
        private static string Until(string rest)
        {
            int space = rest.LastIndexOf(' ');
            int ms = 10000;
            string text = rest;
            if (space > 0 && int.TryParse(rest.Substring(space + 1), out int given))
            {
                ms = given;
                text = rest.Substring(0, space);
            }
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!Phone.Screen(false).Contains(text))
            {
                if (DateTime.UtcNow > end)
                {
                    sScreen.Write(Phone.Screen(true));
                    return "\"" + text + "\" not on the screen after " + ms + " ms";
                }
                Thread.Sleep(100);
            }
            sScreen.Write(Phone.Screen(true));
            return null;
        }
    }
}
