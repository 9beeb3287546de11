// Stand-in for Unity (UnityEngine), not the engine: objects, components, transforms and the
// MonoBehaviour messages, just what the project's scripts and the example call. No rendering.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        //Clones a GameObject with its children and components, into the running scene
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = ((GameObject)original).Clone(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Removes the object at once and accepts only a GameObject, so a component throws on the
        /// cast. Unity defers destruction to the end of the frame and also destroys components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Unload((GameObject)obj);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Sets only the flag; Unity would also call OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Awake is not called here but at the next Engine.Step, whereas Unity calls it at once
        /// when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        //The object itself included
        public T[] GetComponentsInChildren<T>() where T : class => SelfAndChildren().SelectMany(g => g.components.OfType<T>()).ToArray();

        //Calls the method on every MonoBehaviour of the object that has it, disabled ones too
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored; under RequireReceiver Unity logs an error when
            // nothing receives the message.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.Call(methodName, value);
            }
        }

        internal IEnumerable<GameObject> SelfAndChildren() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.SelfAndChildren()));

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name) { layer = layer, activeSelf = activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                copy.components.Add(component.CloneTo(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        //Unity 4 shortcut
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);

        internal Component CloneTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            if (copy is MonoBehaviour behaviour) { behaviour.awoken = behaviour.started = false; }
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        //Runs to the first yield now, then on from the frames
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Resume()) { Engine.coroutines.Add(coroutine); }
            return coroutine;
        }

        //Messages are called by name, private methods included
        internal void Call(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int frame;

        //False once the routine has ended
        internal bool Resume()
        {
            if (!routine.MoveNext()) { return false; }
            resumeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            frame = Time.frameCount;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
