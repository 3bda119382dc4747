// Stand-in for the Unity engine (UnityEngine): asset types. Nothing is drawn or played; assets are blank.
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
	}

	public sealed class AudioClip : Object
	{
	}

	public sealed class Avatar : Object
	{
	}

	public class RuntimeAnimatorController : Object
	{
		// Set by the scene builders (the editor's part).
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class Sprite : Object
	{
	}

	public class Material : Object
	{
		Texture m_MainTexture;

		internal Material() { }
		public Material(Material source) { name = source.name; m_MainTexture = source.m_MainTexture; }

		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public class Texture : Object
	{
		int m_Width;
		int m_Height;
		int m_AnisoLevel = 1;
		FilterMode m_FilterMode = FilterMode.Bilinear;

		public int width { get { return m_Width; } set { m_Width = value; } }
		public int height { get { return m_Height; } set { m_Height = value; } }
		public int anisoLevel { get { return m_AnisoLevel; } set { m_AnisoLevel = value; } }
		public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
	}

	public sealed class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>
		/// SetPixels and Apply do nothing in this stub, so the texture keeps no pixels; in Unity,
		/// SetPixels writes the colors into the texture's pixel data and Apply uploads the changes
		/// to the GPU.
		/// </summary>
		public void SetPixels(Color[] colors) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		internal RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}
}
