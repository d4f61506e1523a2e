// Stand-in for the engine's host side (UnityEngine): the frame loop, level loading, time, input,
// cursor, saved settings, ray casts against box colliders and a nav mesh over the walkable ground.
// The program that starts the game registers the levels and calls Application.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Application {
		internal static List<GameObject> scene = new List<GameObject>();
		private static List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
		private static List<KeyValuePair<GameObject, float>> doomed = new List<KeyValuePair<GameObject, float>>();
		private static List<Routine> routines = new List<Routine>();
		private static int pendingLevel = -1;
		private static int frame;

		private class Routine {
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wake;
			public int frame;
		}

		public static int loadedLevel { get; private set; }

		public static void AddLevel(string name, Action build) { levels.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void LoadLevel(string name) { LoadLevel(levels.FindIndex(l => l.Key == name)); }
		/// <summary>Carried out after the frame: every object destroyed, then the level built.</summary>
		public static void LoadLevel(int index) { pendingLevel = index; }

		internal static void destroyAt(GameObject o, float time) { doomed.Add(new KeyValuePair<GameObject, float>(o, time)); }

		internal static void startCoroutine(MonoBehaviour owner, IEnumerator body) {
			Routine r = new Routine { owner = owner, body = body };
			if (step(r))
				routines.Add(r);
		}

		private static bool step(Routine r) {
			if (!r.body.MoveNext())
				return false;
			WaitForSeconds w = r.body.Current as WaitForSeconds;
			r.wake = Time.time + (w != null ? w.seconds : 0f);
			r.frame = frame;
			return true;
		}

		private static bool runs(MonoBehaviour b) { return b.enabled && b.gameObject.activeInHierarchy; }

		public static void RunFrame() {
			frame++;
			Time.advance();
			MonoBehaviour[] behaviours = scene.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
			foreach (MonoBehaviour b in behaviours)
				if (runs(b) && !b.started) {
					b.started = true;
					b.send("Start");
				}
			foreach (string message in new[] { "Update", "LateUpdate" })
				foreach (MonoBehaviour b in behaviours)
					if (runs(b))
						b.send(message);
			foreach (Routine r in routines.ToArray())
				if (!r.owner.gameObject.activeInHierarchy)
					routines.Remove(r);
				else if (r.frame < frame && Time.time >= r.wake - 1e-4f && !step(r))
					routines.Remove(r);
			foreach (Rigidbody body in scene.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()))
				if (!body.isKinematic)
					body.transform.position += body.velocity * Time.deltaTime;
			foreach (KeyValuePair<GameObject, float> d in doomed.ToArray())
				if (d.Value <= Time.time) {
					doomed.Remove(d);
					destroy(d.Key);
				}
			Input.clear();
			if (pendingLevel >= 0) {
				loadedLevel = pendingLevel;
				pendingLevel = -1;
				foreach (GameObject g in scene.ToArray())
					destroy(g);
				doomed.Clear();
				Console.WriteLine("level loaded: " + levels[loadedLevel].Key);
				levels[loadedLevel].Value();
			}
		}

		private static void destroy(GameObject g) {
			if (g.destroyed)
				return;
			foreach (Transform child in g.transform.children.ToArray())
				destroy(child.gameObject);
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
				if (b.awoken)
					b.send("OnDestroy");
			foreach (Component c in g.components)
				c.destroyed = true;
			g.destroyed = true;
			scene.Remove(g);
			if (g.transform.parent != null)
				g.transform.parent.children.Remove(g.transform);
		}
	}

	/// <summary>A fixed step of 1/60 s a frame, scaled by timeScale.</summary>
	public static class Time {
		/// <summary>
		/// Every frame is exactly 1/60 s of game time whatever the wall clock does; in Unity,
		/// deltaTime and realtimeSinceStartup follow real time.
		/// </summary>
		private const float step = 1f / 60f;
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }

		internal static void advance() {
			deltaTime = step * timeScale;
			time += deltaTime;
			unscaledDeltaTime = step;
			realtimeSinceStartup += step;
		}
	}

	public enum KeyCode { Escape }

	/// <summary>The driver sets the axes, keys, mouse button and typed text for the next frame.</summary>
	public static class Input {
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static List<KeyCode> keysDown = new List<KeyCode>();
		public static bool mouseButtonDown;
		public static string inputString = "";

		public static float GetAxis(string name) {
			float v;
			return axes.TryGetValue(name, out v) ? v : 0f;
		}

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		/// <summary>
		/// Only button 0 can report a press here; Unity also reports the other mouse buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseButtonDown; }

		internal static void clear() {
			axes.Clear();
			keysDown.Clear();
			mouseButtonDown = false;
			inputString = "";
		}
	}

	public static class Screen {
		/// <summary>
		/// These are plain fields with no effect on any cursor, unlike Unity, where setting them
		/// locks or hides it.
		/// </summary>
		public static bool lockCursor;
		public static bool showCursor = true;
	}

	public static class Debug {
		/// <summary>
		/// This is a settable field, false unless set; Unity's is read-only and reports whether the
		/// build is a development build.
		/// </summary>
		public static bool isDebugBuild;
	}

	/// <summary>Settings kept in a file of key=value lines, so that they last from run to run.</summary>
	public static class PlayerPrefs {
		private static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "playerprefs.txt");
		private static Dictionary<string, int> values;

		public static string path { get { return file; } set { file = value; values = null; } }

		private static Dictionary<string, int> all() {
			if (values == null)
				values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
			return values;
		}

		public static void SetInt(string key, int value) { all()[key] = value; }

		public static int GetInt(string key, int defaultValue = 0) {
			int v;
			return all().TryGetValue(key, out v) ? v : defaultValue;
		}

		/// <summary>
		/// Nothing is written until Save is called; Unity also writes its preferences when the
		/// application quits.
		/// </summary>
		public static void Save() { File.WriteAllLines(file, all().Select(p => p.Key + "=" + p.Value)); }
	}

	public struct Bounds {
		public Vector3 size;
	}

	/// <summary>A box of the given size around its object's position, turned and scaled with it.</summary>
	public class Collider : Component {
		public bool isTrigger;
		public Vector3 size = Vector3.one;
		/// <summary>
		/// Only a size, scaled but not turned with the object, and with no center; Unity's bounds
		/// is the world-space box around the turned collider, center included.
		/// </summary>
		public Bounds bounds { get { return new Bounds { size = Vector3.Scale(size, transform.lossyScale) }; } }
	}

	/// <summary>Moved by its velocity each frame unless kinematic; no gravity, no collision response.</summary>
	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool isKinematic;
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
	}

	public static class Physics {
		internal static IEnumerable<Collider> colliders(int layerMask) {
			return Application.scene.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.GetComponents<Collider>());
		}

		/// <summary>The nearest box hit within maxDistance; triggers count, a box that holds the origin doesn't.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = new RaycastHit();
			direction.Normalize();
			float best = maxDistance;
			foreach (Collider c in colliders(layerMask)) {
				Vector3 o = c.transform.InverseTransformPoint(origin), d = c.transform.InverseTransformPoint(origin + direction) - o;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				int axis = 0;
				for (int i = 0; i < 3; i++) {
					float h = c.size[i] * 0.5f;
					if (Math.Abs(d[i]) < 1e-7f) {
						if (Math.Abs(o[i]) > h)
							far = float.NegativeInfinity;
						continue;
					}
					float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
					if (Math.Min(t1, t2) > near) {
						near = Math.Min(t1, t2);
						axis = d[i] > 0 ? -(i + 1) : i + 1;
					}
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near >= 0 && near <= far && near <= best) {
					best = near;
					float[] n = new float[3];
					n[Math.Abs(axis) - 1] = Math.Sign(axis);
					hit.collider = c;
					hit.point = origin + direction * near;
					hit.normal = c.transform.rotation * new Vector3(n[0], n[1], n[2]);
				}
			}
			return hit.collider != null;
		}
	}

	public struct NavMeshHit {
		public Vector3 position;
	}

	public class NavMeshPath {
		public Vector3[] corners = new Vector3[0];
	}

	/// <summary>The walkable ground: the tops of the level surfaces (layer 8), taken as unturned boxes.</summary>
	public static class NavMesh {
		private const float agentHeight = 5f;

		/// <summary>
		/// areaMask is ignored here, unlike Unity, which samples only the areas it names.
		/// </summary>
		public static bool SamplePosition(Vector3 position, out NavMeshHit hit, float maxDistance, int areaMask) {
			hit = new NavMeshHit();
			bool found = false;
			foreach (Collider c in Physics.colliders(1 << 8)) {
				Vector3 p = c.transform.position, h = c.bounds.size * 0.5f;
				Vector3 top = new Vector3(Mathf.Clamp(position.x, p.x - h.x, p.x + h.x), p.y + h.y, Mathf.Clamp(position.z, p.z - h.z, p.z + h.z));
				if ((top - position).magnitude <= maxDistance) {
					maxDistance = (top - position).magnitude;
					hit.position = top;
					found = true;
				}
			}
			return found;
		}

		/// <summary>A straight path between the two points, each within an agent's height of the ground.</summary>
		public static bool CalculatePath(Vector3 source, Vector3 target, int areaMask, NavMeshPath path) {
			NavMeshHit from, to = new NavMeshHit();
			bool found = SamplePosition(source, out from, agentHeight, areaMask) && SamplePosition(target, out to, agentHeight, areaMask);
			// Always two corners, the two ground points, whatever lies between; Unity's path goes
			// around obstacles and honors areaMask.
			path.corners = found ? new[] { from.position, to.position } : new Vector3[0];
			return found;
		}
	}
}
