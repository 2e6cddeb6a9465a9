// A plain stand-in for the Unity engine, written for this project: sound, animation, renderers and
// the camera hold plain state; what is played or set is printed, as the speakers and screen would show it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            if (isPlaying) EngineHost.Show($"[sound] {name}: {clip.name}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            if (isPlaying) EngineHost.Show($"[sound] {name}: {clip.name} stops");
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip) => EngineHost.Show($"[sound] {name}: {clip.name}");
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetTrigger(string name) => Set(name, true, true);
        public void SetBool(string name, bool value) => Set(name, value);
        public void SetInteger(string name, int value) => Set(name, value);
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is true;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

        /// <summary>
        /// Any name is stored here, where Unity sets only parameters that its controller defines
        /// and warns about others; a trigger here also stays true, not reset when a transition uses
        /// it.
        /// </summary>
        void Set(string parameter, object value, bool trigger = false)
        {
            if (!trigger && parameters.TryGetValue(parameter, out object old) && old.Equals(value)) return;
            parameters[parameter] = value;
            EngineHost.Show($"[animation] {name}: {parameter} = {value}");
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }
}
