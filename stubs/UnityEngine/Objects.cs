// Stand-in for the Unity engine (not the engine itself): objects and their hierarchy, transform space,
// instantiation and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = a, aliveB = b;
            return aliveA == aliveB && (!aliveA || ReferenceEquals(a, b));
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object Copy() => (Object)MemberwiseClone();

        /// <summary>Deep-copies the GameObject (or the component's GameObject) with its children and
        /// components; references into the copied hierarchy point at the copies.</summary>
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, copies);
            foreach (Object clone in copies.Values)
            {
                for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only fields that hold an Object directly are pointed at the copies;
                        // references inside arrays or lists still point at the originals, whereas
                        // Unity remaps those within the copied hierarchy too.
                        if (field.GetValue(clone) is Object target && copies.TryGetValue(target, out Object mapped))
                        {
                            field.SetValue(clone, mapped);
                        }
                    }
                }
            }
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return (T)copies[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            copies[source] = copy;
            Transform transform = copy.transform;
            copies[source.transform] = transform;
            transform.localPosition = source.transform.localPosition;
            transform.localRotation = source.transform.localRotation;
            transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.GetRange(1, source.components.Count - 1))
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // whereas Unity's Instantiate carries only serialized fields and leaves the rest
                // at their defaults.
                Component clone = (Component)component.Copy();
                clone.gameObject = copy;
                clone.Cloned();
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copies).transform.SetParent(transform, false);
            }
            return copy;
        }

        /// <summary>Takes a GameObject out of its parent, or a component off its GameObject; either then
        /// compares equal to null.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once here: the object leaves its parent and compares
            // equal to null immediately, whereas Unity defers Destroy until after the current
            // update loop.
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                MarkDestroyed(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            gameObject.components.ForEach(c => c.destroyed = true);
            gameObject.transform.children.ForEach(c => MarkDestroyed(c.gameObject));
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            isAsset = Engine.buildingAsset;
            if (!isAsset)
            {
                Engine.objects.Add(this);
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Switching a GameObject off resets the state of its animators, as Unity does.</summary>
        public void SetActive(bool value)
        {
            if (!value)
            {
                components.ForEach(c => (c as Animator)?.ResetState());
            }
            active = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // No Awake or OnEnable is sent when the component is added, unlike Unity, which calls
            // Awake on AddComponent for an active GameObject.
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>Components of active GameObjects only, depth first, as Unity does by default.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, List<T> found)
        {
            if (gameObject.active)
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is T match)
                    {
                        found.Add(match);
                    }
                }
                gameObject.transform.children.ForEach(c => Collect(c.gameObject, found));
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal virtual void Cloned()
        {
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting the parent keeps the world position and rotation, as Unity does.</summary>
        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation) * ((parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }
}
