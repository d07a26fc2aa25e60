// Stand-in for Unity's Input System package (UnityEngine.InputSystem) and the legacy UnityEngine.Input:
// a device state of control paths that the host presses, releases and moves; actions read it through
// their bindings and overrides; PlayerInput sends On<Action>(InputValue) with SendMessage; interactive
// rebinding completes on the next pressed control; Input reads ProjectSettings/InputManager.asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly Dictionary<string, Vector2> state = new Dictionary<string, Vector2>();
        static readonly Dictionary<string, Vector2> previous = new Dictionary<string, Vector2>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        /// <summary>Holds a button down, e.g. "&lt;Keyboard&gt;/space" or "&lt;Gamepad&gt;/buttonSouth".</summary>
        public static void Press(string controlPath) { state[Key(controlPath)] = new Vector2(1, 0); }

        public static void Release(string controlPath) { state.Remove(Key(controlPath)); }

        /// <summary>Moves a stick, e.g. "&lt;Gamepad&gt;/leftStick"; zero lets it go.</summary>
        public static void Move(string controlPath, Vector2 value)
        {
            if (value == Vector2.zero) Release(controlPath);
            else state[Key(controlPath)] = value;
        }

        /// <summary>"&lt;Keyboard&gt;/space" and "/Keyboard/space" name the same control.</summary>
        internal static string Key(string path) { return path.Replace("<", "").Replace(">", "").Trim('/').ToLowerInvariant(); }

        internal static Vector2 Read(string path)
        {
            return !string.IsNullOrEmpty(path) && state.TryGetValue(Key(path), out Vector2 v) ? v : Vector2.zero;
        }

        internal static bool WentDown(string key) { return state.ContainsKey(key) && !previous.ContainsKey(key); }

        internal static void Update()
        {
            foreach (InputActionRebindingExtensions.RebindingOperation rebind in rebinds.ToArray())
            {
                string pressed = state.Keys.FirstOrDefault(k => WentDown(k) && rebind.Accepts(k));
                if (pressed != null) rebind.Complete(pressed);
            }
            foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>().Where(p => p.enabled && p.actions != null))
            {
                foreach (InputAction action in player.actions.actionMaps.SelectMany(m => m.actions))
                {
                    if (action.Evaluate()) player.SendMessage("On" + action.name, new InputValue(action.ReadValue<Vector2>()));
                }
            }
        }

        internal static void EndFrame()
        {
            previous.Clear();
            foreach (KeyValuePair<string, Vector2> pair in state) previous[pair.Key] = pair.Value;
        }

        internal static void Reset()
        {
            state.Clear();
            previous.Clear();
            rebinds.Clear();
        }
    }

    /// <summary>
    /// Has no PassThrough type, which Unity's InputActionType has.
    /// </summary>
    public enum InputActionType { Value, Button }

    /// <summary>
    /// Has no Canceled phase, which Unity's InputActionPhase has.
    /// </summary>
    public enum InputActionPhase { Disabled, Waiting, Started, Performed }

    public struct InputBinding
    {
        public string name;
        public string path;
        public string overridePath;
        public string groups;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectivePath { get { return overridePath ?? path; } }

        public static InputBinding MaskByGroup(string group) { return new InputBinding { groups = group }; }
    }

    public class InputControl
    {
        public string path { get; internal set; }
    }

    public class InputValue
    {
        readonly object value;

        internal InputValue(object value) { this.value = value; }

        /// <summary>
        /// A stored value of another type gives default here, while Unity throws when the requested
        /// type does not match the control's value type.
        /// </summary>
        public TValue Get<TValue>() where TValue : struct { return value is TValue v ? v : default(TValue); }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        internal readonly Dictionary<string, string[]> schemeDevices = new Dictionary<string, string[]>();

        public IReadOnlyList<InputActionMap> actionMaps { get { return maps; } }

        /// <summary>Reads Unity's JSON form of an .inputactions file.</summary>
        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            if (root.TryGetProperty("controlSchemes", out JsonElement schemes))
            {
                foreach (JsonElement scheme in schemes.EnumerateArray())
                {
                    asset.schemeDevices[scheme.GetProperty("bindingGroup").GetString()] = scheme.GetProperty("devices").EnumerateArray()
                        .Select(d => InputSystem.Key(d.GetProperty("devicePath").GetString())).ToArray();
                }
            }
            foreach (JsonElement mapJson in root.GetProperty("maps").EnumerateArray())
            {
                InputActionMap map = new InputActionMap { name = mapJson.GetProperty("name").GetString() };
                foreach (JsonElement actionJson in mapJson.GetProperty("actions").EnumerateArray())
                {
                    // Only the name and type of each action are read, and only name, path, groups
                    // and the composite flags of each binding, so ids, interactions and processors
                    // in the JSON are ignored, while Unity keeps them.
                    map.list.Add(new InputAction
                    {
                        name = actionJson.GetProperty("name").GetString(),
                        type = Enum.Parse<InputActionType>(actionJson.GetProperty("type").GetString()),
                        asset = asset,
                    });
                }
                foreach (JsonElement b in mapJson.GetProperty("bindings").EnumerateArray())
                {
                    map.list.First(a => a.name == b.GetProperty("action").GetString()).bindingList.Add(new InputBinding
                    {
                        name = b.TryGetProperty("name", out JsonElement n) ? n.GetString() : "",
                        path = b.GetProperty("path").GetString(),
                        groups = b.TryGetProperty("groups", out JsonElement g) ? g.GetString() : "",
                        isComposite = b.TryGetProperty("isComposite", out JsonElement c) && c.GetBoolean(),
                        isPartOfComposite = b.TryGetProperty("isPartOfComposite", out JsonElement p) && p.GetBoolean(),
                    });
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        /// <summary>
        /// Matches the exact name only, while Unity also matches an id and ignores case.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId) { return maps.FirstOrDefault(m => m.name == nameOrId); }

        public InputAction this[string actionName]
        {
            // Takes a bare action name only, while Unity also accepts the "map/action" form.
            get { return maps.SelectMany(m => m.actions).First(a => a.name == actionName); }
        }

        public void Enable() { foreach (InputAction action in maps.SelectMany(m => m.actions)) action.Enable(); }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> list = new List<InputAction>();

        public string name { get; internal set; }
        public IReadOnlyList<InputAction> actions { get { return list; } }
    }

    public class InputAction
    {
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        internal InputActionAsset asset;
        bool enabled;
        bool actuated;
        Vector2 value;

        public string name { get; internal set; }
        public InputActionType type { get; internal set; }
        public IReadOnlyList<InputBinding> bindings { get { return bindingList.ToArray(); } }
        public bool triggered { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Asking for float gives the vector's length, and any type other than float or Vector2
            // gives default, while Unity throws on a mismatched value type.
            object v = typeof(TValue) == typeof(float) ? (object)value.magnitude : value;
            return v is TValue t ? t : default(TValue);
        }

        public void Enable()
        {
            enabled = true;
            value = Read();
            actuated = IsActuated(value);
            phase = actuated ? InputActionPhase.Performed : InputActionPhase.Waiting;
        }

        public void Disable()
        {
            enabled = false;
            triggered = false;
            phase = InputActionPhase.Disabled;
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            InputBinding binding = bindingList[bindingIndex];
            binding.overridePath = path;
            bindingList[bindingIndex] = binding;
        }

        bool IsActuated(Vector2 v) { return type == InputActionType.Button ? v.magnitude >= 0.5f : v != Vector2.zero; }

        /// <summary>The strongest of its bindings; a 2D vector composite reads its four parts.</summary>
        Vector2 Read()
        {
            Vector2 best = Vector2.zero;
            for (int i = 0; i < bindingList.Count; i++)
            {
                Vector2 v;
                if (bindingList[i].isComposite)
                {
                    Func<string, float> part = p => bindingList.Skip(i + 1).TakeWhile(b => b.isPartOfComposite)
                        .Where(b => b.name == p).Select(b => InputSystem.Read(b.effectivePath).magnitude).DefaultIfEmpty(0).Max();
                    v = new Vector2(part("right") - part("left"), part("up") - part("down")).normalized;
                }
                else if (bindingList[i].isPartOfComposite) continue;
                else v = InputSystem.Read(bindingList[i].effectivePath);
                if (v.magnitude > best.magnitude) best = v;
            }
            return best;
        }

        /// <summary>Reads the devices for this frame; true when PlayerInput should send its message.</summary>
        internal bool Evaluate()
        {
            triggered = false;
            if (!enabled) return false;
            Vector2 last = value;
            bool wasActuated = actuated;
            value = Read();
            actuated = IsActuated(value);
            if (actuated)
            {
                phase = InputActionPhase.Performed;
                triggered = type == InputActionType.Button ? !wasActuated : value != last;
                return triggered;
            }
            phase = InputActionPhase.Waiting;
            return wasActuated && type != InputActionType.Button;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) { return reference?.action; }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            return new RebindingOperation { action = action, bindingIndex = bindingIndex };
        }

        /// <summary>Completes on the next control pressed on a device of the masked group.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            internal InputAction action;
            internal int bindingIndex;
            readonly List<string> excluded = new List<string>();
            string group;
            Action<RebindingOperation> onComplete;
            Action<RebindingOperation> onCancel;

            public InputControl selectedControl { get; private set; }

            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(InputSystem.Key(path)); return this; }
            public RebindingOperation WithBindingMask(InputBinding? bindingMask) { group = bindingMask?.groups; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                InputSystem.rebinds.Add(this);
                return this;
            }

            public void Dispose() { InputSystem.rebinds.Remove(this); }

            /// <summary>Stops a rebind still waiting for a control; a completed one is left as it is.</summary>
            public void Cancel()
            {
                if (InputSystem.rebinds.Remove(this)) onCancel?.Invoke(this);
            }

            internal bool Accepts(string key)
            {
                string device = key.Split('/')[0];
                bool inGroup = group == null || !action.asset.schemeDevices.TryGetValue(group, out string[] devices) || devices.Contains(device);
                return inGroup && !excluded.Any(e => key == e || device == e);
            }

            internal void Complete(string key)
            {
                InputSystem.rebinds.Remove(this);
                string[] parts = key.Split('/');
                string control = string.Join("/", parts.Skip(1));
                string deviceName = char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
                selectedControl = new InputControl { path = "/" + deviceName + "/" + control };
                action.ApplyBindingOverride(bindingIndex, "<" + deviceName + ">/" + control);
                onComplete?.Invoke(this);
            }
        }
    }

    /// <summary>Sends On&lt;Action&gt;(InputValue) to its GameObject, as Unity's "Send Messages" behaviour.</summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;

        /// <summary>
        /// Nothing disables the actions when this component is disabled, while Unity's PlayerInput
        /// disables them in OnDisable; every PlayerInput here acts as Send Messages, with no other
        /// notification behaviour to choose.
        /// </summary>
        void OnEnable() { actions?.Enable(); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Namespace kept for src/'s using directive.</summary>
    public static class ControlsNamespace { }
}

