// Stands in for Unity's player: loads the first scene, runs frames, shows the screen and takes a person's commands.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && !File.Exists(args[0]))
            {
                Console.WriteLine("error: no script file " + args[0]);
                return;
            }
            Scenes.Install();
            SceneManager.LoadScene("Login");
            for (int i = 0; i < 5; i++) StandIn.Frame();
            Console.Write(Commands.Show());
            bool script = args.Length > 0, typed = !script && !Console.IsInputRedirected;
            using var input = script ? new StreamReader(args[0]) : Console.In;
            while (true)
            {
                if (typed) Console.Write("> ");
                string line = input.ReadLine();
                if (line == null) break;
                if (!typed && line.Trim() != "" && !line.TrimStart().StartsWith("#")) Console.WriteLine("> " + line.Trim());
                if (!Commands.Execute(line, Console.Out)) break;
            }
        }
    }
}
