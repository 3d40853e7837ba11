// Part of the Player: the typed commands that stand for a player's touches.
//   list                      what is on screen: active objects with their texts, buttons and input fields
//   press NAME|TEXT[#N]       presses the active button or toggle whose object path ends with NAME or whose label is TEXT (the Nth)
//   tap NAME | tap [X Y]      touches the world object NAME (a collider) where a camera shows it (dragging the world
//                             toward it first where none does), or the screen at pixel X, Y (default: its centre):
//                             pointer down for a frame, then up, as a finger's tap
//   back                      the device's back key (Android's back button, Escape): down for a frame, then up
//   type NAME TEXT            types TEXT into the active input field whose path ends with NAME (a slider: moves it to TEXT)
//   call TYPE.METHOD [ARG..]  calls a public method of an active component, as an editor-wired button would
//   frames N | wait SECONDS   runs frames (each takes one frame time of real time)
//   until TEXT [SECONDS]      runs frames until TEXT is on screen or in the record (default 30 s); prints "timeout" otherwise
//   objects TYPE              the active objects holding a component of TYPE
//   show TYPE.MEMBER[.MEMBER] a value of the game's state, as an inspector shows it (e.g. UserStore.Instance.gameUser)
//   record [NAME]             what would be seen and heard, where it holds NAME: the state machines' states and the
//                             animators' states (in order), set bools and triggers, the particle effects playing or not
//                             of the active objects, and the audio events started, stopped and cued
//   pause | resume            the app goes to the background and comes back (OnApplicationPause, as the OS makes Unity send)
//   quit
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

