// Stand-in for the phone (console): `dotnet run --project stubs/Device [data folder]`. Starts the backend stand-in on
// 127.0.0.1:5080 unless something already listens there, launches the app and reads commands from stdin (`help` lists them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using PririFen.Backend;

namespace PririFen.Device
{
    public static class Program
    {
        private const string Help = @"commands:
  screen                  print the screen
  tap ID [N]              tap the N-th visible view with that id (default 1), or without an id showing that text
  type ID TEXT            type TEXT in the EditText with that id (or the one inside it)
  done ID                 the keyboard's Done key in that text field
  check ID                check / uncheck a checkbox, radio button or switch
  back                    the back key
  refresh ID              pull the list down to refresh
  swipe ID N              swipe item N of the list away
  web URL                 the visible web page goes to URL
  push KEY=VALUE ...      a Firebase message (title=, body= make its notification)
  sms TEXT                an SMS arrives
  notification N          tap notification N of the shade
  wait SECONDS            let time pass
  contact NAME PHONE      pick this contact in the contact picker the app opened
  quit";

        public static int Main(string[] args)
        {
            IDisposable backend = null;
            if (!Listening("127.0.0.1", 5080))
            {
                backend = BackendServer.Start("http://127.0.0.1:5080");
                Console.WriteLine("backend started on http://127.0.0.1:5080");
            }
            try
            {
                var device = new DeviceDriver(args.Length > 0 ? args[0] : null);
                Console.WriteLine(device.Launch());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    if (line == "quit" || line == "exit")
                    {
                        break;
                    }
                    try
                    {
                        Console.WriteLine(Execute(device, line));
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("! " + exception.Message);
                    }
                }
                return 0;
            }
            finally
            {
                backend?.Dispose();
            }
        }

        private static string Execute(DeviceDriver device, string line)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "screen":
                    return device.Screen();
                case "tap":
                    // ID or TEXT (with spaces), then N when the last word is a number
                    return words.Length > 1 && int.TryParse(words[^1], out int n) ? device.Tap(string.Join(" ", words[..^1]), n) : device.Tap(rest);
                case "type":
                    return device.Type(Word(words, 0), rest.Substring(words[0].Length).Trim());
                case "done":
                    return device.Done(Word(words, 0));
                case "check":
                    return device.Check(Word(words, 0));
                case "back":
                    return device.Back();
                case "refresh":
                    return device.Refresh(Word(words, 0));
                case "swipe":
                    return device.Swipe(Word(words, 0), int.Parse(Word(words, 1)));
                case "web":
                    return device.Web(Word(words, 0));
                case "push":
                    return device.Push(Pairs(words));
                case "sms":
                    return device.Sms(rest);
                case "wait":
                    return device.Wait(TimeSpan.FromSeconds(double.Parse(Word(words, 0), System.Globalization.CultureInfo.InvariantCulture)));
                case "notification":
                    return device.Notification(int.Parse(Word(words, 0)));
                case "contact":
                    // the name, then the number from its first word that starts with a digit or '+'
                    int number = Array.FindIndex(words, w => char.IsDigit(w[0]) || w[0] == '+');
                    return device.Contact(string.Join(" ", words.Take(number)), number > 0 ? string.Join(" ", words.Skip(number)) : Word(words, 1));
                default:
                    return Help;
            }
        }

        // KEY=VALUE words; a word without '=' goes on the value before it (values with spaces)
        private static Dictionary<string, string> Pairs(string[] words)
        {
            var pairs = new Dictionary<string, string>();
            string last = null;
            foreach (var word in words)
            {
                int equals = word.IndexOf('=');
                if (equals > 0)
                {
                    last = word.Substring(0, equals);
                    pairs[last] = word.Substring(equals + 1);
                }
                else if (last != null)
                {
                    pairs[last] += " " + word;
                }
            }
            return pairs;
        }

        private static string Word(string[] words, int index)
            => index < words.Length ? words[index] : throw new ArgumentException("missing argument " + (index + 1));

        private static bool Listening(string host, int port)
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync(host, port).Wait(500) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
