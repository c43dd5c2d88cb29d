// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI): only the members that src/,
// the example and the tests call. Host does the engine's part: the scene, the frame loop and the invokes.
// There is no renderer, audio or animation clip: what is drawn or played is only remembered.
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;

		public static void DontDestroyOnLoad(Object target) { }

		public static void Destroy(GameObject g) {
			g.transform.parent = null;
			Remove(g);
		}

		internal static void Remove(GameObject g) {
			Host.scene.Remove(g);
			Host.calls.RemoveAll(call => call.by.gameObject == g);
			g.transform.children.ForEach(child => Remove(child.gameObject));
		}

		public static T[] FindObjectsOfType<T>() where T : Object => Host.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

		// Copies the object with its children and their components; references into the original point into the copy.
		public static GameObject Instantiate(GameObject original) {
			var map = new Dictionary<Object, Object>();
			Copy(original, map);
			foreach (var copy in map.Values.OfType<Component>()) {
				for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType) {
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (field.GetValue(copy) is Object target && map.TryGetValue(target, out var mapped)) {
							field.SetValue(copy, mapped);
						}
					}
				}
			}
			return (GameObject)map[original];
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> map) {
			var g = (GameObject)original.MemberwiseClone();
			map[original] = g;
			g.components = original.components.ConvertAll(component => {
				var copy = (Component)component.MemberwiseClone();
				copy.gameObject = g;
				if (copy is MonoBehaviour behaviour) {
					behaviour.awoken = behaviour.started = false;
				}
				map[component] = copy;
				return copy;
			});
			g.transform.parentTransform = null;
			g.transform.children = new List<Transform>();
			Host.scene.Add(g);
			foreach (var child in original.transform.children) {
				Copy(child.gameObject, map).transform.parent = g.transform;
			}
			return g;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Host.scene.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => active = value;

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this, name = name };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;

		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				parentTransform?.children.Add(this);
			}
		}

		public Vector3 position => (parent == null ? new Vector3() : parent.position) + localPosition;

		public void Translate(float x, float y, float z) => localPosition = localPosition + new Vector3(x, y, z);
	}

	public class RectTransform : Transform {
		public Vector3 anchoredPosition3D;
		public Vector2 sizeDelta;
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public static void print(object message) => Console.WriteLine(message);
		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Host.calls.Add(new Host.Call { by = this, method = methodName, at = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke(string methodName) => Host.calls.RemoveAll(call => call.by == this && call.method == methodName);
	}

	// A box of the given size around its transform's position; it moves with the transform.
	public class Collider : Behaviour {
		public Vector3 size;
	}

	// Orthographic, looking along +z: one screen pixel is one world unit, the screen's corner at the camera.
	public class Camera : Behaviour {
		public Ray ScreenPointToRay(Vector2 position) => new Ray(transform.position + new Vector3(position.x, position.y, 0f), new Vector3(0f, 0f, 1f));
	}

	public class Animator : Behaviour {
		public string state;
		public void Play(string stateName) => state = stateName;
	}

	public class Animation : Behaviour {
		public bool isPlaying;
		public void Play() => isPlaying = true;
	}

	public class AudioSource : Behaviour {
		public bool isPlaying;
		public void Play() => isPlaying = true;
	}

	public class SpriteRenderer : Component {
		public Color color = new Color(1f, 1f, 1f, 1f);
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) => (this.x, this.y) = (x, y);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
	}

	// Nothing is laid out: a label's place is not kept.
	public struct Rect {
		public Rect(float x, float y, float width, float height) { }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction);
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public static class Physics {
		// The nearest enabled collider on an active object that the ray (along +z) meets within maxDistance.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (var collider in Object.FindObjectsOfType<Collider>().Where(c => c.enabled)) {
				var center = collider.transform.position;
				float distance = center.z - ray.origin.z;
				if (Math.Abs(ray.origin.x - center.x) <= collider.size.x / 2 && Math.Abs(ray.origin.y - center.y) <= collider.size.y / 2
					&& distance >= 0f && distance <= maxDistance && distance < nearest) {
					nearest = distance;
					hitInfo.collider = collider;
				}
			}
			return hitInfo.collider != null;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended }

	public enum KeyCode { Escape }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// The host fills touches and keysDown for the next frame; a finger stays listed, Stationary, until it has Ended.
	public static class Input {
		public static List<Touch> touches = new List<Touch>();
		public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
	}

	public static class Time {
		public static float time, deltaTime;
	}

	public static class Screen {
		public static int width = 640, height = 960;
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static string bundleIdentifier = "com.example.app";
		public static RuntimePlatform platform = OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
			: OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		// No browser: the address goes to standard output.
		public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
	}

	// Ints kept in a file (one key=value a line) that lasts from one run to the next.
	public static class PlayerPrefs {
		public static string path = "PlayerPrefs.txt";
		static Dictionary<string, int> ints;

		static Dictionary<string, int> Ints => ints ??= File.Exists(path)
			? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
			: new Dictionary<string, int>();

		public static int GetInt(string key) => Ints.GetValueOrDefault(key);
		public static void SetInt(string key, int value) => Ints[key] = value;
		public static void Save() => File.WriteAllLines(path, Ints.Select(pair => pair.Key + "=" + pair.Value));
	}

	public enum TextAnchor { UpperLeft }

	public class GUIStyleState { public Color textColor; }

	public class GUIStyle {
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI {
		// The labels drawn in this frame's OnGUI, for the host to show.
		public static List<string> drawn = new List<string>();
		public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
	}

	// The engine's part: the scene, one frame at a time, and a relaunch.
	public static class Host {
		internal class Call {
			public MonoBehaviour by;
			public string method;
			public float at, repeat;
		}

		const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static List<GameObject> scene = new List<GameObject>();
		internal static List<Call> calls = new List<Call>();
		static List<Action> posted = new List<Action>();

		// Runs the action at the start of the next frame.
		internal static void Post(Action action) => posted.Add(action);

		// Takes the built object out of the scene, to be copied with Instantiate.
		public static GameObject Prefab(GameObject g) {
			Object.Remove(g);
			return g;
		}

		/// <summary>
		/// One frame: posted answers; Awake, then Start, of what was added since; Update; the invokes that are due; OnGUI.
		/// </summary>
		public static void Frame(float seconds = 1f / 60f) {
			Time.deltaTime = seconds;
			Time.time += seconds;
			var due = posted;
			posted = new List<Action>();
			due.ForEach(action => action());
			Send("Awake", behaviour => !behaviour.awoken && (behaviour.awoken = true));
			Send("Start", behaviour => behaviour.enabled && !behaviour.started && (behaviour.started = true));
			Send("Update", behaviour => behaviour.enabled && behaviour.started);
			foreach (var call in calls.Where(call => call.at <= Time.time).OrderBy(call => call.at).ToList()) {
				if (!calls.Contains(call)) {
					continue;
				}
				if (call.repeat > 0f) {
					call.at += call.repeat;
				} else {
					calls.Remove(call);
				}
				call.by.GetType().GetMethod(call.method, anyInstance).Invoke(call.by, null);
			}
			GUI.drawn.Clear();
			Send("OnGUI", behaviour => behaviour.enabled && behaviour.started);
			Input.touches = Input.touches.Where(touch => touch.phase != TouchPhase.Ended).Select(touch => { touch.phase = TouchPhase.Stationary; return touch; }).ToList();
			Input.keysDown.Clear();
		}

		// Frames of 1/60 s until the seconds have passed.
		public static void Wait(float seconds) {
			for (int i = (int)Math.Round(seconds * 60f); i > 0; i--) {
				Frame();
			}
		}

		static void Send(string message, Func<MonoBehaviour, bool> due) {
			foreach (var behaviour in scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList()) {
				var g = behaviour.gameObject;
				if (scene.Contains(g) && g.activeInHierarchy && due(behaviour)) {
					behaviour.GetType().GetMethod(message, anyInstance, Type.EmptyTypes)?.Invoke(behaviour, null);
				}
			}
		}

		static class FirstValues {
			internal static readonly List<(FieldInfo field, object value)> all = typeof(Host).Assembly.GetTypes()
				.Where(type => !type.ContainsGenericParameters && !type.Name.StartsWith('<'))
				.SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(field => !field.IsLiteral && !field.IsInitOnly)
				.Select(field => (field, field.GetValue(null))).ToList();
		}

		/// <summary>
		/// A new launch, as a new process: every static field of the scripts and of the stand-ins takes its
		/// first value again (collections empty), so the scene, time, input, prefs and store start anew.
		/// </summary>
		public static void Relaunch() {
			foreach (var (field, value) in FirstValues.all) {
				field.SetValue(null, value is null or string || value.GetType().IsValueType ? value : Activator.CreateInstance(value.GetType()));
			}
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		UnityAction calls;

		public void AddListener(UnityAction call) => calls += call;
		public void Invoke() => calls?.Invoke();
	}
}

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text;
		public int fontSize;
	}

	public class Image : MonoBehaviour {
		public Color color = new Color(1f, 1f, 1f, 1f);
	}

	public class InputField : MonoBehaviour {
		public string text = string.Empty;

		// No keyboard: the host sets text.
		public void ActivateInputField() { }
	}
}
