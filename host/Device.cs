// The device's and the operating system's part of the host: a finger's tap on the screen, the back key, a desktop's mouse and keys, the application paused
// and resumed, a push notification handed to the game as the push service would, and the scenes' account selector
// window that shows the two saves it was handed and sends the one its button picks.
using System;
using System.Globalization;
using System.Threading;
using DalriVex.Center;
using DalriVex.FlatArmy;
using UnityEngine;

namespace FlatArmy.Host
{
    public static class Device
    {
        // A typed line the device or the OS plays; false for any other line.
        public static bool Type(string[] words)
        {
            // "touch X Y": a finger taps the screen at x y (pixels from the bottom left).
            if (words[0] == "touch" && words.Length == 3)
            {
                var position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                Input.touches = new[] { new Touch { position = position, phase = TouchPhase.Began } };
                Finger.Lift();
                return true;
            }
            // "back_key": the phone's back key (the engine's "Cancel" button), down for one frame as a tap is.
            if (words[0] == "back_key" && words.Length == 1)
            {
                Input.SetButtonDown("Cancel", true);
                Finger.Lift();
                return true;
            }
            // A desktop's pointer, mouse buttons, keys and axes, each held until typed again: "mouse X Y" (pixels from the bottom
            // left), "mouse_button 0 1" down and "mouse_button 0 0" up, "key C 1" and "key C 0", "axis Horizontal 1" and "axis Horizontal 0".
            if (words[0] == "mouse" && words.Length == 3)
            {
                Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                return true;
            }
            if (words[0] == "mouse_button" && words.Length == 3)
            {
                Input.SetMouseButton(int.Parse(words[1]), int.Parse(words[2]) != 0);
                return true;
            }
            if (words[0] == "key" && words.Length == 3)
            {
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), int.Parse(words[2]) != 0);
                return true;
            }
            if (words[0] == "axis" && words.Length == 3)
            {
                Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                return true;
            }
            // "pause N": the OS pauses the application and resumes it N seconds later; no frame runs meanwhile.
            if (words[0] == "pause" && words.Length == 2)
            {
                // Read first: a line that is no number, a negative one or one past the longest sleep does nothing.
                int milliseconds = checked((int)(uint.Parse(words[1]) * 1000));
                Pause(true);
                Thread.Sleep(milliseconds);
                Pause(false);
                return true;
            }
            // "push key value...": a push notification with that data (numbers as int, or float with a '.').
            if (words[0] == "push" && words.Length > 2)
            {
                var push = new OSNotification();
                for (int i = 1; i + 1 < words.Length; i += 2)
                {
                    int n;
                    float f;
                    push.payload.additionalData[words[i]] = int.TryParse(words[i + 1], out n) ? n
                        : float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : words[i + 1];
                }
                SGNotification.Receive(push);
                return true;
            }
            return false;
        }

        // The engine's OnApplicationPause message, to every behaviour of the shown objects that has it.
        static void Pause(bool paused)
        {
            Debug.Log("[Device] application " + (paused ? "paused" : "resumed"));
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
        }

        // The scene's account selector window (the registration scene's, for LoginState, and the hangar's, for HangarState);
        // on a desktop (FLATARMY_DESKTOP=1), the combat scene's keyboard and mouse.
        public static void Scene(int buildIndex)
        {
            if (buildIndex == 1 || buildIndex == 2)
                new GameObject("account_selector_window").AddComponent<AccountSelectorWindow>();
            if (buildIndex == 3 && Environment.GetEnvironmentVariable("FLATARMY_DESKTOP") == "1")
                new GameObject("desktop").AddComponent<Desktop>();
        }
    }

    // A desktop's keyboard and mouse: the game's MouseInput starts once the player's soul, that it aims from, is in the scene.
    public class Desktop : MonoBehaviour
    {
        private void Update()
        {
            if (Soul.Instance == null)
                return;
            MouseInput.Init();
            Destroy(this);
        }
    }

    // A finger's tap as the engine reports it: began in the frame it touches, ended the next, then gone; the back key it presses is up after its frame.
    public class Finger : MonoBehaviour
    {
        // The finger, made once, that lifts after each frame.
        public static void Lift()
        {
            if (UnityEngine.Object.FindObjectsOfType<Finger>().Length == 0)
                UnityEngine.Object.DontDestroyOnLoad(new GameObject("finger").AddComponent<Finger>());
        }

        private void LateUpdate()
        {
            Input.SetButtonDown("Cancel", false);
            if (Input.touches.Length > 0 && Input.touches[0].phase == TouchPhase.Began)
                Input.touches = new[] { new Touch { position = Input.touches[0].position, phase = TouchPhase.Ended } };
            else
                Input.touches = new Touch[0];
        }
    }

    // Shows the local and the server save it is handed ("show_account_selector_window": local, server, title, and the
    // two buttons' texts); its two buttons, "select_account_btn 0" and "select_account_btn 1", shown only then, send that save.
    public class AccountSelectorWindow : BaseBindableBehaviour
    {
        private readonly CharacterData[] saves = new CharacterData[2];

        private void Awake()
        {
            BindEvent("show_account_selector_window", Show);
            for (int i = 0; i < 2; i++)
            {
                int index = i;
                var button = new GameObject("select_account_btn").AddComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(transform, false);
                button.gameObject.SetActive(false);
                button.onClick.AddListener(() =>
                {
                    foreach (Transform child in transform)
                        child.gameObject.SetActive(false);
                    Main.Send("select_account_btn", this, saves[index]);
                });
            }
        }

        private void Show(DalriVex.FSM.ZEventArgs e)
        {
            Debug.Log("[account_selector_window] " + e.Args[2]);
            for (int i = 0; i < 2; i++)
            {
                var save = saves[i] = (CharacterData)e.Args[i];
                Debug.LogFormat("[account_selector_window] select_account_btn {0}: {1}: {2}, level {3}, {4} gold, device {5}",
                    i, e.Args[3 + i], save.Nickname, save.Level, save.GetCurrency(CurrencyEnum.Gold), save.DeviceName);
                transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }
}
