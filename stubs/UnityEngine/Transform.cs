// Stand-in for the Unity engine (UnityEngine): Transform (the parent/child tree) and RectTransform.
// position = parent's position + localPosition; rotations add up the tree as Euler angles; scale is only stored.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition;
		Vector3 m_LocalScale = Vector3.one;
		Vector3 m_LocalEuler;

		internal Transform() { }

		public Transform parent { get { return m_Parent; } set { SetParent(value); } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalEuler; } set { m_LocalEuler = value; } }

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
			set { m_LocalPosition = (object)m_Parent == null ? value : value - m_Parent.position; }
		}

		internal Vector3 WorldEuler { get { return (object)m_Parent == null ? m_LocalEuler : m_Parent.WorldEuler + m_LocalEuler; } }

		public Quaternion rotation
		{
			get { return new Quaternion { euler = WorldEuler }; }
			set { m_LocalEuler = (object)m_Parent == null ? value.euler : value.euler - m_Parent.WorldEuler; }
		}

		public Vector3 eulerAngles { get { return WorldEuler; } set { rotation = new Quaternion { euler = value }; } }

		public Vector3 forward { get { return Quaternion.Apply(WorldEuler, Vector3.forward); } }
		public Vector3 right { get { return Quaternion.Apply(WorldEuler, Vector3.right); } }
		public Vector3 up { get { return Quaternion.Apply(WorldEuler, Vector3.up); } }

		public void Rotate(Vector3 eulers) { m_LocalEuler = m_LocalEuler + eulers; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent)) return;
			for (var p = parent; (object)p != null; p = p.m_Parent)
				if (ReferenceEquals(p, this)) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
			Vector3 pos = position, euler = WorldEuler;
			bool wasActive = m_GameObject.activeInHierarchy;
			if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if ((object)parent != null) parent.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = new Quaternion { euler = euler };
			}
			if (m_GameObject.activeInHierarchy != wasActive) Engine.ActiveChanged(m_GameObject, !wasActive);
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		/// <summary>
		/// Only width and height are set, so x and y stay 0; Unity puts them at minus pivot times
		/// size.
		/// </summary>
		public Rect rect { get { return new Rect { width = m_SizeDelta.x, height = m_SizeDelta.y }; } }

		// Bottom-left, top-left, top-right, bottom-right around the centre.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			// Corners come from sizeDelta centred on position, ignoring pivot, anchors, rotation
			// and scale, all of which Unity takes into account.
			Vector3 c = position;
			float w = m_SizeDelta.x / 2f, h = m_SizeDelta.y / 2f;
			fourCornersArray[0] = new Vector3(c.x - w, c.y - h, c.z);
			fourCornersArray[1] = new Vector3(c.x - w, c.y + h, c.z);
			fourCornersArray[2] = new Vector3(c.x + w, c.y + h, c.z);
			fourCornersArray[3] = new Vector3(c.x + w, c.y - h, c.z);
		}
	}
}
