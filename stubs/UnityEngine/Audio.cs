// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio source and mixer. Nothing is heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool m_Loop;
		float m_Volume = 1f;
		AudioMixerGroup m_Group;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public AudioMixerGroup outputAudioMixerGroup { get { return m_Group; } set { m_Group = value; } }

		public void Play() { }
		public void Stop() { }
	}
}

namespace UnityEngine.Audio
{
	// Exposed parameters start at 0 dB.
	public class AudioMixer : Object
	{
		[System.NonSerialized] Dictionary<string, float> m_Values = new Dictionary<string, float>();

		/// <summary>
		/// Any name counts as exposed here: a name never set gives 0 and true. Unity instead
		/// returns false for a parameter the mixer does not expose.
		/// </summary>
		public bool GetFloat(string name, out float value)
		{
			if (!m_Values.TryGetValue(name, out value)) value = 0f;
			return true;
		}

		public bool SetFloat(string name, float value)
		{
			m_Values[name] = value;
			return true;
		}
	}

	public class AudioMixerGroup : Object
	{
	}

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { }
	}
}
