// A plain stand-in for the engine, written from the scripts' calls: objects, the hierarchy,
// components, behaviours and their coroutines. It draws nothing; EngineHost runs it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // Takes effect at the end of the frame, as in the engine.
        public static void Destroy(Object obj)
        {
            if (obj) EngineHost.pendingDestroy.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineHost.Clone(original, parent);
        }

        // A destroyed object compares equal to null.
        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object does not equal null here. In
        /// Unity, Equals follows == and does count a destroyed object as null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, new Type[0]) { }

        // Listing typeof(RectTransform) makes it a UI object.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineHost.roots.Add(this);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Components named by RequireComponent are not added here, and the Transform is never
        /// swapped for a RectTransform. Unity adds required components, and it gives UI components
        /// a RectTransform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                EngineHost.Enable(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found && !component.destroyed) return found;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        // Active objects only.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            if (GetComponent<T>() is T found) return found;
            foreach (Transform child in transform.children)
                if (child.gameObject.GetComponentInChildren<T>() is T inChild) return inChild;
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy) EngineHost.Activate(this, !wasActive);
        }

        public static GameObject Find(string name) => EngineHost.Find(name, true);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        // No rotation: the parent's position plus the local one.
        public Vector3 position => parentTransform is null ? localPosition : parentTransform.position + localPosition;

        /// <summary>
        /// Setting the parent keeps localPosition, so the world position moves with the new parent.
        /// Unity keeps the world position and changes the local one instead.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                if (parentTransform is null) EngineHost.roots.Remove(gameObject);
                else parentTransform.children.Remove(this);
                parentTransform = value;
                if (value is null) EngineHost.roots.Add(gameObject);
                else value.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        // Runs at once up to the first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            EngineHost.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in EngineHost.coroutines.ToArray())
                if (coroutine.owner == this) coroutine.Stop();
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waitingOn;
        private double until;
        private int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Resumes no sooner than the next frame.
        internal bool Ready => EngineHost.frameCount > yieldFrame && waitingOn switch
        {
            WaitForSeconds _ => EngineHost.time >= until - 1e-6,
            WaitForSecondsRealtime _ => EngineHost.unscaledTime >= until - 1e-6,
            Coroutine inner => inner.done,
            _ => true
        };

        internal void Step()
        {
            while (!done)
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception e) { Debug.LogError(e.ToString()); more = false; }

                // Stopped from inside its own step.
                if (done) return;
                if (!more)
                {
                    Finish();
                    return;
                }

                waitingOn = routine.Current;
                yieldFrame = EngineHost.frameCount;
                if (waitingOn is WaitForSeconds scaled) until = EngineHost.time + scaled.seconds;
                else if (waitingOn is WaitForSecondsRealtime real) until = EngineHost.unscaledTime + real.seconds;
                else if (waitingOn is Coroutine inner && inner.done) continue;
                return;
            }
        }

        internal void Stop()
        {
            done = true;
            EngineHost.coroutines.Remove(this);
        }

        // A coroutine yielding this one goes on at once.
        private void Finish()
        {
            Stop();
            foreach (Coroutine waiter in EngineHost.coroutines.ToArray())
                if (waiter.waitingOn == this && !waiter.done) waiter.Step();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
}
