// The player: does Unity's part for the app. Loads the first scene, runs the frame loop and takes typed commands
// (see Commands) as a phone's touches and native callbacks. `--lesson` starts at the Starter scene, as the lesson app.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Register();
            SceneManager.LoadScene(args.Contains("--lesson") ? "Starter" : "Logo");
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = System.Console.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            // Frames run while no command is waiting, as the phone keeps running between touches.
            while (!lines.IsCompleted && !EngineHost.QuitRequested)
            {
                if (!lines.TryTake(out var line)) { EngineHost.Frame(); continue; }
                if (System.Console.IsInputRedirected) System.Console.WriteLine("> " + line);
                if (!Commands.Run(line)) break;
            }
        }
    }
}
