// Stand-in for the Unity engine (UnityEngine): the player loop. EnginePlayer is the control API for the host and
// the tests; Engine holds the live objects and runs lifecycle messages, Invoke, coroutines, animators, destroys, scene loads,
// the placeholder fill (scene and prefab contents that do not exist) and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class EnginePlayer
	{
		public static bool QuitRequested { get; internal set; }

		public static string DataFolder
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("NANO_DATA");
				string dir = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : env;
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void RegisterScene(string name, Action build) { Engine.s_Scenes[name] = build; }

		// Builds any scene name that has no builder of its own (the map scenes, named by the game's data).
		public static void RegisterDefaultScene(Action build) { Engine.s_DefaultScene = build; }
		public static void Frame() { Engine.Frame(); }
		public static void PressKey(KeyCode key) { Input.s_Pressed.Add(key); }
		public static void Reset() { Engine.Reset(); }

		public static IEnumerable<T> FindActive<T>() where T : Component
		{
			foreach (var go in Engine.s_Objects.ToArray())
				if (go.activeInHierarchy)
					foreach (var c in go.m_Components.ToArray())
						if (!c.m_Destroyed && c is T) yield return (T)c;
		}

		public static IEnumerable<GameObject> RootObjects
		{
			get
			{
				foreach (var go in Engine.s_Objects.ToArray())
					if (!go.m_Destroyed && !go.m_Asset && (object)go.transform.m_Parent == null) yield return go;
			}
		}
	}

	internal static class Engine
	{
		const int FillDepth = 3;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Animator> s_Animators = new List<Animator>();
		internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static string s_PendingLoad;
		internal static Action s_DefaultScene;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Component, int>> s_Deferred = new List<KeyValuePair<Component, int>>();
		static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
		static readonly Dictionary<string, MethodInfo> s_Invokables = new Dictionary<string, MethodInfo>();
		static bool s_Building;
		static int s_Depth;
		static int s_FrameCount;

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		enum Msg { Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy }

		// ---- frame ----

		internal static void Frame()
		{
			Time.Advance();
			s_FrameCount++;
			Input.s_Down = Input.s_Pressed;
			Input.s_Pressed = new HashSet<KeyCode>();

			// Behaviours that a Start creates start in the same frame (a few rounds at most).
			for (int round = 0, any = 1; any > 0 && round < 4; round++)
			{
				any = 0;
				foreach (var mb in s_Behaviours.ToArray())
					if (!mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.isActiveAndEnabled)
					{
						mb.m_Started = true;
						any++;
						var routine = Call(mb, Msg.Start) as IEnumerator;
						if (routine != null && !mb.m_Destroyed) mb.StartCoroutine(routine);
					}
			}
			// A load asked for before this frame (by the host, or from an Awake during the last load) runs
			// once the objects already there have started, as in Unity.
			ProcessLoad();
			var behaviours = s_Behaviours.ToArray();
			Send(behaviours, Msg.Update);
			RunInvokes();
			RunCoroutines();
			foreach (var animator in s_Animators.ToArray())
				if (!animator.m_Destroyed) animator.Step(Time.s_DeltaTime);
			Send(behaviours, Msg.LateUpdate);
			ProcessDestroys();
			ProcessLoad();
			Input.s_Down.Clear();
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Animators.RemoveAll(a => a.m_Destroyed);
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// Update and LateUpdate go to the started behaviours that are live, active and enabled.
		static void Send(MonoBehaviour[] behaviours, Msg msg)
		{
			foreach (var mb in behaviours)
				if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Call(mb, msg);
		}

		internal static void Reset()
		{
			foreach (var go in s_Objects.ToArray())
				if (!go.m_Destroyed && (object)go.transform.m_Parent == null) DestroyNow(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Animators.Clear();
			s_DestroyQueue.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Deferred.Clear();
			s_Scenes.Clear();
			s_DefaultScene = null;
			s_PendingLoad = null;
			s_Building = false;
			s_Depth = 0;
			s_FrameCount = 0;
			Input.s_Pressed.Clear();
			Input.s_Down.Clear();
			Time.Reset();
			Application.s_LoadedLevelName = "";
			EnginePlayer.QuitRequested = false;
			PlayerPrefs.Unload();
			Resources.Unload();
			GooglePlayGames.PlayGamesPlatform.Reset();
		}

		// ---- lifecycle ----

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static void ComponentAdded(Component component, bool fill)
		{
			var mb = component as MonoBehaviour;
			if (mb != null) s_Behaviours.Add(mb);
			if (s_Building) { s_Deferred.Add(new KeyValuePair<Component, int>(component, fill ? s_Depth : -1)); return; }
			if (fill) Fill(component, s_Depth);
			if (mb != null) Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
			if (s_Building) { s_Deferred.Add(new KeyValuePair<Component, int>(mb, -1)); return; }
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, Msg.Awake);
				if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
			}
			if (mb.enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Call(mb, Msg.OnEnable);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.m_OnEnableCalled) return;
			mb.m_OnEnableCalled = false;
			Call(mb, Msg.OnDisable);
		}

		// A behaviour whose object goes inactive or away: OnDisable, and its coroutines end.
		static void Disable(MonoBehaviour mb)
		{
			Deactivate(mb);
			StopCoroutines(mb);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.enabled) Activate(mb);
			else Deactivate(mb);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (var c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				if (active) Activate(mb);
				else Disable(mb);
			}
			foreach (var child in go.transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf) ActiveChanged(child.m_GameObject, active);
		}

		static object Call(MonoBehaviour mb, Msg msg)
		{
			var method = Messages(mb.GetType())[(int)msg];
			return method == null ? null : Run(mb, method);
		}

		static object Run(MonoBehaviour mb, MethodInfo method)
		{
			try
			{
				return method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return null;
			}
		}

		static MethodInfo[] Messages(Type type)
		{
			MethodInfo[] found;
			if (s_Messages.TryGetValue(type, out found)) return found;
			var names = Enum.GetNames(typeof(Msg));
			found = new MethodInfo[names.Length];
			for (int i = 0; i < names.Length; i++) found[i] = FindMethod(type, names[i]);
			return s_Messages[type] = found;
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var method = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
				if (method != null) return method;
			}
			return null;
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string method, float delay)
		{
			s_Invokes.Add(new Invocation { owner = mb, method = method, time = Time.s_Time + Math.Max(0f, delay) });
		}

		internal static void CancelInvokes(MonoBehaviour mb) { s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, mb)); }

		static void RunInvokes()
		{
			foreach (var inv in s_Invokes.ToArray())
			{
				if (!inv.owner.m_Destroyed && inv.time > Time.s_Time) continue;
				s_Invokes.Remove(inv);
				if (inv.owner.m_Destroyed) continue;
				var type = inv.owner.GetType();
				string key = type.FullName + "." + inv.method;
				MethodInfo method;
				if (!s_Invokables.TryGetValue(key, out method)) s_Invokables[key] = method = FindMethod(type, inv.method);
				if (method == null) Debug.LogError("Trying to Invoke method: " + key + " couldn't be called.");
				else Run(inv.owner, method);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			var co = new Coroutine { m_Owner = mb, m_Routine = routine };
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			foreach (var co in s_Coroutines)
				if (ReferenceEquals(co.m_Owner, mb) && ReferenceEquals(co.m_Routine, routine)) co.m_Done = true;
		}

		static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (var co in s_Coroutines)
				if (ReferenceEquals(co.m_Owner, mb)) co.m_Done = true;
		}

		static void RunCoroutines()
		{
			foreach (var co in s_Coroutines.ToArray())
			{
				if (co.m_Done) continue;
				if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
				if (co.m_Frame == s_FrameCount || Time.s_Time < co.m_WaitUntil) continue;
				if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) continue;
				co.m_WaitFor = null;
				Step(co);
			}
		}

		static void Step(Coroutine co)
		{
			while (!co.m_Done)
			{
				if (co.m_Stack.Count == 0) { co.m_Done = true; break; }
				var routine = co.m_Stack.Peek();
				bool more;
				try { more = routine.MoveNext(); }
				catch (Exception ex) { Debug.LogError(ex); co.m_Done = true; break; }
				if (co.m_Done) break;
				if (!more) { co.m_Stack.Pop(); continue; }
				object yielded = routine.Current;
				co.m_Frame = s_FrameCount;
				if (yielded is IEnumerator) { co.m_Stack.Push((IEnumerator)yielded); continue; }
				if (yielded is WaitForSeconds) co.m_WaitUntil = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
				else if (yielded is Coroutine) co.m_WaitFor = (Coroutine)yielded;
				break;
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			var go = obj as GameObject;
			if (go != null) { if (go.m_DestroyQueued) return; go.m_DestroyQueued = true; }
			s_DestroyQueue.Add(obj);
		}

		static void ProcessDestroys()
		{
			while (s_DestroyQueue.Count > 0)
			{
				var batch = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			var go = obj as GameObject;
			var component = obj as Component;
			if (go != null)
			{
				var tree = new List<GameObject>();
				Gather(go, tree);
				foreach (var g in tree) foreach (var mb in Behaviours(g)) Disable(mb);
				foreach (var g in tree) foreach (var mb in Behaviours(g)) if (mb.m_Awoken) Call(mb, Msg.OnDestroy);
				var parent = go.transform.m_Parent;
				if ((object)parent != null) parent.m_Children.Remove(go.transform);
				foreach (var g in tree)
				{
					g.m_Destroyed = true;
					foreach (var comp in g.m_Components) comp.m_Destroyed = true;
				}
			}
			else if (component != null)
			{
				var mb = component as MonoBehaviour;
				if (mb != null)
				{
					Disable(mb);
					if (mb.m_Awoken) Call(mb, Msg.OnDestroy);
				}
				component.m_Destroyed = true;
				component.m_GameObject.m_Components.Remove(component);
			}
			else obj.m_Destroyed = true;
		}

		static void Gather(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (var child in go.transform.m_Children) Gather(child.m_GameObject, into);
		}

		static IEnumerable<MonoBehaviour> Behaviours(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Destroyed) yield return mb;
			}
		}

		// ---- scenes ----

		internal static void Keep(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go == null) return;
			var root = go.transform;
			while ((object)root.m_Parent != null) root = root.m_Parent;
			// Given a child, this stub keeps the child's whole root hierarchy. Unity keeps only
			// root objects and warns when given a child.
			root.m_GameObject.m_Kept = true;
		}

		static void ProcessLoad()
		{
			string name = s_PendingLoad;
			if (name == null) return;
			s_PendingLoad = null;
			Action build;
			// Unity has no fallback builder. Here a name without its own builder goes to the
			// default builder, and the load is refused with an error only when neither exists.
			if (!s_Scenes.TryGetValue(name, out build) && (build = s_DefaultScene) == null)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: no scene of that name is registered.");
				return;
			}
			foreach (var go in EnginePlayer.RootObjects)
				if (!go.m_Kept) DestroyNow(go);
			Application.s_LoadedLevelName = name;
			s_Building = true;
			try { build(); }
			catch (Exception e) { Debug.LogError(e); }
			finally { s_Building = false; }
			var created = s_Deferred.ToArray();
			s_Deferred.Clear();
			foreach (var kv in created)
				if (kv.Value >= 0 && !kv.Key.m_Destroyed) Fill(kv.Key, kv.Value);
			foreach (var kv in created)
				if (kv.Key is MonoBehaviour) Activate((MonoBehaviour)kv.Key);
		}

		// ---- placeholder fill ----

		static bool IsEngineType(Type type) { return type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal); }

		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
				&& type.Namespace != "System" && !(type.Namespace ?? "").StartsWith("System.", StringComparison.Ordinal) && !IsEngineType(type);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
				foreach (var f in t.GetFields(Declared))
					if (f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) yield return f;
		}

		/// <summary>
		/// Unity fills serialized fields from the saved scene or prefab. Here each public,
		/// writable, serialized field that is still null gets a made-up value instead. Components
		/// reached at depth 0, 1 or 2 are filled. A placeholder component is added one level
		/// deeper, so the chain stops at depth 3, which Fill skips. Value-type fields are never
		/// null, so they keep their defaults.
		/// </summary>
		static void Fill(Component component, int depth)
		{
			if (depth < FillDepth) FillFields(component, component, depth, 0);
		}

		static void FillFields(object target, Component owner, int depth, int nesting)
		{
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				object value = Placeholder(f.FieldType, f.Name, owner, depth, nesting);
				if (value != null) f.SetValue(target, value);
			}
		}

		/// <summary>
		/// An asset type is built by its constructor and named after the field. A GameObject or
		/// component type gets a new child object under the owner, named after the field and
		/// carrying that component. Arrays come back empty and lists new. A [Serializable] class
		/// with a parameterless constructor is built and filled, up to five nested levels. Abstract
		/// and base engine types stay null.
		/// </summary>
		static object Placeholder(Type type, string name, Component owner, int depth, int nesting)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
				bool isComponent = typeof(Component).IsAssignableFrom(type);
				if (type != typeof(GameObject) && !isComponent)
				{
					var asset = (Object)Activator.CreateInstance(type, true);
					asset.name = name;
					return asset;
				}
				var go = new GameObject(name);
				go.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject)) return go;
				if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
				int saved = s_Depth;
				s_Depth = depth + 1;
				try { return go.AddComponent(type); }
				finally { s_Depth = saved; }
			}
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (IsSerializableClass(type) && nesting < 5 && type.GetConstructor(Type.EmptyTypes) != null)
			{
				object instance = Activator.CreateInstance(type);
				FillFields(instance, owner, depth, nesting + 1);
				return instance;
			}
			return null;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool place = false, Vector3 position = new Vector3(), Quaternion rotation = new Quaternion())
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, original.GetType(), new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(new ByReference());
			var root = CopyTree(srcGo, parent, map);
			root.name = srcGo.name + "(Clone)";
			foreach (var kv in map)
				if (kv.Key is Component) CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map, 0);
			if (place) { root.transform.position = position; root.transform.rotation = rotation; }
			else if ((object)parent == null) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
			foreach (var kv in map)
				if (kv.Value is MonoBehaviour) s_Behaviours.Add((MonoBehaviour)kv.Value);
			if (root.activeInHierarchy) ActiveChanged(root, true);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.m_Parent = parent;
			if ((object)parent != null) parent.m_Children.Add(go.transform);
			foreach (var c in src.m_Components)
			{
				if (c.m_Destroyed || c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.m_Children) CopyTree(child.m_GameObject, go.transform, map);
			return go;
		}

		// Unity copies what it serializes: every field of the engine's own components, the public fields of scripts
		// and of [Serializable] classes. References into the copied tree point at the copy.
		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int nesting)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (var f in t.GetFields(Declared))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (engine || f.IsPublic))
						f.SetValue(dst, CopyValue(f.GetValue(src), map, nesting));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int nesting)
		{
			if (value == null) return null;
			var uo = value as Object;
			if ((object)uo != null)
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			var type = value.GetType();
			if (type.IsArray)
			{
				var array = (Array)value;
				var element = type.GetElementType();
				if (element.IsValueType || element == typeof(string)) return array.Clone();
				var copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, nesting), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(CopyValue(item, map, nesting));
				return list;
			}
			if (IsSerializableClass(type) && nesting < 7)
			{
				object copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, type, map, nesting + 1);
				return copy;
			}
			// A value of a type Unity does not serialize, such as a Dictionary or a class without
			// [Serializable], is shared with the original here. Unity leaves that field in the
			// copy as the copy's own initializer made it.
			return value;
		}

		sealed class ByReference : IEqualityComparer<Object>
		{
			public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
		}
	}
}
