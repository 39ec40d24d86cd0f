// Stands in for Unity's player: a person's input (typing, clicks, pointer, device input) as commands, and what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Plugins.Devices;

namespace Player
{
    public static class Commands
    {
        static readonly string[] Boxes = { "UguiMessageBox", "UguiWaitingBox", "UguiNoticeBox" };

        /// <summary>Runs one command line, printing its output or a one-line error; then one frame. False on quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) return true;
            var words = Split(line);
            try
            {
                switch (words[0])
                {
                    case "quit": return false;
                    case "show": output.Write(Show(words.Count > 1 ? words[1] : null)); return true;
                    case "load": SceneManager.LoadScene(Arg(words, 1)); break;
                    case "set": Set(Arg(words, 1), string.Join(" ", words.Skip(2))); break;
                    case "call":
                        var result = Call(Arg(words, 1), Arg(words, 2), words.Skip(3).ToArray());
                        if (result != null) output.WriteLine("= " + result);
                        break;
                    case "pointer": StandIn.Pointer(Find(Arg(words, 1)), Arg(words, 2)); break;
                    case "drag": StandIn.Drag(Find(Arg(words, 1)), Num(Arg(words, 2)), Num(Arg(words, 3))); break;
                    case "run": StandIn.Run(Num(Arg(words, 1))); return true;
                    case "device": Device(Arg(words, 1), words.Skip(2).ToArray()); break;
                    case "save": Save(Arg(words, 1), Arg(words, 2)); break;
                    case "network": StandIn.InternetReachability = Arg(words, 1) switch
                    {
                        "none" => NetworkReachability.NotReachable, "mobile" => NetworkReachability.ReachableViaCarrierDataNetwork,
                        "wifi" => NetworkReachability.ReachableViaLocalAreaNetwork, _ => throw new ArgumentException("network none|mobile|wifi"),
                    }; break;
                    default: throw new ArgumentException("unknown command " + words[0]);
                }
                // One frame follows each successful command here except show, run and quit, which
                // return first; unlike Unity's player, whose frames run on their own, nothing
                // advances between commands.
                StandIn.Frame();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                output.WriteLine("error: " + e.Message.Replace('\n', ' '));
            }
            return true;
        }

        static string Arg(List<string> words, int i) =>
            i < words.Count ? words[i] : throw new ArgumentException("missing argument " + i + " of " + words[0]);

        static string Format(float f) => f.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        static float Num(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Splits at blanks; "double quotes" keep blanks inside one word.</summary>
        public static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        /// <summary>The object at PATH: a root's name (the newest active root of that name), then child names or #index.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            var roots = StandIn.Roots.Where(r => r != null && r.name == parts[0]).ToList();
            var go = roots.LastOrDefault(r => r.activeSelf) ?? roots.LastOrDefault();
            for (int i = 1; go != null && i < parts.Length; i++)
            {
                var t = go.transform;
                if (parts[i].StartsWith("#") && int.TryParse(parts[i].Substring(1), out int n))
                    go = n < t.childCount ? t.GetChild(n).gameObject : null;
                else
                    go = Children(go).Where(c => c.name == parts[i]).OrderBy(c => c.activeSelf ? 0 : 1).FirstOrDefault();
            }
            return go ?? throw new ArgumentException("no object at " + path);
        }

        static IEnumerable<GameObject> Children(GameObject go)
        {
            for (int i = 0; i < go.transform.childCount; i++) yield return go.transform.GetChild(i).gameObject;
        }

        /// <summary>The component of type T on go, without adding one (a lenient object's GetComponent would).</summary>
        static T Has<T>(GameObject go) where T : Component => (T)Has(go, typeof(T).IsAssignableFrom);

        static Component Has(GameObject go, Func<Type, bool> match) =>
            go.GetComponents<Component>().FirstOrDefault(c => c != null && match(c.GetType()));

