// Stand-in for the Unity engine's animation, sound, physics and gizmo parts. It is also the
// renderer and the sound device: sounds and gizmos are one line each on standard output, and
// clips are blank placeholders with a name and a length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1 }

    public class AnimationClip : Object
    {
        public float length;

        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public bool enabled;
        public int layer;
        public float speed = 1;
    }

    public class Animation : Component
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public WrapMode wrapMode;

        readonly List<string> played = new List<string>();
        int playedFrame = -1;

        // Not a Unity member: the clips that Play or CrossFade started in the latest frame that
        // started any, joined by "+".
        public string playing => string.Join("+", played);

        public AnimationState this[string name] => name != null && states.TryGetValue(name, out AnimationState state) ? state : null;

        public void AddClip(AnimationClip clip, string newName) =>
            states[newName] = new AnimationState { clip = clip, name = newName };

        /// <summary>
        /// Only enables the named state; Unity's Play also stops the other animations on its layer,
        /// which this stub leaves enabled.
        /// </summary>
        public void Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return;
            state.enabled = true;
            if (playedFrame != Engine.frameCount)
                played.Clear();
            playedFrame = Engine.frameCount;
            played.Remove(animation);
            played.Add(animation);
        }

        /// <summary>
        /// The fade length is ignored and the clip starts at once, while Unity blends it in over
        /// fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);
    }

    public class AudioClip : Object
    {
        public float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public float maxDistance = 500;

        public void Play() => Engine.Log("Play sound " + clip?.name + " at " + transform.position);

        /// <summary>
        /// Empty in this stub, unlike Unity, where Stop halts playback.
        /// </summary>
        public void Stop()
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) =>
            Engine.Log("Play sound " + clip.name + " at " + position);
    }

    // Colliders are spheres of this radius at their transform.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public class SphereCollider : Collider
    {
    }

    public class CharacterController : Collider
    {
        public Vector3 velocity { get; private set; }

        /// <summary>
        /// Moves with no gravity or collisions, unlike Unity's SimpleMove, which applies gravity.
        /// </summary>
        public void SimpleMove(Vector3 speed)
        {
            velocity = new Vector3(speed.x, 0, speed.z);
            transform.position = transform.position + velocity * Time.deltaTime;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public static class Physics
    {
        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out RaycastHit _);

        // The nearest collider on the segment; one that holds the start point is ignored.
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            Vector3 d = end - start;
            float a = Vector3.Dot(d, d), nearest = float.MaxValue;
            foreach (Collider collider in Engine.All<Collider>())
            {
                Vector3 m = start - collider.transform.position;
                float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - collider.radius * collider.radius;
                if (c <= 0 || a == 0 || b * b - a * c < 0)
                    continue;
                float t = (-b - (float)Math.Sqrt(b * b - a * c)) / a;
                if (t >= 0 && t <= 1 && t < nearest)
                {
                    nearest = t;
                    hitInfo.transform = collider.transform;
                }
            }
            return hitInfo.transform != null;
        }
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius) =>
            Engine.Log("Gizmo " + color + " wire sphere at " + center + " radius " + radius);
    }
}
