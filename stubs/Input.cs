// Stand-in for Unity: the keyboard and mouse (pressed by the host) behind the legacy Input class and
// the Input System's actions, loaded from the project's .inputactions file.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// The members here are numbered from zero in order, unlike Unity's KeyCode, whose values
    /// follow character codes (Space is 32, A is 97), so casting a key to or from int gives
    /// different numbers.
    /// </summary>
    public enum KeyCode
    {
        None, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift, RightControl, LeftControl
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> previous = new HashSet<KeyCode>();
        internal static readonly bool[] mouse = new bool[3];
        private static readonly KeyCode[] horizontalNegative = { KeyCode.LeftArrow, KeyCode.A };
        private static readonly KeyCode[] horizontalPositive = { KeyCode.RightArrow, KeyCode.D };

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetMouseButton(int button) => mouse[button];

        /// <summary>Only Unity's default "Horizontal" axis (a/d and the arrow keys) is set up.</summary>
        public static bool GetButton(string buttonName) => Axis(buttonName, GetKey);
        public static bool GetButtonUp(string buttonName) => Axis(buttonName, k => !held.Contains(k) && previous.Contains(k));

        public static float GetAxisRaw(string axisName)
        {
            Axis(axisName, GetKey);
            return (Array.Exists(horizontalPositive, GetKey) ? 1f : 0f) - (Array.Exists(horizontalNegative, GetKey) ? 1f : 0f);
        }

        private static bool Axis(string name, Predicate<KeyCode> test)
        {
            if (name != "Horizontal") throw new ArgumentException($"Input Button {name} is not setup.");
            return Array.Exists(horizontalNegative, test) || Array.Exists(horizontalPositive, test);
        }

        internal static void EndFrame()
        {
            previous.Clear();
            previous.UnionWith(held);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;

        public InputActionAsset actions { get => m_Actions; set => m_Actions = value; }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>
        /// Only a bare name or a map/name path matches here; unlike Unity, an action's id is never
        /// looked up.
        /// </summary>
        public InputAction this[string actionNameOrId] =>
            actions.Find(a => a.name == actionNameOrId || a.mapName + "/" + a.name == actionNameOrId)
            ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        /// <summary>Reads Unity's .inputactions JSON: maps, actions, keyboard bindings and 2D-vector composites.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            asset.name = root.TryGetProperty("name", out JsonElement assetName) ? assetName.GetString() : "";
            foreach (JsonElement map in root.GetProperty("maps").EnumerateArray())
            {
                string mapName = map.GetProperty("name").GetString();
                foreach (JsonElement action in map.GetProperty("actions").EnumerateArray())
                    asset.actions.Add(new InputAction(mapName, action.GetProperty("name").GetString()));
                foreach (JsonElement binding in map.GetProperty("bindings").EnumerateArray())
                {
                    InputAction target = asset.actions.Find(a => a.mapName == mapName && a.name == binding.GetProperty("action").GetString());
                    KeyCode? key = KeyOf(binding.GetProperty("path").GetString());
                    if (target == null || key == null) continue;
                    bool part = binding.TryGetProperty("isPartOfComposite", out JsonElement p) && p.GetBoolean();
                    target.Bind(part ? binding.GetProperty("name").GetString() : "", key.Value);
                }
            }
            return asset;
        }

        private static KeyCode? KeyOf(string path)
        {
            const string keyboard = "<Keyboard>/";
            // Only keyboard paths become bindings; gamepad, mouse and other device bindings in the
            // file are dropped, where Unity would bind them.
            if (path == null || !path.StartsWith(keyboard)) return null;
            string control = path.Substring(keyboard.Length);
            switch (control)
            {
                case "space": return KeyCode.Space;
                case "leftCtrl": return KeyCode.LeftControl;
                case "rightCtrl": return KeyCode.RightControl;
            }
            return Enum.TryParse(control, true, out KeyCode key) ? key : (KeyCode?)null;
        }
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
        }

        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal readonly string mapName;
        private readonly List<(string part, KeyCode key)> bindings = new List<(string, KeyCode)>();

        internal InputAction(string mapName, string name)
        {
            this.mapName = mapName;
            this.name = name;
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        internal void Bind(string part, KeyCode key) => bindings.Add((part, key));

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            enabledActions.Remove(this);
        }

        /// <summary>A button reads 1 while a bound key is held; a 2D-vector composite reads its normalized direction.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2))
            {
                var v = new Vector2(Held("right") - Held("left"), Held("up") - Held("down"));
                return (TValue)(object)(enabled ? v.normalized : Vector2.zero);
            }
            return (TValue)(object)(enabled ? Held("") : 0f);
        }

        private float Held(string part) => bindings.Exists(b => b.part == part && Input.GetKey(b.key)) ? 1f : 0f;

        /// <summary>Raises performed for each enabled action whose button went down this frame.</summary>
        internal static void DispatchPerformed()
        {
            // Only plain button bindings raise performed here, so an action read through a
            // 2D-vector composite never does, while Unity performs a value action each time its
            // value changes.
            foreach (InputAction action in enabledActions.ToArray())
                if (action.bindings.Exists(b => b.part == "" && Input.GetKeyDown(b.key)))
                    action.performed?.Invoke(new CallbackContext { action = action });
        }
    }
}
