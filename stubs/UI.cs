// Stand-in for UnityEvents, UGUI, TextMeshPro and scene management (not the engine): controls hold
// their values and call their listeners; nothing is drawn and no scene file is loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>
    /// In Unity, Sprite is in the UnityEngine namespace, not UnityEngine.UI as here.
    /// </summary>
    public sealed class Sprite : Object { }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    /// <summary>Setting a new value calls onValueChanged, as in Unity.</summary>
    public class ValueControl<T> : Behaviour
    {
        T current;
        public UnityEvent<T> onValueChanged = new UnityEvent<T>();

        protected T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(value, current)) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : ValueControl<float>
    {
        public float minValue, maxValue = 1f;
        public float value { get => Value; set => Value = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class Toggle : ValueControl<bool>
    {
        public bool isOn { get => Value; set => Value = value; }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.UI.ValueControl<int>
    {
        public readonly List<string> options = new List<string>();
        public int value { get => Value; set => Value = value; }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> newOptions) => options.AddRange(newOptions);
        /// <summary>
        /// Has an empty body in this stub; in TextMeshPro it updates the caption to show the
        /// selected option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class AsyncOperation { }

    /// <summary>No scene files exist: each load and unload is recorded for the host.</summary>
    public static class SceneManager
    {
        public static readonly List<string> log = new List<string>();

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            log.Add((mode == LoadSceneMode.Additive ? "load additive " : "load ") + sceneName);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            log.Add("unload " + sceneName);
            return new AsyncOperation();
        }
    }
}
