// Stand-in for the Unity engine's rendering and URP's post-processing volumes (not the engine):
// nothing is drawn; the effects hold the values the scripts set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T value) { this.value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public ClampedFloatParameter(float value) : base(value) { }
    }

    public abstract class VolumeComponent { }

    public class VolumeProfile
    {
        readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent =>
            (component = components.OfType<T>().FirstOrDefault()) != null;

        /// <summary>Host side: adds an override to the profile.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }
    }

    public class Volume : Behaviour
    {
        VolumeProfile profileInstance;
        /// <summary>Made empty on first use when none is set, as in Unity.</summary>
        public VolumeProfile profile { get => profileInstance ??= new VolumeProfile(); set => profileInstance = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }

    public sealed class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f);
    }
}
