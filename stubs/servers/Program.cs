// Stand-in servers' command line: starts the file and read servers and/or the phone relay.
using System;
using System.Threading;

namespace StubServers
{
    // mono StubServers.exe [--files <appDir>] [--host <ip>] [--ports <file>,<read>] [--relay [<ip>:]<port>]
    // Without --files/--ports/--host and --relay, the file and read servers start for the current directory.
    // Relay: phone messages are read from stdin as "<phoneId> <json>" lines; each table message is printed on stdout.
    public static class Program
    {
        private const string Usage = "usage: StubServers.exe [--files <appDir>] [--host <ip>] [--ports <file>,<read>] [--relay [<ip>:]<port>]";

        public static int Main(string[] args)
        {
            string appDir = null, host = "127.0.0.1", relay = null;
            int filePort = 3391, readPort = 3393;
            bool files = false;
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            for (int i = 0; i < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--files": appDir = v; files = true; break;
                    case "--host": host = v; files = true; break;
                    case "--ports":
                        string[] p = v.Split(',');
                        filePort = int.Parse(p[0]);
                        readPort = int.Parse(p[1]);
                        files = true;
                        break;
                    case "--relay": relay = v; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            if (files || relay == null)
            {
                new FileServer(appDir, filePort, host).Start();
                new ReadServer(appDir, readPort, host).Start();
                Console.Error.WriteLine("file server http://" + host + ":" + filePort + "/fileServer/, read server http://" + host + ":" + readPort + "/");
            }
            if (relay == null)
            {
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }
            int colon = relay.LastIndexOf(':');
            var phoneRelay = new PhoneRelay(int.Parse(relay.Substring(colon + 1)), colon > 0 ? relay.Substring(0, colon) : "127.0.0.1");
            phoneRelay.MessageReceived += msg => { lock (Console.Out) Console.WriteLine(msg); };
            phoneRelay.Start();
            Console.Error.WriteLine("phone relay on port " + phoneRelay.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                int space = line.IndexOf(' ');
                int phoneId;
                if (space < 0 || !int.TryParse(line.Substring(0, space), out phoneId))
                {
                    if (line.Length > 0) Console.Error.WriteLine("expected: <phoneId> <json>");
                    continue;
                }
                if (phoneRelay.Send(phoneId, line.Substring(space + 1).Trim()) == 0)
                    Console.Error.WriteLine("no table connected");
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
