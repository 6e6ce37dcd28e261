// Stand-in only (no engine counterpart): the host's player loop. It keeps the scene's objects, runs
// frames (messages, coroutines, Invoke, deferred Destroy, scene loads) on simulated time, and reads
// the player's commands: `<object> <message> [argument]`, `wait <seconds>`, `key <KeyCode>`,
// `drag <object> <dx> <dy>`, `show [object]`, `pause`, `resume`, `offline`, `online`, `gui <button text>`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// A component implementing this has its text printed beside its GameObject by `show`.
	public interface IDescribed
	{
		string Describe();
	}

	public static class PlayerLoop
	{
		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double time;
			public bool cancelled;
		}

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Invocation> _invokes = new List<Invocation>();
		static readonly List<Object> _destroys = new List<Object>();
		static readonly Dictionary<string, (int index, Action build)> _scenes = new Dictionary<string, (int, Action)>();
		static readonly List<(string name, bool additive, bool unload)> _sceneQueue = new List<(string, bool, bool)>();
		static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();
		static string _building, _activeScene;
		static int _suspend;
		static bool _inFrame;

		// The GameObject a click or drag is delivered to, and the drag's movement, while it is delivered.
		public static GameObject PointerTarget { get; private set; }
		public static Vector2 PointerDelta { get; private set; }

		internal static string CurrentScene => _building ?? _activeScene;

		// ---- Objects ----

		internal static void Register(GameObject go) => _objects.Add(go);
		internal static void Register(MonoBehaviour mb) => _behaviours.Add(mb);

		// Marks an object as an asset: outside the scene, it gets no messages and is not found;
		// Instantiate of it makes a live copy. Call it before adding components so none wakes.
		public static GameObject MakePrefab(GameObject go)
		{
			bool was = go.activeInHierarchy;
			go.transform.Attach(null);
			go._prefab = true;
			if (was)
				Deactivate(go);
			return go;
		}

		// The active objects, each hierarchy depth first, in the order the roots were made.
		internal static IEnumerable<GameObject> ActiveObjects()
		{
			var stack = new Stack<Transform>();
			foreach (GameObject root in _objects.ToArray())
			{
				if (root._destroyed || root.transform._parent != null || !root.activeInHierarchy)
					continue;
				stack.Push(root.transform);
				while (stack.Count > 0)
				{
					Transform t = stack.Pop();
					if (!t.gameObject.activeInHierarchy)
						continue;
					yield return t.gameObject;
					for (int i = t._children.Count - 1; i >= 0; i--)
						stack.Push(t._children[i]);
				}
			}
		}

		internal static IEnumerable<Object> LiveObjects(Type type)
		{
			foreach (GameObject go in ActiveObjects())
			{
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (Component c in go._components.ToArray())
					if (!c._destroyed && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		// ---- Activation: Awake, OnEnable, OnDisable ----

		internal static void Activate(GameObject go)
		{
			if (_suspend > 0 || !go.activeInHierarchy)
				return;
			foreach (Component c in go._components.ToArray())
				Activate(c);
			foreach (Transform child in go.transform._children.ToArray())
				Activate(child.gameObject);
		}

		internal static void Activate(Component c)
		{
			if (_suspend > 0 || !(c is MonoBehaviour mb) || mb._destroyed || !mb.gameObject.activeInHierarchy)
				return;
			if (!mb._awoken)
			{
				mb._awoken = true;
				Send(mb, "Awake");
			}
			if (mb._enabled && !mb._onEnableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
			{
				mb._onEnableCalled = true;
				Send(mb, "OnEnable");
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					StopCoroutines(mb, co => true);
				}
			foreach (Transform child in go.transform._children.ToArray())
				Deactivate(child.gameObject);
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb._onEnableCalled)
				return;
			mb._onEnableCalled = false;
			Send(mb, "OnDisable");
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj) => _destroys.Add(obj);

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj._destroyed)
				return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
					Deactivate(go);
				var all = go.GetComponentsInChildren<Transform>(true);
				foreach (Transform t in all)
					foreach (Component c in t.gameObject._components.ToArray())
						if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
							Send(mb, "OnDestroy");
				go.transform.Attach(null);
				foreach (Transform t in all)
				{
					t.gameObject._destroyed = true;
					foreach (Component c in t.gameObject._components)
						Forget(c);
				}
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					if (mb._awoken)
						Send(mb, "OnDestroy");
				}
				Forget(c);
				c.gameObject._components.Remove(c);
			}
			else
				obj._destroyed = true;
		}

		static void Forget(Component c)
		{
			c._destroyed = true;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
				CancelInvokes(mb, null);
			}
		}

		// ---- Messages, found by reflection, public or private ----

		static MethodInfo[] Methods(Type type, string name)
		{
			if (!_methods.TryGetValue((type, name), out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
							list.Add(m);
				_methods[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		// Calls the method of that name with no argument or with the value; returns what it returns.
		internal static object CallMethod(MonoBehaviour target, string name, object value, out bool found)
		{
			MethodInfo[] methods = Methods(target.GetType(), name);
			found = methods.Length > 0;
			if (!found)
				return null;
			MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == (value == null ? 0 : 1)
				&& (value == null || Accepts(m.GetParameters()[0].ParameterType, value))) ?? methods[0];
			try
			{
				object[] args = null;
				if (method.GetParameters().Length == 1)
				{
					Type pt = method.GetParameters()[0].ParameterType;
					object arg = value;
					if (arg == null)
						arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
					else if (!pt.IsInstanceOfType(arg))
						arg = Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture);
					args = new[] { arg };
				}
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		static bool Accepts(Type pt, object value) => pt.IsInstanceOfType(value) || (value is IConvertible && (pt.IsPrimitive || pt == typeof(string)));

		internal static bool CallMessage(MonoBehaviour target, string name, object value)
		{
			CallMethod(target, name, value, out bool found);
			return found;
		}

		static void Send(MonoBehaviour mb, string name)
		{
			if (CallMethod(mb, name, null, out _) is IEnumerator routine && name == "Start")
				StartCoroutine(mb, routine, null);
		}

		static void ForEach(string name, Func<MonoBehaviour, bool> ready)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._destroyed && Methods(mb.GetType(), name).Length > 0 && ready(mb) && mb.isActiveAndEnabled)
					Send(mb, name);
		}

		// ---- Coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { _routine = routine, _owner = owner, _methodName = methodName };
			_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in _coroutines)
				if (co._owner == (object)owner && match(co))
					co._stopped = true;
		}

		// Runs the coroutine to its next yield and records what it then waits for.
		static void Step(Coroutine co)
		{
			while (!co._stopped)
			{
				bool more;
				try
				{
					more = co._routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (co._stopped)
					return;
				if (!more)
				{
					co._finished = true;
					foreach (Coroutine waiter in _coroutines.ToArray())
						if (waiter._waitFor == co && !waiter._stopped)
						{
							waiter._waitFor = null;
							Step(waiter);
						}
					return;
				}
				object y = co._routine.Current;
				co._waitFor = null;
				co._waitObject = null;
				co._endOfFrame = -1;
				co._resumeTime = 0;
				co._resumeFrame = Time.frameCount + 1;
				if (y is IEnumerator nested)
				{
					y = StartCoroutine(co._owner, nested, null);
					if (y == null)
						continue;
				}
				switch (y)
				{
					case WaitForSeconds w:
						co._resumeTime = Time._time + w._seconds;
						return;
					case WaitForEndOfFrame _:
						co._endOfFrame = _inFrame ? Time.frameCount : Time.frameCount + 1;
						return;
					case Coroutine c:
						if (c._finished)
							continue;
						co._waitFor = c;
						return;
					case null:
						return;
					default:
						co._waitObject = y;
						return;
				}
			}
		}

		// An object with `keepWaiting` holds the coroutine while true, one with `isDone` until true.
		static bool Waiting(object o)
		{
			Type t = o.GetType();
			if (t.GetProperty("keepWaiting")?.GetValue(o) is bool keep)
				return keep;
			if (t.GetProperty("isDone")?.GetValue(o) is bool done)
				return !done;
			return false;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in _coroutines.ToArray())
			{
				if (co._finished || co._stopped)
					continue;
				if (endOfFrame)
				{
					if (co._endOfFrame >= 0 && co._endOfFrame <= Time.frameCount)
						Step(co);
					continue;
				}
				if (co._endOfFrame >= 0 || co._waitFor != null || Time.frameCount < co._resumeFrame || Time._time + 1e-6 < co._resumeTime)
					continue;
				if (co._waitObject != null && Waiting(co._waitObject))
					continue;
				Step(co);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay) =>
			_invokes.Add(new Invocation { owner = owner, method = method, time = Time._time + delay });

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			foreach (Invocation i in _invokes)
				if (i.owner == (object)owner && (method == null || i.method == method))
					i.cancelled = true;
		}

		static void RunInvokes()
		{
			foreach (Invocation i in _invokes.ToArray())
			{
				if (i.cancelled || i.time > Time._time + 1e-6)
					continue;
				i.cancelled = true;
				if (!CallMessage(i.owner, i.method, null))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		// ---- Scenes ----

		// Registers the code that builds the objects the scene of that name and build index holds.
		public static void RegisterScene(string name, int index, Action build) => _scenes[name] = (index, build);

		internal static bool QueueScene(string name, int index, bool additive, bool unload)
		{
			name ??= _scenes.FirstOrDefault(s => s.Value.index == index).Key;
			if (name == null || !_scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			_sceneQueue.Add((name, additive, unload));
			return true;
		}

		static void ApplyScenes()
		{
			while (_sceneQueue.Count > 0)
			{
				var (name, additive, unload) = _sceneQueue[0];
				_sceneQueue.RemoveAt(0);
				if (!additive)
				{
					foreach (GameObject go in _objects.ToArray())
						if (!go._destroyed && go.transform._parent == null && !go._prefab && !go._dontDestroy && (!unload || go._scene == name))
							DestroyNow(go);
				}
				if (unload)
					continue;
				if (!additive)
					_activeScene = name;
				string previous = _building;
				_building = name;
				_suspend++;
				try
				{
					_scenes[name].build();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					_suspend--;
					_building = previous;
				}
				// As in a loaded scene, every object is built and wired before any of them wakes.
				foreach (GameObject go in _objects.ToArray())
					if (go.transform._parent == null)
						Activate(go);
			}
		}

		// ---- Frames ----

		public static void RunFrame()
		{
			ApplyScenes();
			_inFrame = true;
			Time.frameCount++;
			// Every frame advances time by the same fixed Time.Step. Unity's frame time instead
			// follows real elapsed time.
			Time._time += Time.Step * Time.timeScale;
			Time._unscaledTime += Time.Step;
			Time._inFixedUpdate = true;
			while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				ForEach("FixedUpdate", mb => mb._started);
			}
			Time._inFixedUpdate = false;
			// Start runs after this frame's FixedUpdate calls, so a script's first frame has no
			// FixedUpdate. In Unity, Start comes before the first FixedUpdate.
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._started && !mb._destroyed && mb._awoken && mb.isActiveAndEnabled)
				{
					mb._started = true;
					Send(mb, "Start");
				}
			RunInvokes();
			ForEach("Update", mb => mb._started);
			ResumeCoroutines(false);
			ForEach("LateUpdate", mb => mb._started);
			// OnGUI is called once per frame here. Unity calls it several times per frame, once
			// for each GUI event (layout, repaint and input).
			ForEach("OnGUI", mb => mb._started);
			ResumeCoroutines(true);
			while (_destroys.Count > 0)
			{
				Object[] due = _destroys.ToArray();
				_destroys.Clear();
				foreach (Object obj in due)
					DestroyNow(obj);
			}
			_inFrame = false;
			ApplyScenes();
			_objects.RemoveAll(g => g._destroyed);
			_behaviours.RemoveAll(b => b._destroyed);
			_coroutines.RemoveAll(c => c._finished || c._stopped);
			_invokes.RemoveAll(i => i.cancelled);
		}

		// Runs frames for that much game time (unscaled, so a paused game still waits).
		public static void Wait(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / Time.Step - 1e-4));
			for (int i = 0; i < frames; i++)
				RunFrame();
		}

		// OnApplicationPause to every active script (the app goes to or returns from the background).
		public static void Pause(bool paused) => ForEach("OnApplicationPause", mb => true, paused);

		static void ForEach(string name, Func<MonoBehaviour, bool> ready, object value)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._destroyed && ready(mb) && mb.gameObject.activeInHierarchy)
					CallMessage(mb, name, value);
		}

		// ---- Commands ----

		// The game starts with a first frame (which completes a queued scene load), then takes the
		// commands; the end of input quits, and the engine then writes the prefs.
		public static void Run(TextReader input)
		{
			RunFrame();
			string line;
			while ((line = input.ReadLine()) != null)
				Execute(line);
			ForEach("OnApplicationQuit", mb => true, null);
			PlayerPrefs.Save();
		}

		public static void Execute(string commandLine)
		{
			string line = commandLine.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				return;
			string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (p[0])
				{
					case "wait":
						Wait(float.Parse(p[1], CultureInfo.InvariantCulture));
						return;
					case "gui":
						GUILayout.Press(line.Substring(4).Trim());
						RunFrame();
						GUILayout.Press(null);
						return;
					case "key":
						Input.PressKey(Enum.Parse<KeyCode>(p[1], true));
						break;
					case "pause":
					case "resume":
						Pause(p[0] == "pause");
						break;
					case "offline":
					case "online":
						Application.internetReachability = p[0] == "online" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
						break;
					case "show":
						if (p.Length == 1)
							Show();
						else if (Target(p[1]) is GameObject shown)
							Show(shown);
						break;
					case "drag":
						if (Target(p[1]) is GameObject dragged)
						{
							var delta = new Vector2(float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture));
							Deliver(dragged, delta, go =>
							{
								go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
								Input.mousePosition += new Vector3(delta.x, delta.y, 0f);
								go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
								go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
							});
						}
						break;
					default:
						if (p.Length < 2)
							Console.WriteLine("error: expected <object> <message> [argument]: " + line);
						else if (Target(p[0]) is GameObject clicked)
						{
							object arg = null;
							if (p.Length > 2)
							{
								string s = string.Join(" ", p, 2, p.Length - 2);
								arg = int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n
									: float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : (object)s;
							}
							Deliver(clicked, Vector2.zero, go => go.SendMessage(p[1], arg, SendMessageOptions.DontRequireReceiver));
						}
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("error: bad command: " + line);
			}
			RunFrame();
		}

		static GameObject Target(string name)
		{
			GameObject go = GameObject.Find(name);
			if (go == null)
				Console.WriteLine("error: no active object " + name);
			return go;
		}

		static void Deliver(GameObject target, Vector2 delta, Action<GameObject> send)
		{
			// As the UI camera, a click or drag reaches no object whose collider is disabled.
			Collider collider = target.GetComponent<Collider>();
			if (collider != null && !collider.enabled)
				return;
			PointerTarget = target;
			PointerDelta = delta;
			try
			{
				send(target);
			}
			finally
			{
				PointerTarget = null;
				PointerDelta = Vector2.zero;
			}
		}

		// Prints the active hierarchy (or one object's), with each IDescribed component's text.
		public static void Show(GameObject root = null)
		{
			foreach (GameObject go in root == null ? ActiveObjects() : ActiveObjects().Where(g => g.transform.IsChildOf(root.transform)))
			{
				int depth = 0;
				for (Transform t = go.transform; t != (root == null ? null : root.transform) && t._parent != null; t = t._parent)
					depth++;
				var texts = go._components.OfType<IDescribed>()
					.Where(c => !(c is Behaviour b) || b.enabled).Select(c => c.Describe()).Where(s => !string.IsNullOrEmpty(s));
				string text = string.Join(" | ", texts);
				Console.WriteLine(new string(' ', depth * 2) + go.name + (text.Length > 0 ? ": " + text : ""));
			}
		}

		// For tests: forgets every object without messages and restarts time and input.
		public static void Reset()
		{
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
				foreach (Component c in go._components)
					c._destroyed = true;
			}
			_objects.Clear();
			_behaviours.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_sceneQueue.Clear();
			_activeScene = null;
			_building = null;
			_suspend = 0;
			_inFrame = false;
			PointerTarget = null;
			PointerDelta = Vector2.zero;
			Time.Reset();
			Input.Reset();
			Random.InitState(0);
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			WWW.Requests.Clear();
		}
	}
}
