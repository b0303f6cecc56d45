// Stand-in for the Post Processing Stack v2 package, which can't be had here without Unity: profiles and volumes keep their settings, nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class BoolParameter : ParameterOverride<bool> { }

    public class PostProcessEffectSettings : Object
    {
        /// <summary>
        /// Starts true here, whereas the package's field starts false and AddSettings turns it on,
        /// so only effects not made by AddSettings differ.
        /// </summary>
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public sealed class Bloom : PostProcessEffectSettings { }
    public sealed class ColorGrading : PostProcessEffectSettings { }
    public sealed class DepthOfField : PostProcessEffectSettings { }
    public sealed class Vignette : PostProcessEffectSettings { }
    public sealed class Grain : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = (T)settings.FirstOrDefault(s => s != null && s.GetType() == typeof(T));
            return outSetting != null;
        }

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (settings.Any(s => s != null && s.GetType() == typeof(T))) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (T)Activator.CreateInstance(typeof(T));
            effect.name = typeof(T).Name;
            settings.Add(effect);
            return effect;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }
}
