// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components.
// Every GameObject's transform is a RectTransform, so UI code finds one wherever it looks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] internal bool m_Kept;
		[NonSerialized] internal bool m_Asset;
		[NonSerialized] internal bool m_DestroyQueued;
		[NonSerialized] string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		/// <summary>
		/// This is internal here, though Unity's GameObject.tag is public. Code outside this
		/// assembly reaches the tag through a component.
		/// </summary>
		internal string tag { get { return m_Tag; } set { m_Tag = value; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Asset || m_Destroyed) return false;
				var parent = m_Transform.m_Parent;
				return (object)parent == null || parent.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (activeInHierarchy != was) Engine.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponentAttribute req in componentType.GetCustomAttributes(typeof(RequireComponentAttribute), true))
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			var component = (Component)Activator.CreateInstance(componentType, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			Engine.ComponentAdded(component, true);
			return component;
		}

		/// <summary>
		/// This is internal here, while Unity's GetComponent(Type) is public. It skips destroyed
		/// components and matches subclasses and interfaces.
		/// </summary>
		internal Component GetComponent(Type type)
		{
			foreach (var c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			object component = GetComponent(typeof(T));
			return component == null ? default(T) : (T)component;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			Collect(list, true, false);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in m_Components)
				if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
			if (children)
				foreach (var child in m_Transform.m_Children) child.m_GameObject.Collect(list, true, includeInactive);
		}
	}
}
