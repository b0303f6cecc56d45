// Stand-in for Unity's built-in components and assets (Unity can't be had here): no renderer and no audio output; Camera,
// AudioSource, Animator, renderers and materials keep their state, and art is a blank placeholder with a name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) => this.name = name;
    }

    public class Texture : Object { public int width, height; }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
        /// <summary>
        /// Any non-empty byte array counts as loaded in this stub and width and height stay as
        /// constructed, whereas Unity decodes PNG or JPG data, resizes the texture to the image and
        /// returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] bytes)
        {
            return bytes != null && bytes.Length > 0;
        }
    }

    public struct Rect
    {
        /// <summary>
        /// All four arguments are ignored here, unlike Unity's Rect, which stores its position and
        /// size.
        /// </summary>
        public Rect(float x, float y, float width, float height) { }
    }

    public class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(texture.name);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Material(string name) => this.name = name;
        public void SetFloat(string property, float value) => _floats[property] = value;
        public float GetFloat(string property) => _floats.TryGetValue(property, out var v) ? v : 0f;
    }

    public static class RenderSettings
    {
        public static Material skybox = new Material("Skybox");
    }

    public class Renderer : Component
    {
        private Material[] _materials = { new Material("Default-Material") };

        public Material material { get => _materials[0]; set => _materials[0] = value; }
        public Material[] materials { get => _materials.ToArray(); set => _materials = value.ToArray(); }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Engine.Find<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        // A pinhole camera with the screen's size: the screen point (x, y) at distance z in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var x = (position.x / Mathf.Max(1, Screen.width) - 0.5f) * 2 * half * Screen.width / Mathf.Max(1, Screen.height);
            var y = (position.y / Mathf.Max(1, Screen.height) - 0.5f) * 2 * half;
            return transform.TransformPoint(new Vector3(x, y, position.z));
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        // Stand-in-only: the one-shots this source has played, latest last.
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        /// <summary>
        /// isPlaying stays true until Stop in this stub, because no clip ever runs out, unlike
        /// Unity, where a non-looping clip stops playing at its end.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip oneShot) => oneShots.Add(oneShot);
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => oneShots.Add(oneShot);
    }

    public class Avatar : Object { }
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class AnimationClip : Object
    {
        public AnimationClip(string name) => this.name = name;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public bool applyRootMotion;
        public Avatar avatar;
        public RuntimeAnimatorController runtimeAnimatorController;
        // The current state on layer 0, set by Play; a new animator stands in its default state.
        public string state = "Idle";
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        /// <summary>
        /// Triggers stay set until ResetTrigger here, since no transition ever consumes them as
        /// Unity's transitions do.
        /// </summary>
        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);
        // Stand-in-only: whether a trigger is set and not yet reset.
        public bool IsTriggerSet(string name) => _triggers.Contains(name);
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) =>
            _floats[name] = dampTime <= 0 ? value : Mathf.Lerp(GetFloat(name), value, Mathf.Clamp01(deltaTime / dampTime));
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            string.IsNullOrEmpty(state) ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = new AnimationClip(state) } };
    }
}
