// Stand-in for the Unity engine's scene, objects, components, coroutines and messages. It runs
// scripts as the engine would, frame by frame; Engine (not a Unity class) starts a fresh scene
// and runs its frames, and writes the engine's visible effects to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Engine
    {
        public const float FrameTime = 0.02f;
        public static int frameCount { get; private set; }
        internal static float time;
        /// <summary>
        /// Seeded with 0, and reseeded for each new scene, so random draws repeat from run to run;
        /// Unity seeds its generator randomly at startup.
        /// </summary>
        internal static System.Random random = new System.Random(0);
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        public static void NewScene()
        {
            frameCount = 0;
            time = 0;
            random = new System.Random(0);
            objects.Clear();
            pending.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
        }

        // One frame: new scripts get Awake, Main and Start, then waiting coroutines resume, then
        // the objects whose Destroy is due are removed.
        public static void Frame()
        {
            frameCount++;
            time = (float)(frameCount * (double)FrameTime);
            // Unlike Unity, which calls Awake as soon as a script is added and calls Update every
            // frame, this stub waits for the next Frame to call Awake and never calls Update.
            List<MonoBehaviour> starting = pending.ToList();
            pending.Clear();
            foreach (MonoBehaviour script in starting.Where(s => s))
            {
                Call(script, "Awake", null);
                Call(script, "Main", null);
            }
            foreach (MonoBehaviour script in starting.Where(s => s))
            {
                if (Call(script, "Start", null) is IEnumerator routine)
                    script.StartCoroutine(routine);
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.Ready())
                    coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToList())
            {
                if (entry.Value <= time + 1e-4f)
                {
                    destroyQueue.Remove(entry);
                    Remove(entry.Key);
                }
            }
        }

        internal static void Log(string line) => Console.WriteLine(line);

        internal static IEnumerable<T> All<T>() =>
            objects.Where(o => o && o.active).SelectMany(o => o.components).OfType<T>().ToList();

        static MethodInfo Method(MonoBehaviour target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        // Passes the value when the method takes one.
        static object Invoke(MonoBehaviour target, MethodInfo info, object value) =>
            info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, info.GetParameters().Length == 1 ? new[] { value } : null, null);

        internal static object Call(MonoBehaviour target, string method, object value)
        {
            MethodInfo info = Method(target, method);
            return info == null ? null : Invoke(target, info, value);
        }

        // Calls the method on every script of the objects; a coroutine method is started.
        internal static void Send(string kind, IEnumerable<GameObject> targets, string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour script in targets.Where(o => o).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                MethodInfo info = script ? Method(script, method) : null;
                if (info == null)
                    continue;
                received = true;
                if (Invoke(script, info, value) is IEnumerator routine)
                    script.StartCoroutine(routine);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Log(kind + " " + method + " has no receiver!");
        }

        internal static void Remove(Object obj)
        {
            if (!obj)
                return;
            Log("Destroy " + obj.name);
            if (obj is GameObject go)
            {
                if (go.transform.parent)
                    go.transform.parent.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component component in go.components)
                component.destroyed = true;
            foreach (Transform child in go.transform.children)
                MarkDestroyed(child.gameObject);
        }
    }

    public static class Time
    {
        public static float time => Engine.time;
        /// <summary>
        /// Always one fixed step of 0.02 seconds, whereas Unity's value is the real time of the
        /// last frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
    }

    public static class Random
    {
        public static int Range(int min, int max) => max <= min ? min : Engine.random.Next(min, max);
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = !a, bGone = !b;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject can be cloned here, while Unity's Instantiate also takes a
            // component. Component fields are copied as they are, so references to the original's
            // children are not redirected to the clone's as Unity does.
            GameObject clone = Clone((GameObject)original);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Log("Instantiate " + clone.name + " at " + position);
            return clone;
        }

        static GameObject Clone(GameObject original)
        {
            GameObject clone = new GameObject(original.name) { tag = original.tag, active = original.active };
            foreach (Component component in original.components.Where(c => !(c is Transform)))
                clone.Attach((Component)component.MemberwiseClone());
            foreach (Transform child in original.transform.children)
            {
                Transform copy = Clone(child.gameObject).transform;
                copy.parent = clone.transform;
                copy.localPosition = child.localPosition;
                copy.localRotation = child.localRotation;
            }
            return clone;
        }

        // The object is removed, and its coroutines stop, at the end of the frame t seconds on.
        public static void Destroy(Object obj, float t = 0f) =>
            Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        public static Object[] FindObjectsOfType(Type type) =>
            Engine.All<Component>().Where(type.IsInstanceOfType).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool active = true;
        internal List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
                Engine.pending.Add(script);
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!GetComponent(required.m_Type0))
                    AddComponent(required.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(componentType);
            Attach(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// A tag that no object carries gives null, as in Unity. An undefined tag also gives null
        /// here, where Unity throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.objects.FirstOrDefault(o => o && o.active && o.tag == tag);

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in transform.children)
                child.gameObject.SetActiveRecursively(state);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            Engine.Send("SendMessage", new[] { this }, methodName, value, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            Engine.Send("BroadcastMessage", Descendants(), methodName, parameter, options);

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = transform; t; t = t.parent)
                chain.Add(t.gameObject);
            Engine.Send("SendMessageUpwards", chain, methodName, value, options);
        }

        IEnumerable<GameObject> Descendants() =>
            new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Descendants()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Animation animation => (Animation)GetComponent(typeof(Animation));
        public AudioSource audio => (AudioSource)GetComponent(typeof(AudioSource));

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessage(methodName, value, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.BroadcastMessage(methodName, parameter, options);

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessageUpwards(methodName, value, options);
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        // Setting the parent keeps the world position and rotation, as Unity does.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : parentTransform.rotation.Inverse() * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        /// <summary>
        /// The stub has no scale, so points are only rotated and moved; Unity also applies the
        /// transform's scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => rotation.Inverse() * (point - position);

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        /// <summary>
        /// Matches only a direct child's name; Unity also accepts a slash-separated path to deeper
        /// children.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName, object value = null) =>
            StartCoroutine((IEnumerator)Engine.Call(this, methodName, value));

        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Runs its routine up to each yield; it stops when its script is destroyed.
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        object waitFor;
        float resumeAt;
        int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready()
        {
            if (done || lastFrame >= Engine.frameCount)
                return false;
            if (waitFor is Coroutine inner)
                return inner.done;
            return !(waitFor is WaitForSeconds) || Time.time >= resumeAt - 1e-4f;
        }

        internal void Step()
        {
            if (done)
                return;
            // Only destruction stops a coroutine here; Unity also stops it when the object is
            // deactivated.
            if (!owner)
            {
                done = true;
                return;
            }
            lastFrame = Engine.frameCount;
            if (!routine.MoveNext())
            {
                done = true;
                foreach (Coroutine waiting in Engine.coroutines.Where(c => c.waitFor == this).ToList())
                    waiting.Step();
                return;
            }
            waitFor = routine.Current;
            if (waitFor is WaitForSeconds wait)
                resumeAt = Time.time + wait.seconds;
        }
    }
}