        /// <summary>Types into the InputField at PATH (then its end-edit), sets a Toggle on/off, or picks a Dropdown caption.</summary>
        public static void Set(string path, string value)
        {
            var go = Find(path);
            if (Has<InputField>(go) is InputField input) { input.text = value; input.onEndEdit.Invoke(value); }
            else if (Has<Toggle>(go) is Toggle toggle)
                toggle.isOn = value == "on" || value == "true" ? true : value == "off" || value == "false" ? false
                    : throw new ArgumentException("a toggle takes on or off");
            else if (Has<Dropdown>(go) is Dropdown dropdown) StandIn.SetDropdownCaption(dropdown, value);
            else throw new ArgumentException(path + " has no InputField, Toggle or Dropdown");
        }

        /// <summary>Invokes public method Component.Method of the component on the object at PATH, as a button's click would.
        /// A string argument "@PATH" passes that object (or its component of the parameter's type); other strings are converted
        /// to the parameter's type; other objects are passed as they are.</summary>
        public static object Call(string path, string componentMethod, params object[] args)
        {
            var go = Find(path);
            int dot = componentMethod.LastIndexOf('.');
            if (dot < 1) throw new ArgumentException("expected Component.Method, got " + componentMethod);
            string typeName = componentMethod.Substring(0, dot), methodName = componentMethod.Substring(dot + 1);
            var comp = Has(go, t => t.Name == typeName || t.FullName == typeName)
                ?? throw new ArgumentException(path + " has no component " + typeName);
            var methods = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName).ToList();
            if (methods.Count == 0) throw new ArgumentException(typeName + " has no public method " + methodName);
            Exception failed = null;
            foreach (var m in methods.Where(m => m.GetParameters().Length == args.Length))
            {
                object[] values;
                try { values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray(); }
                catch (Exception e) { failed = e; continue; }
                return m.Invoke(comp, values);
            }
            throw failed ?? new ArgumentException(typeName + "." + methodName + " takes no " + args.Length + " arguments");
        }

        static object Convert(object arg, Type type)
        {
            if (arg is not string s) return arg;
            if (s.StartsWith("@"))
            {
                var go = Find(s.Substring(1));
                if (type.IsAssignableFrom(typeof(GameObject))) return go;
                if (typeof(Component).IsAssignableFrom(type))
                    return Has(go, type.IsAssignableFrom) ?? throw new ArgumentException(s + " has no " + type.Name);
            }
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type.IsEnum) return Enum.Parse(type, s);
            return System.Convert.ChangeType(s, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Input for the device stand-ins.</summary>
        public static void Device(string kind, string[] args)
        {
            switch (kind)
            {
                case "pick": DeviceStandIns.NextPickedFile = Existing(args[0]); break;
                case "camera":
                    var tex = new Texture2D(2, 2);
                    if (!tex.LoadImage(File.ReadAllBytes(Existing(args[0])))) throw new ArgumentException("not an image: " + args[0]);
                    StandIn.WebCamFrame = tex;
                    break;
                case "say": DeviceStandIns.NextSentence = string.Join(" ", args); break;
                case "printer": DeviceStandIns.AddPrinter(args[0], args[1]); break;
                default: throw new ArgumentException("device pick|camera|say|printer, not " + kind);
            }
        }

        static string Existing(string file) =>
            File.Exists(file) ? Path.GetFullPath(file) : throw new ArgumentException("no file " + file);

        /// <summary>Writes the texture shown by the Image or RawImage at PATH to a PNG file.</summary>
        public static void Save(string path, string file)
        {
            var go = Find(path);
            var tex = (Has<RawImage>(go)?.texture ?? Has<Image>(go)?.sprite?.texture) as Texture2D
                ?? throw new ArgumentException(path + " shows no picture");
            File.WriteAllBytes(file, tex.EncodeToPNG());
        }

        /// <summary>The active objects under PATH (or the loaded scenes' names, then all roots) with what they show, then the open
        /// message boxes.</summary>
        public static string Show(string path = null)
        {
            var sb = new StringBuilder();
            if (path == null) sb.AppendLine("Scenes: " + string.Join(", ", StandIn.LoadedScenes));
            var roots = path != null ? new[] { Find(path) } : StandIn.Roots.Where(r => r != null && !IsBox(r)).ToArray();
            foreach (var r in roots) Tree(r, 0, sb);
            foreach (var box in OpenBoxes()) sb.AppendLine(box);
            return sb.ToString();
        }

        /// <summary>One line per open UguiMessageBox/UguiWaitingBox/UguiNoticeBox, oldest first: its texts and &lt;Button "caption"&gt;s.</summary>
        public static List<string> OpenBoxes()
        {
            var lines = new List<string>();
            foreach (var box in StandIn.Roots.Where(r => r != null && r.activeSelf && IsBox(r)))
            {
                var sb = new StringBuilder("[" + box.name + "]");
                foreach (var t in Descendants(box).Where(g => g.activeInHierarchy))
                {
                    if (Has<Button>(t) != null) sb.Append(" <" + t.name + (Caption(t) == "" ? "" : " \"" + Caption(t) + "\"") + ">");
                    else if (Has<Text>(t) is Text text && text.text != "" && !Ancestors(t, box).Any(a => Has<Button>(a) != null))
                        sb.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
                }
                lines.Add(sb.ToString());
            }
            return lines;
        }

        static bool IsBox(GameObject go) => Boxes.Contains(go.name) || Has(go, t => Boxes.Contains(t.Name)) != null;

        static IEnumerable<GameObject> Descendants(GameObject go) =>
            Children(go).SelectMany(c => new[] { c }.Concat(Descendants(c)));

        static IEnumerable<GameObject> Ancestors(GameObject go, GameObject top)
        {
            for (var t = go.transform.parent; t != null && t.gameObject != top; t = t.parent) yield return t.gameObject;
        }

        static string Caption(GameObject go) =>
            Descendants(go).Select(Has<Text>).FirstOrDefault(t => t != null && t.text != "")?.text ?? "";

        static void Tree(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            var sub = new StringBuilder();
            foreach (var c in Children(go)) Tree(c, depth + 1, sub);
            string what = Describe(go);
            if (what == "" && sub.Length == 0) return;
            sb.Append(new string(' ', 2 * depth)).Append(go.name).AppendLine(what).Append(sub);
        }

        static string Describe(GameObject go)
        {
            var s = "";
            var parent = go.transform.parent;
            if (Has<InputField>(go) is InputField input) s += " [Input] \"" + input.text + "\"";
            else if (Has<Text>(go) is Text text && text.text != "" && (parent == null || Has<InputField>(parent.gameObject) == null))
                s += " \"" + text.text.Replace("\n", "\\n") + "\"";
            if (Has<Toggle>(go) is Toggle toggle) s += toggle.isOn ? " [on]" : " [off]";
            if (Has<Dropdown>(go) is Dropdown dropdown) s += " [Dropdown] \"" + (dropdown.captionText != null ? dropdown.captionText.text : "") + "\"";
            if (Has<Button>(go) != null) s += " [Button]";
            if (Has<MeshRenderer>(go) is MeshRenderer renderer)
            {
                var material = renderer.material;
                var texture = material.mainTexture;
                var scale = material.mainTextureScale;
                s += " [texture " + (texture == null ? "none" : texture.name + " " + texture.width + "x" + texture.height)
                    + ", scale " + Format(scale.x) + "x" + Format(scale.y) + "]";
            }
            if (Has<Selectable>(go) is Selectable sel && !sel.interactable) s += " (disabled)";
            if (Has<UniWebView>(go) is UniWebView web && web.Shown) s += " [web view " + web.url + "]";
            return s;
        }
    }
}
