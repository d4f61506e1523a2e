// Stand-in for the engine's scene graph (UnityEngine): objects, components, behaviours and their
// messages, transforms, and the plain components that keep what is set (renderers, text, animator).
// No rendering: a renderer only holds its enabled flag and material.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		private static Object alive(Object o) { return (object)o == null || o.destroyed ? null : o; }

		public static bool operator ==(Object a, Object b) { return ReferenceEquals(alive(a), alive(b)); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return alive(o) != null; }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Only prefabs made by GameObject.Prefab: their builder makes the copy, woken before it returns.</summary>
		public static Object Instantiate(Object prefab) {
			return Instantiate(prefab, ((GameObject)prefab).transform.position, ((GameObject)prefab).transform.rotation);
		}

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation) {
			GameObject copy = ((GameObject)prefab).build();
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.SetActive(true);
			return copy;
		}

		public static void Destroy(Object o, float seconds = 0f) {
			// Takes only GameObjects: a component throws InvalidCastException here, while Unity's
			// Destroy removes just that component.
			Application.destroyAt((GameObject)o, Time.time + seconds);
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute {
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class HideInInspector : Attribute { }

	public class GameObject : Object {
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; private set; }
		public Transform transform { get; private set; }
		internal List<Component> components = new List<Component>();
		internal Func<GameObject> build;

		public GameObject(string name = "GameObject") {
			this.name = name;
			activeSelf = true;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Application.scene.Add(this);
		}

		/// <summary>A prefab that a level describes in code: outside the scene; Instantiate calls build,
		/// which returns the copy inactive, and wakes it.</summary>
		public static GameObject Prefab(string name, Func<GameObject> build) {
			GameObject prefab = new GameObject(name);
			Application.scene.Remove(prefab);
			prefab.build = build;
			return prefab;
		}

		public bool activeInHierarchy {
			get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Activating only sends Awake to behaviours not yet awoken; Unity also sends OnEnable on
		/// activation and OnDisable on deactivation, and neither ever happens here.
		/// </summary>
		public void SetActive(bool active) {
			activeSelf = active;
			if (activeInHierarchy)
				wake();
		}

		private void wake() {
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
				b.awake();
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.activeSelf)
					child.gameObject.wake();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds what [RequireComponent] asks for first; Awake runs at once on an active object.</summary>
		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!components.Any(c => r.type.IsInstanceOfType(c)))
					AddComponent(r.type);
			Component added = (Component)Activator.CreateInstance(type);
			added.gameObject = this;
			components.Add(added);
			if (activeInHierarchy && added is MonoBehaviour)
				((MonoBehaviour)added).awake();
			return added;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() {
			return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			// Any string works as a tag, and one that no object carries gives null, while Unity
			// throws for a tag missing from its tag list.
			return Application.scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		private static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		internal bool awoken, started;

		public void StartCoroutine(IEnumerator routine) { Application.startCoroutine(this, routine); }

		internal void awake() {
			if (!awoken) {
				awoken = true;
				send("Awake");
			}
		}

		/// <summary>Calls the message method of that name, private or not, declared here or in a base class.</summary>
		internal void send(string message) {
			string key = GetType().FullName + "." + message;
			MethodInfo m;
			if (!messages.TryGetValue(key, out m)) {
				for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[key] = m;
			}
			if (m != null)
				m.Invoke(this, null);
		}
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		/// <summary>Setting it keeps the world position and rotation.</summary>
		public Transform parent {
			get { return parentTransform; }
			// Local scale is left as it is, so the world scale changes with the new parent,
			// whereas Unity's parent setter also keeps the world scale.
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Transform root { get { return parent == null ? this : parent.root; } }
		public Transform GetChild(int i) { return children[i]; }

		public Vector3 position {
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		internal Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}

		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
	}

	public class Material {
		public Color color = Color.white;
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material = new Material();
		/// <summary>
		/// Both names reach one Material object; Unity's material property gives the renderer its
		/// own copy on first use, apart from sharedMaterial.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
	}

	public class Animator : Behaviour {
		private Dictionary<string, float> values = new Dictionary<string, float>();

		/// <summary>
		/// Stores the value at once and ignores dampTime and deltaTime; Unity moves the parameter
		/// towards the value over the damping time.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { values[name] = value; }
	}

	public class Camera : Behaviour {
		public static Camera main {
			get {
				return Application.scene.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
					.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
