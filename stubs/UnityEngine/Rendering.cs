// Stand-in for the Unity engine (UnityEngine): renderers, camera, lights, particles, physics and animation.
// Nothing is drawn or simulated; the components keep the values the scripts give them, and animators
// call their clips' events as frames pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		string m_SortingLayerName = "Default";
		int m_SortingOrder;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		Color m_Color = Color.white;
		Sprite m_Sprite;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public sealed class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
	}

	public sealed class Camera : Behaviour
	{
		float m_OrthographicSize = 5f;
		RenderTexture m_TargetTexture;

		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		bool m_BlocksRaycasts = true;
		bool m_Interactable = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1
	}

	public sealed class Light : Behaviour
	{
		LightShadows m_Shadows;

		public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
	}

	public static class RenderSettings
	{
		public static float ambientIntensity { get; set; } = 1f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class QualitySettings
	{
		public static void SetQualityLevel(int index) { }
	}

	public sealed class ParticleSystem : Component
	{
		bool m_Loop = true;

		public bool loop { get { return m_Loop; } set { m_Loop = value; } }

		public void Play(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
		public void Clear(bool withChildren = true) { }
	}

	public enum ForceMode
	{
		Impulse = 1
	}

	public sealed class Rigidbody : Component
	{
		float m_Drag;

		public float drag { get { return m_Drag; } set { m_Drag = value; } }

		public void AddRelativeForce(Vector3 force, ForceMode mode) { }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode) { }
	}

	public class Collider : Component
	{
	}

	public class Collider2D : Behaviour
	{
	}

	public struct RaycastHit
	{
		public Collider collider { get { return null; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get { return null; } }
	}

	// No colliders exist, so no ray hits anything.
	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public class Animator : Behaviour
	{
		Avatar m_Avatar;
		RuntimeAnimatorController m_Controller;
		float m_Speed = 1f;
		[System.NonSerialized] Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		// The clip playing, how far into it, the next of its events, and whether the animator was
		// active at the last step (becoming active starts the controller's first clip, its default state).
		[System.NonSerialized] AnimationClip m_Clip;
		[System.NonSerialized] float m_ClipTime;
		[System.NonSerialized] int m_NextEvent;
		[System.NonSerialized] bool m_WasActive;

		public Animator() { Engine.s_Animators.Add(this); }

		public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
		public float speed { get { return m_Speed; } set { m_Speed = value; } }

		public void SetBool(string name, bool value) { m_Parameters[name] = value; }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		// The trigger starts the controller's clip of that name; its events at time 0 call their
		// methods at once, the later ones as frames pass.
		public void SetTrigger(string name)
		{
			m_Parameters[name] = true;
			if (m_Controller == null || !isActiveAndEnabled || m_Speed == 0f) return;
			foreach (AnimationClip clip in m_Controller.animationClips)
				if (clip.name == name)
				{
					m_WasActive = true;
					Play(clip);
					return;
				}
		}
		public void ResetTrigger(string name) { m_Parameters[name] = false; }

		// One frame of the animation, after the behaviours' Update.
		internal void Step(float deltaTime)
		{
			bool active = isActiveAndEnabled;
			if (active && !m_WasActive && m_Controller != null && m_Controller.animationClips.Length > 0)
				Play(m_Controller.animationClips[0]);
			m_WasActive = active;
			if (!active || m_Clip == null) return;
			m_ClipTime += deltaTime * m_Speed;
			Fire();
		}

		void Play(AnimationClip clip)
		{
			m_Clip = clip;
			m_ClipTime = 0f;
			m_NextEvent = 0;
			Fire();
		}

		// The clip's events up to its time call their methods on the scripts of this object; none
		// while the speed is 0, and none of this clip once an event has started another.
		void Fire()
		{
			AnimationClip clip = m_Clip;
			while (clip == m_Clip && m_Speed != 0f && m_NextEvent < clip.events.Length && clip.events[m_NextEvent].time <= m_ClipTime)
			{
				string method = clip.events[m_NextEvent++].functionName;
				foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
					mb.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(mb, null);
			}
		}
	}
}
