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

            // Each scene the game loads has its main camera with the audio listener; scene 1 has the registration window.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
                if (scene.buildIndex == 1)
                    RegisterWindowScene();
            };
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
                    // "field text..." types the text into the shown input field of that name.
                    var field = UnityEngine.Object.FindObjectsOfType<InputFieldControl>().FirstOrDefault(f => f.dataName == words[0]);
                    if (field != null)
                    {
                        field.InputFieldConponent.text = line.Trim().Substring(words[0].Length).Trim();
                        continue;
                    }
                    object[] arguments = words.Skip(1).Select(w => { int i; return int.TryParse(w, out i) ? (object)i : w; }).ToArray();
                    try
                    {
                        // "name N" with N-th shown button of that name (a message box's row) is a click on that button.
                        var button = arguments.Length == 1 && arguments[0] is int ? UnityEngine.Object.FindObjectsOfType<ButtonControl>()
                            .Where(b => b.dataName == words[0] && b.isActiveAndEnabled).ElementAtOrDefault((int)arguments[0]) : null;
                        DalriVex.FlatArmy.Main.Send(words[0], button, button != null ? new object[0] : arguments);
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

        // The registration scene's window: the nickname field and the register button.
        public static RegisterWindow RegisterWindowScene()
        {
            var window = new GameObject("register_window").AddComponent<RegisterWindow>();
            window.progressBar = new GameObject("progress").AddComponent<UnityEngine.UI.Image>();
            window.nickname = new GameObject("nickname").AddComponent<UnityEngine.UI.InputField>().gameObject.AddComponent<InputFieldControl>();
            window.nickname.dataName = "nick_name_to_register";
            window.registerButton = new GameObject("register").AddComponent<ButtonControl>();
            window.registerButton.dataName = "register";
            return window;
        }
    }
}
