// Stand-in for the Unity engine (UnityEngine), not the engine: objects, components, the scene and
// the lifecycle as Unity runs them, so that the game's scripts run outside Unity.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Copies the object with its children and components, as Unity copies a prefab. A copied
        /// component keeps what Unity's serializer keeps, its public fields, with references into
        /// the copied hierarchy pointed at the copies; its other fields are as a new component has them.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : original as GameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = source.Copy(null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, copies);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.AwakeActive();
            return component != null ? (T)(object)copy.components[source.components.IndexOf(component)] : (T)(object)copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && IsKept(field.FieldType))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), copies));
                    }
                }
            }
        }

        /// <summary>
        /// Values, strings, engine objects, lists of them and the game's serializable classes.
        /// </summary>
        private static bool IsKept(Type type)
        {
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                return IsKept(element);
            }
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || ((type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            Object copy;
            if (value is Object)
            {
                return copies.TryGetValue((Object)value, out copy) ? copy : value;
            }
            if (value is System.Collections.IList)
            {
                System.Collections.IList source = (System.Collections.IList)value;
                System.Collections.IList list = value is Array ? Array.CreateInstance(value.GetType().GetElementType(), source.Count) : (System.Collections.IList)Activator.CreateInstance(value.GetType());
                for (int i = 0; i < source.Count; i++)
                {
                    object item = CopyValue(source[i], copies);
                    if (value is Array)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            if (value == null || value.GetType().IsValueType || value is string)
            {
                return value;
            }
            object instance = Activator.CreateInstance(value.GetType());
            CopyFields(value, instance, copies);
            return instance;
        }

        /// <summary>
        /// Destroys at once, where Unity waits for the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + ((Transform)obj).gameObject.name + "'.");
            }
            else if (obj is Component)
            {
                ((Component)obj).gameObject.RemoveComponent((Component)obj);
            }
            else if (obj is GameObject)
            {
                ((GameObject)obj).Destroy();
            }
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// Every live object of the scene, in creation order.
        /// </summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            this.transform = this.attach(new Transform());
            all.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            this.activeSelf = value;
            this.AwakeActive();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = this.attach(new T());
            // Unity's serializer gives null public fields of serializable classes a new instance.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                if (field.GetValue(component) == null && (type.Attributes & TypeAttributes.Serializable) != 0 && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
            if (this.activeInHierarchy)
            {
                (component as MonoBehaviour)?.Awaken();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return this.components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Searches this object first, then its children depth first. Interfaces are found too.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = this.GetComponent<T>();
            foreach (Transform child in this.transform.children)
            {
                if (found == null)
                {
                    found = child.gameObject.GetComponentInChildren<T>();
                }
            }
            return found;
        }

        private T attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        /// <summary>
        /// Awake runs once, when the object is first active in the hierarchy.
        /// </summary>
        internal void AwakeActive()
        {
            if (!this.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in this.components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Awaken();
            }
            foreach (Transform child in this.transform.children.ToList())
            {
                child.gameObject.AwakeActive();
            }
        }

        /// <summary>
        /// Copies the hierarchy with new components, and notes each copy against its original.
        /// </summary>
        internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(this.name) { activeSelf = this.activeSelf };
            copies[this] = copy;
            copies[this.transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = this.transform.localPosition;
            copy.transform.rotation = this.transform.rotation;
            copy.transform.localScale = this.transform.localScale;
            foreach (Component component in this.components.Skip(1))
            {
                copies[component] = copy.attach((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (Transform child in this.transform.children)
            {
                child.gameObject.Copy(copy.transform, copies);
            }
            return copy;
        }

        internal void RemoveComponent(Component component)
        {
            component.destroyed = true;
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.awoken)
            {
                behaviour.Send("OnDestroy");
            }
            this.components.Remove(component);
        }

        internal void Destroy()
        {
            this.destroyed = true;
            foreach (Transform child in this.transform.children.ToList())
            {
                child.gameObject.Destroy();
            }
            foreach (Component component in this.components.ToList())
            {
                this.RemoveComponent(component);
            }
            this.transform.SetParent(null);
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return this.gameObject.GetComponentInChildren<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;

        internal bool started;

        internal void Awaken()
        {
            if (!this.awoken)
            {
                this.awoken = true;
                this.Send("Awake");
            }
        }

        /// <summary>
        /// Calls the message method of the most derived class that declares it, at any access
        /// level, as Unity does.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = this.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return this.parent == null ? this.localPosition : this.parent.position + this.localPosition; }
            set { this.localPosition = this.parent == null ? value : value - this.parent.position; }
        }

        /// <summary>
        /// Keeps the world position, as Unity does by default.
        /// </summary>
        public void SetParent(Transform parent)
        {
            Vector3 world = this.position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            this.position = world;
        }
    }

    /// <summary>
    /// Plays the host's part, which Unity's player loop has: runs frames of the scene and clears it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// One frame: Start once before a behaviour's first Update, then Update on every active
        /// behaviour. Tweens move in the Update of their own runner.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && !b.destroyed))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.destroyed))
            {
                behaviour.Send("Update");
            }
        }

        /// <summary>
        /// Destroys every object and sets the clock back, as loading an empty scene at start-up.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToList())
            {
                if (!gameObject.destroyed)
                {
                    Object.Destroy(gameObject);
                }
            }
            Time.time = 0;
        }
    }
}
