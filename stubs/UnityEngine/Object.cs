// Stand-in for Unity's scene objects (UnityEngine.Object, GameObject, Component, MonoBehaviour,
// Transform, Camera): a scene graph kept in memory, no engine. The host (example/) calls
// Awake, Start, Update, LateUpdate and OnGUI itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Destroyed objects are only flagged; == is not overridden here, so unlike in Unity a
        /// destroyed object does not compare equal to null.
        /// </summary>
        internal bool flgDestroyed;
        protected string pszName = string.Empty;

        public virtual string name { get { return pszName; } set { pszName = value; } }

        /// <summary>
        /// Destruction takes effect at once in this stub, while Unity defers Destroy until the end
        /// of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                GameObject.hAllObjects.Remove(go);
                go.transform.SetParent(null, false);
                foreach (Component c in go.hComponents) c.flgDestroyed = true;
                foreach (Transform child in go.transform.hChildren.ToArray()) Destroy(child.gameObject);
            }
            Component comp = obj as Component;
            if (comp != null) comp.gameObject.hComponents.Remove(comp);
            obj.flgDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (GameObject go in GameObject.hAllObjects.ToArray())
            {
                if (go is T) result.Add(go as T);
                foreach (Component c in go.hComponents) if (c is T) result.Add(c as T);
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> hAllObjects = new List<GameObject>();
        internal List<Component> hComponents = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            hComponents.Add(transform);
            hAllObjects.Add(this);
        }

        /// <summary>
        /// Matches the exact name only; Unity's GameObject.Find also accepts a slash-separated
        /// path.
        /// </summary>
        public static GameObject Find(string name)
        {
            return hAllObjects.Find(go => go.name == name);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in hComponents) if (c is T) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in hComponents) if (c is T) result.Add((T)(object)c);
            return result.ToArray();
        }

        /// <summary>
        /// No Awake or OnEnable runs here, while Unity calls them during AddComponent.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            hComponents.Add(c);
            return c;
        }

        // 名前の一致するメソッドを全コンポーネントで呼ぶ
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in hComponents.ToArray())
            {
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60.0f;
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> hChildren = new List<Transform>();
        protected Quaternion hLocalRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;

        // 回転は正規化して保持する（ゼロは単位回転）
        public Quaternion localRotation
        {
            get { return hLocalRotation; }
            set { hLocalRotation = Quaternion.Normalize(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(LossyScale(), point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = LossyScale();
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        protected Vector3 LossyScale()
        {
            return parent == null ? localScale : Vector3.Scale(parent.LossyScale(), localScale);
        }

        /// <summary>
        /// worldPositionStays is ignored: the local values are kept, so the world pose can change,
        /// whereas Unity with true keeps the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent != null) parent.hChildren.Remove(this);
            parent = newParent;
            if (parent != null) parent.hChildren.Add(this);
        }

        public Transform GetChild(int index) { return hChildren[index]; }

        /// <summary>
        /// Searches direct children only, while Unity's Transform.Find also follows slash-separated
        /// paths.
        /// </summary>
        public Transform Find(string name)
        {
            return hChildren.Find(t => t.name == name);
        }

        public IEnumerator GetEnumerator() { return hChildren.ToArray().GetEnumerator(); }
    }
}
