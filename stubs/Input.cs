// Stand-in for the Unity engine's legacy Input and for the Input System package (not the engine):
// the host presses and releases keys and actions and sets their values between frames.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode { Space = 32, LeftShift = 304, LeftControl = 306 }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>Host side: the axis keeps this value until set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>Host side: GetKeyDown is true in the next frame only.</summary>
        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }

        internal static void EndFrame() { down.Clear(); up.Clear(); }

        internal static void Reset()
        {
            axes.Clear(); held.Clear(); down.Clear(); up.Clear();
            InputSystem.InputSystem.actions = null;
            Keyboard.current = new Keyboard();
        }
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }
    }

    public class InputActionAsset
    {
        readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>Reads the actions of every map in an .inputactions file; bindings are left to the host.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonElement map in doc.RootElement.GetProperty("maps").EnumerateArray())
                foreach (JsonElement action in map.GetProperty("actions").EnumerateArray())
                    asset.actions.Add(new InputAction(action.GetProperty("name").GetString()));
            return asset;
        }

        /// <summary>Null for an action the asset lacks.</summary>
        public InputAction FindAction(string actionNameOrId) =>
            actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, System.StringComparison.OrdinalIgnoreCase));
    }

    public class InputAction
    {
        Vector2 value;
        bool pressed;
        int pressFrame = -1;

        public InputAction(string name) { this.name = name; }
        public string name { get; }

        public T ReadValue<T>() where T : struct => (T)(object)value;
        public bool IsPressed() => pressed;
        /// <summary>Only in the frame of the press.</summary>
        public bool triggered => pressFrame == Time.frameCount;

        /// <summary>Host side, between frames.</summary>
        public void Press() { pressed = true; pressFrame = Time.frameCount; }
        public void Release() => pressed = false;
        public void SetValue(Vector2 v) => value = v;
    }

    public class KeyControl
    {
        int pressFrame = -1;
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;
        /// <summary>Host side, between frames.</summary>
        public void Press() => pressFrame = Time.frameCount;
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();
        public readonly KeyControl tabKey = new KeyControl();
    }
}
