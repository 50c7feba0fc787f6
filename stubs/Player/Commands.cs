// Stand-in for the Unity player: the commands that play a person's part (clicks, taps, drags, waiting) and look at the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using NGUI.StandIn;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    public sealed partial class Session
    {
        /// <summary>Frames run after a click, a tap or a drag, so that its effects happen.</summary>
        public const int FramesAfterInput = 5;

        /// <summary>Mouse moves (one per frame) of a drag.</summary>
        public const int DragSteps = 10;

        public const string Usage =
@"Commands (one a line; blank lines and lines starting with # are skipped):
  click PATH        a click on the UI object at PATH, as NGUI delivers it; then 5 frames run
  tap PATH          a press and release of the mouse at PATH's screen point (a world object through the world
                    camera, a UI object through its UI camera); the game's own raycast finds what is there
  drag PATH PATH    press at the first object's screen point, move to the second's over 10 frames, release
  hold PATH SECONDS a press at PATH's screen point held for that much game time (a long press), then a release
  scroll PATH N     the mouse wheel turned by N (negative: towards the player) over PATH's screen point
  type PATH TEXT    types TEXT (the rest of the line) into the input field at PATH, as the device keyboard does:
                    the field is focused, takes the text and ends editing; then 5 frames run
  wait SECONDS      runs frames (1/30 s each) for that much game time
  tree [PATH]       the active hierarchy (under PATH): names, [components], ""label text""
  state [PATH]      the player's state (gs), or the value at a dotted path in it (""account.level""), as JSON
  help              this text
  quit              ends (so do the end of the input and the game's Application.Quit)
PATH is a hierarchy path of names separated by '/' from a root: ""UI Root/Camera/WorldUI/ShopButton"". A name may
also match the first active object of that name anywhere below the previous one (or in the scene, for the first
name), so long paths can be shortened: ""WorldUI/ShopButton"", ""ShopButton"". Put a path in double quotes if
drag cannot tell where the first path ends.";

        private void Dispatch(string command, string argument)
        {
            switch (command)
            {
                case "click":
                    Click(argument);
                    break;
                case "tap":
                    Tap(argument);
                    break;
                case "drag":
                    Drag(argument);
                    break;
                case "hold":
                    Hold(argument);
                    break;
                case "scroll":
                    Scroll(argument);
                    break;
                case "type":
                    TypeText(argument);
                    break;
                case "wait":
                    Wait(argument);
                    break;
                case "tree":
                    Tree(argument);
                    break;
                case "state":
                    State(argument);
                    break;
                case "help":
                    Say(Usage);
                    break;
                case "quit":
                case "exit":
                    Ended = true;
                    break;
                default:
                    Say("error: unknown command \"" + command + "\" (help lists the commands)");
                    break;
            }
        }

        private void Click(string argument)
        {
            GameObject go = Need(Unquote(argument));
            if (go == null)
            {
                return;
            }
            if (!NGUIHost.Click(go))
            {
                Say("error: " + Scene.PathOf(go) + " is inactive");
                return;
            }
            Say("clicked " + Scene.PathOf(go));
            Frames(FramesAfterInput);
        }

        private void Tap(string argument)
        {
            GameObject go = Need(Unquote(argument));
            Vector2 point;
            if (go == null || !ScreenPoint(go, out point))
            {
                return;
            }
            GameObject hit = Scene.HitAt(WorldCamera(), point);
            Say("tap " + Scene.PathOf(go) + " at " + Scene.Format(point) + "; under it: " + (hit != null ? Scene.PathOf(hit) : "no collider"));
            InputState.PressMouseButton(0, point);
            Frames(1);
            InputState.ReleaseMouseButton(0, point);
            Frames(FramesAfterInput);
        }

        private void Hold(string argument)
        {
            int split = argument.LastIndexOf(' ');
            float seconds;
            if (split < 0 || !float.TryParse(argument.Substring(split + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
            {
                Say("error: hold needs a path and a number of seconds");
                return;
            }
            GameObject go = Need(Unquote(argument.Substring(0, split).Trim()));
            Vector2 point;
            if (go == null || !ScreenPoint(go, out point))
            {
                return;
            }
            Say("hold " + Scene.PathOf(go) + " at " + Scene.Format(point) + " for " + seconds.ToString(CultureInfo.InvariantCulture) + " s");
            InputState.PressMouseButton(0, point);
            Frames(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
            InputState.ReleaseMouseButton(0, point);
            Frames(FramesAfterInput);
        }

        private void Drag(string argument)
        {
            GameObject from;
            GameObject to;
            if (!TwoObjects(argument, out from, out to))
            {
                return;
            }
            Vector2 a;
            Vector2 b;
            if (!ScreenPoint(from, out a) || !ScreenPoint(to, out b))
            {
                return;
            }
            Say("drag " + Scene.PathOf(from) + " at " + Scene.Format(a) + " to " + Scene.PathOf(to) + " at " + Scene.Format(b));
            InputState.PressMouseButton(0, a);
            Frames(1);
            for (int i = 1; i <= DragSteps; i++)
            {
                InputState.SetMousePosition(Vector2.Lerp(a, b, (float)i / DragSteps));
                Frames(1);
            }
            InputState.ReleaseMouseButton(0, b);
            Frames(FramesAfterInput);
        }

        private void TypeText(string argument)
        {
            string path;
            string text;
            string s = argument.Trim();
            if (s.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = s.IndexOf('"', 1);
                end = end < 0 ? s.Length : end;
                path = s.Substring(1, end - 1);
                text = end + 1 < s.Length ? s.Substring(end + 1).Trim() : "";
            }
            else
            {
                int space = s.IndexOf(' ');
                path = space < 0 ? s : s.Substring(0, space);
                text = space < 0 ? "" : s.Substring(space + 1).Trim();
            }
            GameObject go = Need(path);
            if (go == null)
            {
                return;
            }
            TMPro.TMP_InputField field = go.GetComponent<TMPro.TMP_InputField>();
            UnityEngine.UI.InputField uiField = go.GetComponent<UnityEngine.UI.InputField>();
            if ((field == null && uiField == null) || !go.activeInHierarchy)
            {
                Say("error: " + Scene.PathOf(go) + (field == null && uiField == null ? " has no input field" : " is inactive"));
                return;
            }
            if (field != null)
            {
                field.ActivateInputField();
                field.text = Unquote(text);
                field.DeactivateInputField();
            }
            else
            {
                uiField.ActivateInputField();
                uiField.text = Unquote(text);
                uiField.DeactivateInputField();
            }
            Say("typed \"" + (field != null ? field.text : uiField.text) + "\" into " + Scene.PathOf(go));
            Frames(FramesAfterInput);
        }

        private void Scroll(string argument)
        {
            string s = argument.Trim();
            int space = s.LastIndexOf(' ');
            float amount;
            if (space < 0 || !float.TryParse(s.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
            {
                Say("error: scroll needs a path and an amount");
                return;
            }
            GameObject go = Need(Unquote(s.Substring(0, space)));
            Vector2 point;
            if (go == null || !ScreenPoint(go, out point))
            {
                return;
            }
            Say("scroll " + amount.ToString(CultureInfo.InvariantCulture) + " at " + Scene.PathOf(go) + " at " + Scene.Format(point));
            InputState.SetMousePosition(point);
            Frames(1);
            InputState.Scroll(new Vector2(0f, amount));
            Frames(1);
            Frames(FramesAfterInput);
        }

        private void Wait(string argument)
        {
            float seconds;
            if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
            {
                Say("error: wait needs a number of seconds");
                return;
            }
            // Here a wait of game time is a fixed count of frames, since each frame advances game
            // time by FrameTime however fast it runs. In the Unity player, frame length follows
            // real time, so the number of frames in a span varies.
            Frames((int)Math.Ceiling(seconds / FrameTime - 1e-4));
            Say("waited " + seconds.ToString(CultureInfo.InvariantCulture) + " s");
        }

        private void Tree(string argument)
        {
            string path = Unquote(argument);
            GameObject top = null;
            if (path.Length > 0)
            {
                top = Need(path);
                if (top == null)
                {
                    return;
                }
            }
            Say(Scene.Tree(top));
        }

        private void State(string argument)
        {
            gs.Client api = gs.GS.Api;
            if (api == null)
            {
                Say("GS is not initialised (no gs client has been started yet)");
                return;
            }
            object value = argument.Length == 0 ? api.State : gs.data.Data.Opt(api.State, argument);
            Say(value == null ? "null" : gs.data.JSON.Stringify(value, Formatting.Indented));
        }

        // The object at the path, or null after an error line.
        private GameObject Need(string path)
        {
            string error;
            GameObject go = Scene.Find(path, out error);
            if (go == null)
            {
                Say("error: " + error);
            }
            return go;
        }

        private bool ScreenPoint(GameObject go, out Vector2 point)
        {
            string error;
            point = Vector2.zero;
            if (!go.activeInHierarchy)
            {
                Say("error: " + Scene.PathOf(go) + " is inactive");
                return false;
            }
            if (!Scene.TryGetScreenPoint(go, WorldCamera(), out point, out error))
            {
                Say("error: " + error);
                return false;
            }
            return true;
        }

        /// <summary>The camera the game draws the world with: WorldCamera.ActiveInstance's camera when it is on, else
        /// the main camera, else any camera that is not NGUI's.</summary>
        public static Camera WorldCamera()
        {
            Type type = BootScene.FindComponentType("WorldCamera");
            System.Reflection.FieldInfo field = type != null ? type.GetField("ActiveInstance") : null;
            Component active = field != null ? field.GetValue(null) as Component : null;
            if (active != null)
            {
                System.Reflection.PropertyInfo property = type.GetProperty("Camera");
                Camera camera = (property != null ? property.GetValue(active) as Camera : null) ?? active.GetComponent<Camera>();
                if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy)
                {
                    return camera;
                }
            }
            Camera main = Camera.main;
            if (main != null && main.GetComponent<UICamera>() == null)
            {
                return main;
            }
            foreach (Camera camera in Camera.allCameras)
            {
                if (camera.GetComponent<UICamera>() == null)
                {
                    return camera;
                }
            }
            return null;
        }

        // Two paths: two quoted ones, or the first split of the words at which both paths name objects.
        private bool TwoObjects(string argument, out GameObject from, out GameObject to)
        {
            from = null;
            to = null;
            string error;
            List<string> quoted = Quoted(argument);
            if (quoted != null)
            {
                if (quoted.Count != 2)
                {
                    Say("error: drag needs two paths");
                    return false;
                }
                from = Need(quoted[0]);
                to = from != null ? Need(quoted[1]) : null;
                return to != null;
            }
            string[] words = argument.Split(' ');
            for (int i = 1; i < words.Length; i++)
            {
                string first = string.Join(" ", words, 0, i);
                string second = string.Join(" ", words, i, words.Length - i);
                from = Scene.Find(first, out error);
                to = from != null ? Scene.Find(second, out error) : null;
                if (to != null)
                {
                    return true;
                }
            }
            Say("error: drag needs two paths of objects in the scene: \"" + argument + "\"");
            return false;
        }

        // The double-quoted parts and the words between them, or null when there are no quotes.
        private static List<string> Quoted(string argument)
        {
            if (argument.IndexOf('"') < 0)
            {
                return null;
            }
            List<string> parts = new List<string>();
            int i = 0;
            while (i < argument.Length)
            {
                if (argument[i] == ' ')
                {
                    i++;
                }
                else if (argument[i] == '"')
                {
                    int end = argument.IndexOf('"', i + 1);
                    end = end < 0 ? argument.Length : end;
                    parts.Add(argument.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = argument.IndexOf(' ', i);
                    end = end < 0 ? argument.Length : end;
                    parts.Add(argument.Substring(i, end - i));
                    i = end;
                }
            }
            return parts;
        }

        private static string Unquote(string argument)
        {
            string s = argument.Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }
    }
}
