// Stands in for the vendor's back end: the console start (port from --port or STANDIN_PORT, default 8080).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PORT"), out int p) ? p : 8080;
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else data = args[i];
            }
            // the process works on a copy, so each start begins from the seed data
            string work = Path.Combine(Path.GetTempPath(), "server-stand-in-" + Environment.ProcessId);
            Copy(data, work);
            var server = BackEnd.Start(work, port);
            Console.WriteLine("server stand-in on " + server.Origin);
            var stop = new ManualResetEvent(false);
            // Ctrl+C or a kill (SIGTERM) stops it; standard input is not read, so it also runs in the background
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            using var intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            stop.WaitOne();
            server.Stop();
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        /// <summary>Copies a folder tree (the seed data) to a fresh folder.</summary>
        public static void Copy(string from, string to)
        {
            if (Directory.Exists(to)) Directory.Delete(to, true);
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, dir)));
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(to, Path.GetRelativePath(from, file)));
        }
    }
}