public class Commands
{
    public bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line.Substring(0, space);
        var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        Console.WriteLine("> " + line);
        try
        {
            switch (verb)
            {
                case "list": Console.Write(Screen()); break;
                case "press": Press(rest); break;
                case "tap": Tap(rest); break;
                case "back": Input.SetKey(KeyCode.Escape, true); Frames(1); Input.SetKey(KeyCode.Escape, false); Frames(1); Console.WriteLine("back"); break;
                case "type": Type(rest); break;
                case "call": Call(rest); break;
                case "frames": Frames(int.Parse(rest)); break;
                case "wait": Frames((int)(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) / EngineLoop.FrameTime)); break;
                case "until": Until(rest); break;
                case "objects": Objects(rest); break;
                case "show": Show(rest); break;
                case "record": Console.Write(Record(rest)); break;
                case "pause": EngineLoop.Pause(true); Console.WriteLine("paused"); break;
                case "resume": EngineLoop.Pause(false); Console.WriteLine("resumed"); break;
                case "quit": return false;
                default: Console.WriteLine("unknown command " + verb); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            Console.Error.WriteLine((e.InnerException ?? e).ToString());
        }
        Console.Out.Flush();
        return true;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var start = DateTime.UtcNow;
            EngineLoop.Frame();
            var left = TimeSpan.FromSeconds(EngineLoop.FrameTime) - (DateTime.UtcNow - start);
            if (left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
        }
    }

    void Until(string rest)
    {
        var seconds = 30f;
        var text = rest.Trim('"');
        var quote = rest.LastIndexOf('"');
        if (rest.StartsWith("\"") && quote > 0)
        {
            text = rest.Substring(1, quote - 1);
            float.TryParse(rest.Substring(quote + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds);
            seconds = seconds > 0 ? seconds : 30f;
        }
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!Screen().Contains(text) && !Record("").Contains(text))
        {
            if (DateTime.UtcNow > deadline)
            {
                Console.WriteLine("timeout");
                return;
            }
            Frames(1);
        }
        Console.WriteLine("seen: " + text);
    }

    static IEnumerable<GameObject> Roots()
    {
        return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy).Select(t => t.gameObject).OrderBy(g => g.name);
    }

    static IEnumerable<(string path, GameObject gameObject)> Active()
    {
        var stack = new Stack<(string, GameObject)>(Roots().Reverse().Select(g => (g.name, g)));
        while (stack.Count > 0)
        {
            var (path, gameObject) = stack.Pop();
            yield return (path, gameObject);
            var transform = gameObject.transform;
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    stack.Push((path + "/" + child.name, child));
                }
            }
        }
    }

    /// <summary>The first text shown in the object or under it.</summary>
    static string Label(GameObject gameObject)
    {
        var tmp = gameObject.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => !string.IsNullOrEmpty(t.text));
        return tmp != null ? tmp.text : gameObject.GetComponentsInChildren<Text>().FirstOrDefault(t => !string.IsNullOrEmpty(t.text))?.text;
    }

    public static string Screen()
    {
        var output = new StringBuilder();
        foreach (var (path, gameObject) in Active())
        {
            foreach (var component in gameObject.GetComponents<Component>())
            {
                switch (component)
                {
                    case TMP_InputField field: output.AppendLine($"{path} [input] \"{field.text}\""); break;
                    case InputField field: output.AppendLine($"{path} [input] \"{field.text}\""); break;
                    case TMP_Text text when text.enabled && !string.IsNullOrEmpty(text.text): output.AppendLine($"{path}: \"{text.text}\""); break;
                    case Text text when text.enabled && !string.IsNullOrEmpty(text.text): output.AppendLine($"{path}: \"{text.text}\""); break;
                    case GradientButton gradient when !gradient.Actionable: output.AppendLine($"{path} [button, not actionable]"); break;
                    case Toggle toggle: output.AppendLine($"{path} [toggle {(toggle.isOn ? "on" : "off")}]"); break;
                    case Button button: output.AppendLine($"{path} [button{(button.IsInteractable() ? "" : ", not interactable")}]"); break;
                }
            }
        }
        return output.ToString();
    }

    static T Find<T>(string name, Func<T, GameObject, bool> extra = null, int skip = 0) where T : Component
    {
        foreach (var (path, gameObject) in Active())
        {
            var component = gameObject.GetComponents<T>().FirstOrDefault();
            if (component != null && (path == name || path.EndsWith("/" + name) || (extra != null && extra(component, gameObject))) && skip-- == 0)
            {
                return component;
            }
        }
        throw new InvalidOperationException("nothing active named " + name);
    }

    static void Press(string name)
    {
        // NAME#N presses the Nth (from 1) of the buttons that NAME fits, in the order that list shows them.
        var hash = name.LastIndexOf('#');
        var nth = hash > 0 && int.TryParse(name.Substring(hash + 1), out var n) ? n : 0;
        name = nth > 0 ? name.Substring(0, hash) : name;
        // A button or a toggle: what takes a touch.
        var button = Find<Selectable>(name, (b, g) => b is UnityEngine.EventSystems.IPointerClickHandler && Label(g) == name, Math.Max(nth - 1, 0));
        if (!button.IsInteractable())
        {
            throw new InvalidOperationException(name + " is not interactable");
        }
        // A touch reaches the button as a pointer click, which the button's own class may refuse (GradientButton).
        ((UnityEngine.EventSystems.IPointerClickHandler)button).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Console.WriteLine("pressed " + button.name);
    }

    /// <summary>
    /// A touch on a world object, at the screen point where an active camera (the main one first) shows the object's
    /// collider in front of the others, or on a point of the screen: the pointer goes down, is held for a frame, and
    /// is released, as a finger's tap.
    /// </summary>
    void Tap(string rest)
    {
        var point = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        if ((point.Length == 2 && !point.Any(float.IsNaN)) || rest.Length == 0)
        {
            Touch(point.Length == 2 ? new Vector3(point[0], point[1], 0f) : new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f), "");
            return;
        }
        var collider = Find<Collider2D>(rest);
        for (var drags = 0; ; drags++)
        {
            foreach (var camera in Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c != Camera.main))
            {
                var screenPoint = camera.WorldToScreenPoint(collider.bounds.center);
                var onScreen = screenPoint.z > 0 && screenPoint.x >= 0 && screenPoint.x <= UnityEngine.Screen.width && screenPoint.y >= 0 && screenPoint.y <= UnityEngine.Screen.height;
                var hit = Physics2D.GetRayIntersection(camera.ScreenPointToRay(screenPoint));
                if (onScreen && hit.collider != null && Within(hit.collider.transform, collider.transform))
                {
                    Touch(screenPoint, collider.name);
                    return;
                }
            }
            // Off the screen: the finger drags the world toward the main camera's centre, as a player looks for it.
            if (drags == 5 || Camera.main == null)
            {
                throw new InvalidOperationException("no camera shows " + rest);
            }
            Drag(Camera.main.WorldToScreenPoint(collider.bounds.center));
        }
    }

    /// <summary>
    /// A finger's drag from the screen's centre that would bring the point there (a third of the screen at most): it
    /// moves in steps over frames and lifts, and the world glides on until it stops.
    /// </summary>
    void Drag(Vector3 point)
    {
        var centre = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
        var way = new Vector3(centre.x - point.x, centre.y - point.y, 0f);
        way *= Math.Min(1f, UnityEngine.Screen.height / 3f / way.magnitude);
        Input.mousePosition = centre;
        Input.SetMouseButton(0, true);
        Frames(1);
        // The world glides on for nine times the last step after the finger lifts, so the steps are nineteenths of the way.
        for (var step = 1; step <= 10; step++)
        {
            Input.mousePosition = centre + way * step / 19f;
            Frames(1);
        }
        Input.SetMouseButton(0, false);
        Frames(30);
        Console.WriteLine("dragged " + way.x + " " + way.y);
    }

    void Touch(Vector3 point, string name)
    {
        Input.mousePosition = point;
        Input.SetMouseButton(0, true);
        Frames(1);
        Input.SetMouseButton(0, false);
        Frames(1);
        Console.WriteLine(name.Length > 0 ? "tapped " + name : $"tapped {point.x} {point.y}");
    }

    static bool Within(Transform transform, Transform ancestor)
    {
        for (; transform != null; transform = transform.parent)
        {
            if (transform == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    static void Type(string rest)
    {
        var space = rest.IndexOf(' ');
        var name = space < 0 ? rest : rest.Substring(0, space);
        var text = space < 0 ? "" : rest.Substring(space + 1);
        foreach (var (path, gameObject) in Active())
        {
            if (path != name && !path.EndsWith("/" + name))
            {
                continue;
            }
            var tmp = gameObject.GetComponents<TMP_InputField>().FirstOrDefault();
            if (tmp != null)
            {
                tmp.text = text;
                tmp.onEndEdit.Invoke(text);
                Console.WriteLine("typed into " + path);
                return;
            }
            var field = gameObject.GetComponents<InputField>().FirstOrDefault();
            if (field != null)
            {
                field.text = text;
                field.onEndEdit.Invoke(text);
                Console.WriteLine("typed into " + path);
                return;
            }
            // A slider is dragged to the value.
            var slider = gameObject.GetComponents<Slider>().FirstOrDefault();
            if (slider != null && slider.IsInteractable())
            {
                slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine("slid " + path + " to " + slider.value);
                return;
            }
        }
        throw new InvalidOperationException("no active input field or slider named " + name);
    }

    static System.Type TypeNamed(string name)
    {
        return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => t.Name == name);
    }

    static void Objects(string typeName)
    {
        var type = TypeNamed(typeName);
        foreach (var (path, gameObject) in Active().Where(a => a.gameObject.GetComponents(type).Length > 0))
        {
            Console.WriteLine(path);
        }
    }

    static void Show(string expression)
    {
        var parts = expression.Split('.');
        var type = TypeNamed(parts[0]);
        object value = null;
        foreach (var name in parts.Skip(1))
        {
            var flags = BindingFlags.Public | (value == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.DeclaredOnly;
            PropertyInfo property = null;
            FieldInfo field = null;
            for (var declaring = type; declaring != null && property == null && field == null; declaring = declaring.BaseType)
            {
                property = declaring.GetProperty(name, flags);
                field = property == null ? declaring.GetField(name, flags) : null;
            }
            value = property != null ? property.GetValue(value) : field != null ? field.GetValue(value) : throw new InvalidOperationException("no member " + name + " on " + type.Name);
            if (value == null)
            {
                break;
            }
            type = value.GetType();
        }
        var settings = new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore, MaxDepth = 4, Error = (sender, args) => args.ErrorContext.Handled = true };
        Console.WriteLine(expression + " = " + (value == null ? "null" : value is string || value.GetType().IsPrimitive ? value.ToString() : Newtonsoft.Json.JsonConvert.SerializeObject(value, settings)));
    }

    static string Record(string name)
    {
        var output = new StringBuilder();
        foreach (var (path, gameObject) in Active().Where(a => a.path.Contains(name)))
        {
            foreach (var fsm in gameObject.GetComponents<PlayMakerFSM>())
            {
                output.AppendLine($"{path} [fsm {fsm.ActiveStateName}]");
            }
            foreach (var animator in gameObject.GetComponents<Animator>())
            {
                var on = animator.parameters.Where(p => p.type == AnimatorControllerParameterType.Bool && animator.GetBool(p.name)).Select(p => p.name);
                output.AppendLine($"{path} [animator {string.Join(" > ", animator.StateHistory)}; on: {string.Join(", ", on)}; triggers: {string.Join(", ", animator.TriggerHistory)}]");
            }
            foreach (var particles in gameObject.GetComponents<ParticleSystem>())
            {
                output.AppendLine($"{path} [particles {(particles.isPlaying ? "playing" : "stopped")}]");
            }
        }
        foreach (var entry in FMODUnity.RuntimeManager.EventLog.Where(e => e.Contains(name)))
        {
            output.AppendLine("audio: " + entry);
        }
        return output.ToString();
    }

    static void Call(string rest)
    {
        var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var dot = parts[0].LastIndexOf('.');
        var typeName = parts[0].Substring(0, dot);
        var methodName = parts[0].Substring(dot + 1);
        var type = TypeNamed(typeName);
        // An editor-wired button calls its component whether or not that component is enabled.
        var target = Object.FindObjectsOfType(type, true).Cast<Component>().First(c => c.gameObject.activeInHierarchy);
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).First(m => m.Name == methodName && m.GetParameters().Length == parts.Length - 1);
        var values = method.GetParameters().Select((p, i) => Convert.ChangeType(parts[i + 1], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        var result = method.Invoke(target, values);
        Console.WriteLine("called " + parts[0] + (result != null ? " = " + result : ""));
    }
}
