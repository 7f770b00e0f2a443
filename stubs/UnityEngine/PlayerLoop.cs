// Stand-in for Unity's engine: the scene and its frame loop, driven by the host program (the example).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal class Invoke
        {
            public MonoBehaviour target;
            public string method;
            public float next, rate;
        }

        internal static List<GameObject> roots = new();
        internal static List<MonoBehaviour> behaviours = new();
        internal static List<Invoke> invokes = new();
        internal static List<Object> pendingDestroy = new();
        static Dictionary<Collider, HashSet<Collider>> contacts = new();

        internal static void Reset()
        {
            roots = new();
            behaviours = new();
            invokes = new();
            pendingDestroy = new();
            contacts = new();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Input.held.Clear();
            Input.down.Clear();
            Input.mouseAxes.Clear();
            Input.fingers = new Touch[0];
            Application.quitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            PlayerPrefs.Forget();
        }

        // Every object below the roots, parents before their children, in the order they were made.
        internal static IEnumerable<GameObject> SceneObjects() => roots.ToArray().SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject);

        // Marks an object as an asset (a prefab): it is never started or updated, and Find does not see it.
        internal static void MakeAsset(GameObject gameObject) => gameObject.isAsset = true;

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        // One frame: Start for behaviours that have not started, Update, invokes, triggers, then destroys.
        internal static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> present = behaviours.ToList();
            foreach (MonoBehaviour b in present.Where(b => !b.started && Runs(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in present.Where(b => b.started && Runs(b))) Send(b, "Update");
            foreach (Invoke invoke in invokes.ToArray().Where(i => !i.target.destroyed))
            {
                while (Time.time >= invoke.next)
                {
                    Send(invoke.target, invoke.method);
                    invoke.next += invoke.rate;
                }
            }
            Triggers();
            DestroyPending();
        }

        // OnApplicationPause and OnApplicationQuit go to every behaviour on an active object.
        internal static void Broadcast(string message, params object[] arguments)
        {
            foreach (MonoBehaviour b in behaviours.ToList().Where(b => !b.destroyed && b.gameObject.activeInHierarchy)) Send(b, message, arguments);
        }

        static void Triggers()
        {
            List<Collider> colliders = Physics.Colliders().ToList();
            var now = new Dictionary<Collider, HashSet<Collider>>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                List<Box> own = trigger.Boxes().ToList();
                now[trigger] = colliders.Where(o => o != trigger && o.Boxes().Any(b => own.Any(t => t.Overlaps(b)))).ToHashSet();
            }
            foreach (var (trigger, touching) in now)
            {
                contacts.TryGetValue(trigger, out HashSet<Collider> before);
                foreach (Collider other in touching.Where(o => before == null || !before.Contains(o)))
                {
                    // Only OnTriggerEnter is sent, and only to the trigger's own object. Unity
                    // also sends it to the other object, sends OnTriggerStay and OnTriggerExit,
                    // and needs a Rigidbody on one of the two.
                    foreach (MonoBehaviour b in trigger.gameObject.components.OfType<MonoBehaviour>().Where(Runs).ToList()) Send(b, "OnTriggerEnter", other);
                }
            }
            contacts = now;
        }

        static void DestroyPending()
        {
            List<Object> doomed = pendingDestroy;
            pendingDestroy = new();
            // No OnDestroy message is sent, while Unity calls OnDestroy on destroyed behaviours.
            foreach (Object obj in doomed)
            {
                if (obj is GameObject gameObject)
                {
                    if (gameObject.transform.parent == null) roots.Remove(gameObject);
                    else gameObject.transform.parent.children.Remove(gameObject.transform);
                    foreach (Transform t in gameObject.transform.SelfAndDescendants())
                    {
                        t.gameObject.destroyed = true;
                        t.gameObject.components.ForEach(c => c.destroyed = true);
                    }
                }
                else if (obj is Component component)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
                obj.destroyed = true;
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        // Message methods are found by name, private or public, as Unity finds them.
        static void Send(MonoBehaviour target, string name, params object[] arguments)
        {
            var key = (target.GetType(), name + arguments.Length);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments.Length);
                methods[key] = method;
            }
            try
            {
                method?.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
