using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DalriVex.FlatArmy;
using UnityEngine;

namespace FlatArmy.Host
{
    // Does the engine's part: creates the first scene's Main object, runs frames, and turns each line
    // typed on standard input into a UI button press: Main.Send(name, null, args...).
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Application.persistentDataPath = args[0];

            var lines = new ConcurrentQueue<string>();
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Enqueue(line);
                lines.Enqueue("quit");
            }) { IsBackground = true };
            input.Start();

            // Each scene the game loads has its main camera with the audio listener.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
            new GameObject("Main").AddComponent<DalriVex.FlatArmy.Main>();
            const float frame = 1f / 60f;
            while (true)
            {
                string line;
                while (lines.TryDequeue(out line))
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;
                    if (words[0] == "quit")
                        return;
                    object[] arguments = words.Skip(1).Select(w => { int i; return int.TryParse(w, out i) ? (object)i : w; }).ToArray();
                    try
                    {
                        DalriVex.FlatArmy.Main.Send(words[0], null, arguments);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                EngineLoop.RunFrame(frame);
                Thread.Sleep((int)(frame * 1000));
            }
        }
    }
}
