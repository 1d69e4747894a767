// Stand-in for the Unity engine (not the engine itself): the frame loop, MonoBehaviour messages,
// coroutines, Time and Input. The host part calls Engine.Frame for each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool buildingAsset;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static int frameCount;

        /// <summary>One frame: Time advances, then Start (once) and Update, each animator's step,
        /// LateUpdate, and the coroutines that are due; a mouse release lasts one frame.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            objects.RemoveAll(o => o.destroyed);
            List<Component> live = new List<Component>();
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.activeInHierarchy)
                {
                    live.AddRange(gameObject.components);
                }
            }
            // Only Start, Update and LateUpdate are sent in this loop; unlike Unity, no Awake,
            // OnEnable or OnDisable reaches a behaviour here.
            foreach (MonoBehaviour behaviour in Running<MonoBehaviour>(live))
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    SendMessage(behaviour, "Start");
                }
                SendMessage(behaviour, "Update");
            }
            foreach (Animator animator in Running<Animator>(live))
            {
                animator.Update(deltaTime);
            }
            foreach (MonoBehaviour behaviour in Running<MonoBehaviour>(live))
            {
                SendMessage(behaviour, "LateUpdate");
            }
            coroutines.RemoveAll(c => c.done);
            // Coroutines resume after LateUpdate in this stub, whereas Unity resumes a coroutine
            // waiting on null or WaitForSeconds after Update and before LateUpdate.
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // A coroutine whose owner's GameObject is inactive is skipped and picks up again
                // once the object is active, unlike Unity, which stops coroutines when their
                // GameObject is deactivated.
                if (coroutine.owner && coroutine.owner.gameObject.activeInHierarchy && coroutine.frame != frameCount)
                {
                    coroutine.Step();
                }
            }
            Input.releasedButtons.Clear();
        }

        /// <summary>Destroys every object of the scene and ends every coroutine.</summary>
        public static void Clear()
        {
            Array.ForEach(objects.ToArray(), Object.Destroy);
            coroutines.Clear();
        }

        private static IEnumerable<T> Running<T>(List<Component> components) where T : Behaviour
        {
            foreach (Component component in components)
            {
                if (component is T behaviour && behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    yield return behaviour;
                }
            }
        }

        /// <summary>Calls a message method, public or private, as Unity does.</summary>
        internal static void SendMessage(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void Cloned()
        {
            started = false;
        }

        /// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.owner = this;
            coroutine.stack.Push(routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        internal int frame;

        private bool Due => wait switch
        {
            WaitForSeconds seconds => Time.time >= seconds.until,
            AsyncOperation operation => operation.isDone,
            Coroutine coroutine => coroutine.done,
            _ => true,
        };

        internal void Step()
        {
            frame = Engine.frameCount;
            if (done || !Due)
            {
                return;
            }
            while (true)
            {
                IEnumerator routine = stack.Peek();
                if (!routine.MoveNext())
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    if (done)
                    {
                        return;
                    }
                    continue;
                }
                if (routine.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = routine.Current;
                if (wait is WaitForSeconds seconds)
                {
                    seconds.until = Time.time + seconds.seconds;
                }
                return;
            }
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, so a coroutine that yields an AsyncOperation goes on at its
        /// next step, unlike Unity, where isDone stays false until the operation finishes.
        /// </summary>
        public virtual bool isDone => true;
    }

    /// <summary>Set by the host part; Engine.Frame advances time.</summary>
    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    /// <summary>Set by the host part: buttons and keys held, and buttons released this frame.</summary>
    public static class Input
    {
        public static readonly HashSet<int> heldButtons = new HashSet<int>();
        public static readonly HashSet<int> releasedButtons = new HashSet<int>();
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetMouseButton(int button) => heldButtons.Contains(button);
        public static bool GetMouseButtonUp(int button) => releasedButtons.Contains(button);
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public enum KeyCode
    {
        None,
        /// <summary>
        /// Tab has the value 1 here, unlike Unity, where it is 9, so integer casts to or from
        /// KeyCode give other results.
        /// </summary>
        Tab,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The limits are dropped; Unity's RangeAttribute keeps them in its public min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }
}
