// Stand-in for Unity's engine: objects, components and the scene they live in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        // Takes effect at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj != null) PlayerLoop.pendingDestroy.Add(obj);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.CloneTree(parent);
            copy.name += "(Clone)";
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.SceneObjects().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components).OfType<T>().ToArray();
        }

        internal object ShallowCopy() => MemberwiseClone();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        public bool activeSelf { get; private set; } = true;
        internal bool isAsset;
        public int layer;
        public Transform transform { get; internal set; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type type in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
            PlayerLoop.roots.Add(this);
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag here; Unity's SetActive also calls OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) PlayerLoop.behaviours.Add(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.SelfAndDescendants().Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => c != null);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // Finds active objects only, as Unity does.
        public static GameObject Find(string name) => PlayerLoop.SceneObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal GameObject CloneTree(Transform parent)
        {
            var copy = (GameObject)ShallowCopy();
            copy.isAsset = false;
            copy.components = new List<Component>();
            foreach (Component component in components.Where(c => !c.destroyed))
            {
                var made = (Component)component.ShallowCopy();
                made.gameObject = copy;
                copy.components.Add(made);
                if (made is Transform t)
                {
                    copy.transform = t;
                    t.children = new List<Transform>();
                    t.parent = null;
                }
                if (made is Renderer renderer) renderer.own = null;
                if (made is MonoBehaviour behaviour)
                {
                    behaviour.started = false;
                    PlayerLoop.behaviours.Add(behaviour);
                }
            }
            if (parent == null) PlayerLoop.roots.Add(copy);
            else copy.transform.SetParent(parent);
            foreach (Transform child in transform.children) child.gameObject.CloneTree(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: unlike Unity, changing it calls no OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.invokes.Add(new PlayerLoop.Invoke { target = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }
    }
}
