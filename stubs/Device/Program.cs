// Stand-in for the phone: the device console. Starts the app on the Android stand-in, prints the
// screen, then acts on one command per line from standard input until EOF or quit.
using System;
using System.IO;
using System.Linq;

namespace Device
{
    /// <summary>
    /// dotnet run --project stubs/Device [-- --data DIR]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataDir = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? "device-data";
            var session = new DeviceSession(dataDir);
            Console.WriteLine(session.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                    Console.WriteLine(session.Run(line));
                }
            }
        }
    }
}