namespace UnityEngine
{
    public enum KeyCode { F4 = 285 }

    /// <summary>The legacy Input Manager: its virtual buttons and axes from ProjectSettings/InputManager.asset.</summary>
    public static class Input
    {
        static List<Dictionary<string, string>> axes;

        static readonly string[] joystickButtons = { "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder", "select", "start" };

        static IEnumerable<Dictionary<string, string>> Axes(string name)
        {
            if (axes == null)
            {
                axes = new List<Dictionary<string, string>>();
                foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "InputManager.asset")))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("- ")) axes.Add(new Dictionary<string, string>());
                    int colon = trimmed.IndexOf(':');
                    if (axes.Count > 0 && colon > 0) axes[axes.Count - 1][trimmed.TrimStart('-', ' ').Split(':')[0]] = trimmed.Substring(colon + 1).Trim();
                }
            }
            return axes.Where(a => a.TryGetValue("m_Name", out string n) && n == name);
        }

        /// <summary>A legacy key name ("space", "left", "joystick button 6") as a control path.</summary>
        static string Control(string key)
        {
            if (key.StartsWith("joystick button ")) return "gamepad/" + joystickButtons[int.Parse(key.Substring(16))].ToLowerInvariant();
            if (key == "left" || key == "right" || key == "up" || key == "down") return "keyboard/" + key + "arrow";
            return "keyboard/" + key.Replace(" ", "");
        }

        static bool Held(Dictionary<string, string> axis, string field)
        {
            return axis.TryGetValue(field, out string key) && key != "" && InputSystem.InputSystem.Read(Control(key)).magnitude >= 0.5f;
        }

        public static bool GetButton(string buttonName)
        {
            // A name with no entry in InputManager.asset gives false here, while Unity throws an
            // ArgumentException for a button that is not set up.
            return Axes(buttonName).Any(a => Held(a, "positiveButton") || Held(a, "altPositiveButton") || Held(a, "negativeButton") || Held(a, "altNegativeButton"));
        }

        public static float GetAxisRaw(string axisName)
        {
            // A name with no entry gives 0 here, while Unity throws an ArgumentException for an
            // axis that is not set up.
            float best = 0;
            foreach (Dictionary<string, string> axis in Axes(axisName))
            {
                float v;
                if (axis.TryGetValue("type", out string type) && type == "2")
                {
                    // Every joystick axis reads the gamepad's left stick, x for axis 0 and y for
                    // any other, whatever joystick number and axis Unity would read.
                    Vector2 stick = InputSystem.InputSystem.Read("gamepad/leftstick");
                    v = axis["axis"] == "0" ? stick.x : stick.y;
                }
                else
                {
                    v = (Held(axis, "positiveButton") || Held(axis, "altPositiveButton") ? 1 : 0) - (Held(axis, "negativeButton") || Held(axis, "altNegativeButton") ? 1 : 0);
                }
                if (Math.Abs(v) > Math.Abs(best)) best = v;
            }
            return best;
        }

        public static bool GetKeyDown(KeyCode key) { return InputSystem.InputSystem.WentDown(Control(key.ToString().ToLowerInvariant())); }

        public static bool GetKeyDown(string name) { return InputSystem.InputSystem.WentDown(Control(name)); }
    }
}
